/*
 * Code-behind of the folder creation page; it only loads its XAML layout.
 */
using Lorvevo.Views.Base;

namespace Lorvevo.Views;

public partial class CreateFolderPage : BaseContentPage
{
    public CreateFolderPage()
    {
        InitializeComponent();
    }
}
