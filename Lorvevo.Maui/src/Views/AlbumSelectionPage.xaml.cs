/*
 * Album picker that reuses MySpacePage's folder and album row builders as item templates, passing
 * this page's BindingContext as read when each row is created.
 */
using Lorvevo.Views.Base;

namespace Lorvevo.Views;

public partial class AlbumSelectionPage : BaseContentPage
{
    public AlbumSelectionPage()
    {
        InitializeComponent();
        BindableLayout.SetItemTemplate(FolderRowsLayout, new DataTemplate(() => MySpacePage.CreateFolderRow(BindingContext)));
        BindableLayout.SetItemTemplate(AlbumRowsLayout, new DataTemplate(() => MySpacePage.CreateAlbumRow(BindingContext)));
    }
}
