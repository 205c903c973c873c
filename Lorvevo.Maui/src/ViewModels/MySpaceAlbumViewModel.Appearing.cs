/*
 * Reloads the album whenever the page appears, passing true only the first time, and again with
 * true when the full-photo viewer closes after deleting files.
 */
namespace Lorvevo.ViewModels;

public partial class MySpaceAlbumViewModel
{
    public override async void OnAppearing()
    {
        base.OnAppearing();
        Appearing?.Invoke(this, EventArgs.Empty);

        // First display loads the album; coming back (viewer, add media) refreshes it quietly
        bool first = _firstAppearence;
        // Cleared before the await, so an appearance during that first load already counts as a
        // return.
        _firstAppearence = false;
        await ReloadData(first);
    }

    private Task OnSelect() => OnEnableMultiSelect();

    private async void FullPhotosPage_Closing(object sender, FullPhotosClosedEventArgs e)
    {
        ((FullPhotoViewModel)sender).Closing -= FullPhotosPage_Closing;
        if (e.WereFilesDeleted)
        {
            await ReloadData(true);
        }
    }
}
