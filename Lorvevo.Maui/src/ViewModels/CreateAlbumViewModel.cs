/*
 * A page that either creates a new album or adds photos to an existing one, then queues the chosen
 * photos for upload. Init must run first to set the folder, target album, photos already chosen,
 * modal mode and guest session. SelectedPhotos merges two sources: the photos passed to Init and
 * the device photos the user ticks after AddPhotosCommand loads the reader's all-photos album.
 * OnValidate creates the album through the REST client when none was given, hands the merged
 * selection to the transfer manager and closes the page. OnBack cancels pending work and closes.
 * Each command returns at once while IsBusy is set.
 */
using Lorvevo.Core.Resources;
using Lorvevo.Models;
using Lorvevo.Models.Rest;
using Lorvevo.Services;
using System.Net;

namespace Lorvevo.ViewModels;

public class CreateAlbumViewModel : BaseViewModel
{
    /// <summary>
    /// Null means the root; when null or empty, the album id stands in as the folder key for
    /// uploads.
    /// </summary>
    private string _folderId;
    private AlbumColumn _album;
    private List<Media> _photos;
    /// <summary>
    /// Picks PopModalAsync over PopAsync in Close.
    /// </summary>
    private bool _isModal;
    /// <summary>
    /// When true and nothing is selected, validating leaves the page open.
    /// </summary>
    private bool _existingAlbum;
    private SessionInfo _guestSession;
    private string _albumName;
    private List<Media> _devicePhotos;

    public Command CancelCommand { get; private set; }
    public Command ValidateCommand { get; private set; }
    public Command AddPhotosCommand { get; private set; }
    public Command<Media> PhotoTappedCommand { get; private set; }

    public event EventHandler AlbumCreated;

    /// <summary>
    /// A new album shows the upper-cased create title; an existing one shows its own label.
    /// </summary>
    public string Title => IsNewAlbum ? CommonStrings.create_album_type_title.ToUpper() : _album?.Label;

    public bool IsNewAlbum => _album == null;

    public string AlbumName
    {
        get => _albumName;
        set => SetProperty(ref _albumName, value);
    }

    /// <summary>The device photos to choose from, once "add photos" is tapped</summary>
    public List<Media> DevicePhotos
    {
        get => _devicePhotos;
        set => SetProperty(ref _devicePhotos, value);
    }

    public int SelectedCount => SelectedPhotos.Count;

    /// <summary>
    /// Example: 1 gives "1 " plus the singular string, while 3 and also 0 take the plural one.
    /// </summary>
    public string SelectedCountText => $"{SelectedCount} {(SelectedCount == 1 ? CommonStrings.photo_selected : CommonStrings.photos_selected)}";

    /// <summary>
    /// Rebuilt on every read, so no separate counter is kept; photos from Init always count, and
    /// device photos count only while their Selected flag is set.
    /// </summary>
    private List<Media> SelectedPhotos => (_photos ?? new List<Media>()).Concat(DevicePhotos?.Where(x => x.Selected) ?? Enumerable.Empty<Media>()).ToList();

    public CreateAlbumViewModel()
    {
        CancelCommand = new Command(async () => await OnBack());
        ValidateCommand = new Command(async () => await OnValidate());
        AddPhotosCommand = new Command(async () => await OnAddPhotos());
        PhotoTappedCommand = new Command<Media>(OnPhotoTapped);
    }

    /// <param name="folderId">Folder of the new album (null = root)</param>
    /// <param name="album">The album to add the photos to; null to create one</param>
    /// <param name="photos">Photos already chosen (gallery), or none</param>
    /// <param name="newMediaOnly">Shown as a modal page (My Space)</param>
    /// <param name="existingAlbum">The album already exists in the space (add media)</param>
    public void Init(string folderId, AlbumColumn album, List<Media> photos, bool newMediaOnly, bool existingAlbum, SessionInfo guestSession)
    {
        _folderId = folderId;
        _album = album;
        // An empty list is stored as null, so no photos and an empty list behave alike in
        // SelectedPhotos.
        _photos = photos?.Count > 0 ? photos : null;
        _isModal = newMediaOnly;
        _existingAlbum = existingAlbum;
        _guestSession = guestSession;
        // Title, IsNewAlbum and the count text depend on the fields just set, so their bindings
        // are refreshed by hand.
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(IsNewAlbum));
        OnPropertyChanged(nameof(SelectedCountText));
    }

    private async Task OnAddPhotos()
    {
        if (IsBusy)
        {
            return;
        }
        IsBusy = true;
        try
        {
            var mediaReader = App.Services.GetService<IMediaReader>();
            var albums = await mediaReader.GetAlbumsList();
            // Falls back to the first album when there is no all-photos album; with no albums at
            // all, DevicePhotos becomes an empty list rather than null.
            var allPhotos = albums.FirstOrDefault(x => x.AlbumType == AlbumTypeEnum.AllPhotos) ?? albums.FirstOrDefault();
            DevicePhotos = allPhotos == null ? new List<Media>() : await mediaReader.GetAlbumPhotos(allPhotos);
            // the reader keeps its media objects: the ticks of an earlier choice (or of the gallery) are cleared
            DevicePhotos?.ForEach(x => x.Selected = false);
            // The device ticks were just cleared, so the count falls back to the photos from Init.
            OnPropertyChanged(nameof(SelectedCountText));
        }
        catch (Exception ex)
        {
            App.Analytics.LogException("CreateAlbumViewModel.OnAddPhotos", ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void OnPhotoTapped(Media media)
    {
        if (media == null)
        {
            return;
        }
        // The tick is stored on the Media object itself, which SelectedPhotos reads, so only the
        // count text needs a refresh.
        media.Selected = !media.Selected;
        OnPropertyChanged(nameof(SelectedCountText));
    }

    private async Task OnValidate()
    {
        if (IsBusy)
        {
            return;
        }
        IsBusy = true;
        try
        {
            var toaster = App.Services.GetService<IToaster>();
            // A local copy: creating an album below does not assign _album, so IsNewAlbum and
            // Title keep their values.
            var album = _album;
            if (album == null)
            {
                // A blank or whitespace-only name stops here with a toast and leaves the page
                // open.
                if (string.IsNullOrWhiteSpace(AlbumName))
                {
                    toaster?.ShowError(CommonStrings.toast_error_enter_album_name);
                    return;
                }
                var ct = GetCancellationToken();
                var response = await App.RestClient.CreateAlbum(AlbumName.Trim(), _folderId, ct, _guestSession);
                // If the token is cancelled while the request runs, the method returns without a
                // toast, upload or close.
                if (ct.IsCancellationRequested)
                {
                    return;
                }
                // Only 201 Created with a body counts as success; anything else shows the response
                // error and keeps the page open.
                if (response.StatusCode != HttpStatusCode.Created || response.Result == null)
                {
                    UtilsMobile.ShowResponseError(response);
                    return;
                }
                var created = response.Result;
                // The created album is rebuilt locally with the current time, and AlbumCreated is
                // raised before any upload is queued.
                album = new AlbumColumn(created.Label, created.Albumid, created.AccessRules, created.SortingKey, created.SortingType, DateTime.Now, null, created.SoundId, false);
                toaster?.ShowSuccess(CommonStrings.create_album_create_success, false);
                AlbumCreated?.Invoke(this, EventArgs.Empty);
            }

            var photos = SelectedPhotos;
            if (photos.Count > 0)
            {
                // The album is known by its id: the transfer manager uploads straight into it
                var folderKey = string.IsNullOrEmpty(_folderId) ? album.Id : _folderId;
                App.GettingMoreFolders[folderKey] = true;
                App.GettingMoreAlbums[folderKey + "_" + album.Label] = true;
                // The last argument is the guest session id, which is null when no guest session
                // was given to Init.
                await App.TransferManager.AddPhotosToUpload(photos, album.Id, folderKey, album.Label, true, _guestSession?.SessionId);
            }
            else if (_existingAlbum)
            {
                return;
            }

            // Pending work tied to this view model is cancelled before leaving.
            CancelCancellationToken();
            await Close();
        }
        catch (Exception ex)
        {
            App.Analytics.LogException("CreateAlbumViewModel.OnValidate", ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task OnBack()
    {
        if (IsBusy)
        {
            return;
        }
        IsBusy = true;
        try
        {
            CancelCancellationToken();
            await Close();
        }
        catch (Exception ex)
        {
            App.Analytics.LogException("CreateAlbumViewModel.OnBack", ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    private Task Close() => _isModal ? Navigation.PopModalAsync() : Navigation.PopAsync();
}
