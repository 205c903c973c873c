/*
 * Code-behind of the account-created page; it only loads its XAML layout.
 */
using Lorvevo.Views.Base;

namespace Lorvevo.Views;

public partial class AccountCreatedPage : BaseContentPage
{
    public AccountCreatedPage()
    {
        InitializeComponent();
    }
}
