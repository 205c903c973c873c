/*
 * Album creation page; a tapped list item is passed to PhotoTappedCommand as a Media, or as null
 * when it is another type.
 */
using Lorvevo.Models;
using Lorvevo.ViewModels;
using Lorvevo.Views.Base;

namespace Lorvevo.Views;

public partial class CreateAlbumPage : BaseContentPage
{
    public CreateAlbumPage()
    {
        InitializeComponent();
    }

    private void PhotosList_ItemTapped(object sender, ItemTappedEventArgs e)
    {
        ((CreateAlbumViewModel)BindingContext).PhotoTappedCommand.Execute(e.Item as Media);
    }
}
