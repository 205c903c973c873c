/*
 * Page code-behind whose only work is building its XAML-declared layout at construction.
 */
using Lorvevo.Views.Base;

namespace Lorvevo.Views;

public partial class RegisterPage : BaseContentPage
{
    public RegisterPage()
    {
        InitializeComponent();
    }
}
