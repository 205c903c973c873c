using Lorvevo.Views.CustomViews;

namespace Lorvevo.Views;

public partial class MySpacePage
{
    // Row templates of the folders and albums: a tap opens the item (or adds one), a long press shows the album menu
    private object LoadFolderRowTemplate() => CreateFolderRow(BindingContext);

    private object LoadAlbumRowTemplate() => CreateAlbumRow(BindingContext);

    internal static FolderRowLayout CreateFolderRow(object viewModel)
    {
        var row = new FolderRowLayout();
        // The command binds to the page's view model as its source, since each row's
        // BindingContext is its own item.
        row.SetBinding(FolderRowLayout.CommandProperty, new Binding("AlbumTappedCommand", source: viewModel));
        return row;
    }

    internal static AlbumRowLayout CreateAlbumRow(object viewModel)
    {
        var row = new AlbumRowLayout();
        row.SetBinding(AlbumRowLayout.CommandProperty, new Binding("AlbumTappedCommand", source: viewModel));
        row.SetBinding(AlbumRowLayout.LongPressActionProperty, new Binding("AlbumLongPressed", source: viewModel));
        return row;
    }
}
