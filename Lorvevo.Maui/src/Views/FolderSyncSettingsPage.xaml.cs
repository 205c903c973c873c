/*
 * Code-behind of the folder sync settings page; it only loads its XAML layout.
 */
using Lorvevo.Views.Base;

namespace Lorvevo.Views;

public partial class FolderSyncSettingsPage : BaseContentPage
{
    public FolderSyncSettingsPage()
    {
        InitializeComponent();
    }
}
