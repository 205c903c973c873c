/*
 * Code-behind of the connection settings page; it only loads its XAML layout.
 */
using Lorvevo.Views.Base;

namespace Lorvevo.Views;

public partial class ConnectionSettingsPage : BaseContentPage
{
    public ConnectionSettingsPage()
    {
        InitializeComponent();
    }
}
