/*
 * Drives one album screen. It loads album stats and pages of files from the REST client, keeps
 * only image, raw and video files, and lays them out as rows of three in AlbumPhotos, starting
 * with a leading upload row when uploads are allowed. A tap opens a full-screen viewer built from
 * a flat, cached Media list (_medias); that list is padded to the album's total count, rebuilt
 * whenever the rows change, and the viewer pulls further pages through LoadMoreMedias. Delete and
 * download go through a shared confirmation popup: the handler sets _confirmationKind, then
 * OnValidate acts on it. Copy and paste go through App.Clipboard, sorting lives in SessionSettings
 * and is read by every page request, and most handlers share the IsBusy guard so only one runs at
 * a time.
 */
using CommunityToolkit.Mvvm.Input;
using Lorvevo.Core.Resources;
using Lorvevo.Extensions;
using Lorvevo.GestureRecognizers;
using Lorvevo.Helpers;
using Lorvevo.Models;
using Lorvevo.Models.Rest;
using Lorvevo.Services;
using Lorvevo.Views;
using Lorvevo.Views.Popups;
using Microsoft.Extensions.DependencyInjection;
using Mopups.Services;
using Plugin.Maui.Audio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Lorvevo.ViewModels;

public partial class MySpaceAlbumViewModel:BaseViewModel
{
    /// <summary>
    /// Each command is created once in the constructor and wraps one handler below. The async ones
    /// run fire-and-forget, which is why most handlers catch and log their own exceptions.
    /// </summary>
    public Command BackCommand { get; private set; }
    public Command ShareAndOtherCommand { get; private set; }
    public Command<TapLongTapCommandArgs> ItemTappedCommand { get; private set; }
    public Command CancelMultiSelectCommand { get; private set; }
    public Command EnableMultiSelectCommand { get; private set; }
    public Command DeleteFilesCommand { get; private set; }
    public Command DownloadCommand { get; private set; }
    public Command ValidateCommand { get; private set; }
    public Command CancelCommand { get; private set; }
    public Command RefreshCommand { get; private set; }    
    public Command SelectCommand { get; private set; }
    public Command DownloadAlbumCommand { get; private set; }
    public Command AddMediaCommand { get; private set; }
    public Command DeleteAlbumCommand { get; private set; }
    public Command HelpCommand { get; private set; }
    public Command LastItemAppearingCommand { get; private set; }
    public Command SortTappedCommand { get; private set; }
    public Command SortByCustomCommand { get; private set; }
    public Command SortByNameCommand { get; private set; }
    public Command SortByShootingDateCommand { get; private set; }
    public Command SortByImportDateCommand { get; private set; }
    public Command SortByAscendingCommand { get; private set; }
    public Command SortByDescendingCommand { get; private set; }
    public Command OpenWebCommand { get; private set; }
    public Command StartPresentationCommand { get; private set; }
    public Command CopyFilesCommand { get; private set; }
    public Command PasteCommand { get; private set; }    
    public Command CopyConfirmedCommand { get; private set; }
    public Command MoveConfirmedCommand { get; private set; }
    public Command CopyAlbumCommand { get; private set; }
    /// <summary>
    /// Raised when AlbumPhotos is replaced, or when rows are appended to it in place, so listeners
    /// can redraw the list.
    /// </summary>
    public event EventHandler DataChanged;
    /// <summary>
    /// Carries the new multi-select state every time MultiSelectOn is set.
    /// </summary>
    public event EventHandler<bool> MultiSelectModeChanged;
    /// <summary>
    /// Raised after the server confirms the album deletion and before this page is popped.
    /// </summary>
    public event EventHandler AlbumDeleted;
    public event EventHandler Appearing;

    /// <summary>
    /// Image totals (raw files included) and video totals from the album stats; ConvertMedias uses
    /// their sum to size and pad _medias.
    /// </summary>
    private int _imagesCount;
    private int _videosCount;
    /// <summary>
    /// Offset of the next page to request. Only a successful page response advances it, so an
    /// unchanged value means the last LoadMore failed or was cancelled.
    /// </summary>
    private int _nextRequestOffset;
    /// <summary>
    /// True for the whole run of OnCopyConfirmed, so that OnPaste ignores a second paste while one
    /// is still in progress.
    /// </summary>
    private bool _isCopying;
    /// <summary>
    /// Records which action the shared confirmation popup is for. It is set just before the popup
    /// is pushed and read later by ConfirmMessage and OnValidate.
    /// </summary>
    private AlbumPhotosConfirmation _confirmationKind;
    private AlbumColumn _album;
    private string _folderPath;
    /// <summary>
    /// Non-null when browsing another space as a guest. It is passed to the REST calls and makes
    /// the Can... properties follow the album's access rules.
    /// </summary>
    private SessionInfo _guestSession;
    /// <summary>
    /// Flat list fed to the full-screen viewer, built lazily. It is set to null whenever the rows
    /// change so that ConvertMedias rebuilds it.
    /// </summary>
    private List<Media> _medias;

    private bool _canPasteFiles;
    private bool _hasMoreToRequest;

    private double _rowHeight;
    private double _thumbHeight;
    private string _publishedDateText;
    private string _photosCountText;

    public string Title => _album?.Label;
    public bool IsGuestSpace => _guestSession != null;
    /// <summary>
    /// In a guest space each permission comes from the album's access rules and is false when no
    /// rules are present; in the user's own space it is always true.
    /// </summary>
    public bool CanUploadFiles => _guestSession != null ? _album?.AccessRules != null && _album.AccessRules.Upload : true;
    public bool CanDownloadFiles => _guestSession != null ? _album?.AccessRules != null && _album.AccessRules.Download : true;
    public bool CanDeleteFiles => _guestSession != null ? _album?.AccessRules != null && _album.AccessRules.Delete : true;
    public bool CanOrderPrints => _guestSession != null ? _album?.AccessRules != null && _album.AccessRules.PrintOrder : true;
    public bool CanPasteFiles { get => _canPasteFiles; set => SetProperty(ref _canPasteFiles, value); }
    public bool HasMoreToRequest { get => _hasMoreToRequest; set => SetProperty(ref _hasMoreToRequest, value); } 
    public double RowHeight { get => _rowHeight; set => SetProperty(ref _rowHeight, value); }
    public double ThumbHeight { get => _thumbHeight; set => SetProperty(ref _thumbHeight, value); }
    public string PublishedDateText { get => _publishedDateText; set => SetProperty(ref _publishedDateText, value); }
    public string PhotosCountText { get => _photosCountText; set => SetProperty(ref _photosCountText, value); }

    /// <summary>
    /// Gap between thumbnails, in device-independent units, used by the thumbnail size calculation
    /// in the constructor.
    /// </summary>
    private double _thumbsSpacing = 2;
    private List<AlbumPhotosRow> _albumPhotos;
    private int _selectedCount;
    private bool _multiSelectOn;
    private bool _firstAppearence = true;

    /// <summary>
    /// Rows of up to three files. When uploads are allowed, the first row keeps First null and its
    /// Second and Third hold the first two files.
    /// </summary>
    public List<AlbumPhotosRow> AlbumPhotos { get => _albumPhotos; set => SetProperty(ref _albumPhotos, value); }
    public string SelectedCountText
    {
        get
        {
            // The singular label is used only for exactly one; zero also takes the plural label.
            string sel = _selectedCount == 1 ? CommonStrings.photo_selected : CommonStrings.photos_selected;
            return $"{_selectedCount} {sel}";
        }
    }

    public bool MultiSelectOn
    {
        get => _multiSelectOn;
        set
        {
            // The steps below run on every set, even when the value does not change, because the
            // result of SetProperty is not checked.
            try
            {
                SetProperty(ref _multiSelectOn, value);
                // Entering multi-select clears any leftover Selected flags so the count starts
                // from nothing.
                if (value == true)
                    UnSelectAll();
                MultiSelectModeChanged?.Invoke(this, value);             
                // The options menu is hidden while selecting and shown again on leaving.
                HasOptionsMenu = !value;
            }
            catch (Exception e) { App.Analytics.LogException("MySpaceAlbumViewModel.SetMultiSelectOn", e); }
        }
    }

    public string ConfirmMessage
    {
        get
        {
            // Text for the shared ConfirmPopupPage, which gets this view model as its binding
            // context; any kind not listed yields an empty string.
            if (_confirmationKind == AlbumPhotosConfirmation.Delete)
                return CommonStrings.confirm_delete_album_files;
            else if (_confirmationKind == AlbumPhotosConfirmation.DeleteAlbum)
                return CommonStrings.confirm_delete_whole_album;
            else if (_confirmationKind == AlbumPhotosConfirmation.Download)
                return CommonStrings.confirm_download;
            else if (_confirmationKind == AlbumPhotosConfirmation.DownloadAlbum)
                return CommonStrings.confirm_download_album;
            return "";
        }
    }

    /// <summary>
    /// Snapshot of the stored sort type and direction. OnSortTapped refreshes it before showing the
    /// sorting popup.
    /// </summary>
    public CurrentMediaSorting CurrentMediaSorting { get; private set; }

    public MySpaceAlbumViewModel()
    {
        CurrentMediaSorting = new CurrentMediaSorting();
        ItemTappedCommand = new Command<TapLongTapCommandArgs>(async (e) => await ItemTapped(e));
        BackCommand = new Command(async () => await OnBack());
        ShareAndOtherCommand = new Command(async () => await OnShareAndOther());
        CancelMultiSelectCommand = new Command(OnCancelMultiSelect);
        EnableMultiSelectCommand = new Command(async () => await OnEnableMultiSelect());
        DeleteFilesCommand = new Command(async () => await OnDeleteFiles());
        DownloadCommand = new Command(async () => await OnDownload());
        ValidateCommand = new Command(async () => await OnValidate());
        CancelCommand = new Command(async () => await OnCancel());
        RefreshCommand = new Command(async () => await OnRefresh());
        ShowOptionsCommand = new Command(async () => await OnShowOptions());
        SelectCommand = new Command(async () => await OnSelect());
        DownloadAlbumCommand = new Command(async () => await OnDownloadAlbum());
        AddMediaCommand = new Command(async () => await OnAddMedia());
        DeleteAlbumCommand = new Command(async () => await OnDeleteAlbum());
        HelpCommand = new Command(async () => await OnShowHelp());
        LastItemAppearingCommand = new Command(async () => await OnLastItemAppearing());
        SortTappedCommand = new Command(async () => await OnSortTapped());
        SortByCustomCommand = new Command(async () => await OnSortByType(MediaSorting.Custom));
        SortByNameCommand = new Command(async () => await OnSortByType(MediaSorting.Name));
        SortByShootingDateCommand = new Command(async () => await OnSortByType(MediaSorting.ShootingDate));
        SortByImportDateCommand = new Command(async () => await OnSortByType(MediaSorting.ImportDate));
        SortByAscendingCommand = new Command(async () => await OnSortByDirection(SortDirection.Ascending));
        SortByDescendingCommand = new Command(async () => await OnSortByDirection(SortDirection.Descending));
        StartPresentationCommand = new Command(async () => await OnStartPresentation());
        OpenWebCommand = new Command(async () => await OnOpenWeb());
        CopyFilesCommand = new Command(OnCopyFiles);
        PasteCommand = new Command(async () => await OnPaste());
        CopyConfirmedCommand = new Command(async () => await OnCopyConfirmed(false));
        MoveConfirmedCommand = new Command(async () => await OnCopyConfirmed(true));
        CopyAlbumCommand = new Command(async () => await OnCopyAlbum());
        
        // Converts the screen width from pixels to device-independent units and sizes each
        // thumbnail so that four of them plus three gaps fill it. Example: 1080 px at density 2.7
        // gives 400, so ThumbHeight = (400 - 6) / 4 = 98.5 and RowHeight = 100.5.
        var displayInfo = DeviceDisplay.MainDisplayInfo;
        var deviceWidth = displayInfo.Width / displayInfo.Density;
        ThumbHeight = (deviceWidth - _thumbsSpacing * 3) / 4;
        RowHeight = ThumbHeight + _thumbsSpacing;
        HasOptionsMenu = true;
    }

    /// <summary>
    /// Binds the view model to one album. It has to run before any load: ReloadData returns early
    /// while _album is null, and the other handlers read _album.Id and _guestSession.
    /// </summary>
    public void Init(AlbumColumn album, string folderPath, SessionInfo guestSession)
    {
        _album = album;
        _folderPath = folderPath;
        _guestSession = guestSession;
        PublishedDateText = CommonStrings.my_space_published + " " + _album.PublicationDate.ToShortDateString();
        // Pasting is offered only in the user's own space, only when the clipboard holds files
        // copied from some album, and never back into the album they came from.
        string filesCopiedAlbumId = App.Clipboard.GetFilesCopiedAlbumId();
        CanPasteFiles = guestSession == null && !string.IsNullOrEmpty(filesCopiedAlbumId) && !filesCopiedAlbumId.Equals(_album.Id);
        // These properties are computed from _album and _guestSession, which have no notifying
        // setters, so bindings must be told to read them again.
        OnPropertyChanged(nameof(Title));
        OnPropertyChanged(nameof(IsGuestSpace));
        OnPropertyChanged(nameof(CanUploadFiles));
        OnPropertyChanged(nameof(CanDownloadFiles));
        OnPropertyChanged(nameof(CanDeleteFiles));
        OnPropertyChanged(nameof(CanOrderPrints));
    }

    /// <summary>
    /// Fetches the stats, then the first page of files, builds the rows into a new list, and
    /// publishes it only when something changed. With forceRefresh false it first pages forward
    /// until the new list has as many rows as the one on screen; the comparison then runs row for
    /// row and the user keeps the pages already scrolled through. With forceRefresh true the new
    /// first page always replaces AlbumPhotos. Errors show a toast and are logged, and IsRefreshing
    /// is cleared at the end whatever happens.
    /// </summary>
    private async Task ReloadData(bool forceRefresh)
    {
        try
        {
            if (forceRefresh) IsRefreshing = true;
            // The token is checked after each await, so a cancelled load stops before it touches
            // any state.
            CancellationToken ct = GetCancellationToken();            
            if (_album == null)
                return;
            ResponseResultGeneric<AlbumDetail> albumDetails = await App.RestClient.GetAlbumStats(_album.Id, ct, _guestSession);
            if (ct.IsCancellationRequested) return;
            if (albumDetails?.Result != null && albumDetails.StatusCode == HttpStatusCode.OK)
            {
                // Raw files count as images, and missing stats count as zero.
                _imagesCount = (albumDetails.Result?.Stats?.ImageCount ?? 0) + (albumDetails.Result?.Stats?.RawCount ?? 0);
                _videosCount = albumDetails.Result?.Stats?.VideoCount ?? 0;
                PhotosCountText = $"{_imagesCount} {CommonStrings.my_space_photos} - {_videosCount} {CommonStrings.my_space_videos}";

                //call api to get list
                var albumFilesResult = await App.RestClient.GetAlbumFiles(_album.Id, SessionSettings.MediaSortingType, SessionSettings.MediaSortingDirection, 0, ct, _guestSession);
                if (ct.IsCancellationRequested) return;
                if (albumFilesResult?.Result?.List != null && albumFilesResult.StatusCode == HttpStatusCode.OK)
                {
                    // Only image, raw and video entries are kept; any other file type from the
                    // server is dropped before rows are built.
                    List<AlbumFile> filteredList = albumFilesResult.Result.List.Where((x) => x.LorvevoType.Equals("image") || x.LorvevoType.Equals("raw") || x.LorvevoType.Equals("video")).ToList();
                    var photosRows = new List<AlbumPhotosRow>();
                    // The all-null row holds the upload slot. AddRowsFromResult then fills its
                    // Second and Third with the first two files.
                    if (CanUploadFiles)
                    {
                        photosRows.Add(new AlbumPhotosRow(null, null, null));
                    }
                    AddRowsFromResult(photosRows, filteredList);
                    // More pages exist unless the first page already held every file; the next
                    // request starts right after this page.
                    HasMoreToRequest = albumFilesResult.Result.PageCount == albumFilesResult.Result.TotalCount ? false : true;
                    _nextRequestOffset = albumFilesResult.Result.PageCount;
                    if (!forceRefresh && HasMoreToRequest)
                    {
                        // Keeps loading until the new list is at least as long as the displayed
                        // one. The offset check ends the loop when LoadMore fails or is cancelled,
                        // because only success moves _nextRequestOffset.
                        while (HasMoreToRequest && AlbumPhotos != null && photosRows.Count < AlbumPhotos.Count)
                        {
                            int previousOffset = _nextRequestOffset;
                            await LoadMore(_nextRequestOffset, photosRows, false);
                            if (_nextRequestOffset == previousOffset) break;
                        }
                    }
                    // A forced reload always counts as a change. Otherwise a slot-by-slot
                    // comparison runs only when the row counts match; any difference in length
                    // counts as a change.
                    bool dataChanged = forceRefresh;
                    if (!forceRefresh && AlbumPhotos != null && AlbumPhotos.Count == photosRows.Count)
                    {
                        dataChanged = false;
                        for (int i = 0; i < AlbumPhotos.Count; i++)
                        {
                            var oldRow = AlbumPhotos[i];
                            var newRow = photosRows[i];
                            if (!AreAlbumFilesEqual(oldRow.First, newRow.First) || !AreAlbumFilesEqual(oldRow.Second, newRow.Second) || !AreAlbumFilesEqual(oldRow.Third, newRow.Third))
                            {
                                dataChanged = true;
                                break;
                            }
                        }
                    }
                    else
                        dataChanged = true;
                    if (dataChanged)
                    {                        
                        // _medias is dropped so the viewer list is rebuilt from the new rows on
                        // next use.
                        IsRefreshing = true;
                        _medias = null;
                    }                    
                    if (forceRefresh || dataChanged)
                    {
                        // The list is replaced as a whole, which raises the AlbumPhotos change,
                        // and DataChanged tells listeners to redraw.
                        AlbumPhotos = photosRows;
                        DataChanged?.Invoke(this, null);
                    }                    
                }
                else
                    UtilsMobile.ShowResponseError(albumFilesResult);
            }
            else            
                UtilsMobile.ShowResponseError(albumDetails);            
        }
        catch (Exception ex)
        {
            var toaster = App.Services.GetService<IToaster>();
            toaster?.ShowError(CommonStrings.toast_error_something_wrong);
            App.Analytics.LogException("MySpaceAlbumViewModel->ReloadData", ex);
        }
        finally { IsRefreshing = false; }
    }

    /// <summary>
    /// Appends files as rows of three, first topping up the last existing row so that pages join
    /// without gaps: an empty Second takes two files, an empty Third takes one. Example with the
    /// upload row and 5 files: the upload row gets f0 and f1, then the loop starts at index 2 and
    /// adds (f2, f3, f4). Without the upload row, 5 files give (f0, f1, f2) and (f3, f4, null).
    /// With fewer files than open slots, the unused slots stay null and the loop adds nothing.
    /// </summary>
    private void AddRowsFromResult(List<AlbumPhotosRow> photosRows, List<AlbumFile> filteredList)
    {
        int filteredCount = filteredList.Count;
        int fileIndex = 0;
        if (photosRows.Count > 0)//complete last previous row
        {
            var lastRow = photosRows.Last();
            if (lastRow.Second == null)
            {
                lastRow.Second = filteredCount > 0 ? filteredList[0] : null;
                lastRow.Third = filteredCount > 1 ? filteredList[1] : null;
                fileIndex = 2;
            }
            else if (lastRow.Third == null)
            {
                lastRow.Third = filteredCount > 0 ? filteredList[0] : null;
                fileIndex = 1;
            }
        }
        for (int i = fileIndex; i < filteredCount; i = i + 3)
        {
            AlbumPhotosRow apr = new(filteredList[i],
                i + 1 < filteredCount ? filteredList[i + 1] : null,
                i + 2 < filteredCount ? filteredList[i + 2] : null);
            photosRows.Add(apr);
        }
    }

    /// <summary>
    /// Decides whether two slots show the same thing: same FileId, checksum, small thumbnail link
    /// and comment count, with missing values treated as empty text or zero. Two slots without a
    /// FileId, two empty slots included, count as equal; one null and one not count as different.
    /// Any exception is logged and the method returns false.
    /// </summary>
    public bool AreAlbumFilesEqual(AlbumFile a, AlbumFile b)
    {
        bool equal = false;
        try
        {
            if (a?.FileId == null && b?.FileId == null)
                return true;
            if (a == null && b != null || a != null && b == null)
                return false;
            equal = a.FileId.Equals(b.FileId) &&
                    (a.Checksum?.ChecksumStr ?? "").Equals(b.Checksum?.ChecksumStr ?? "") &&
                    (a.Links?.Small ?? "").Equals(b.Links?.Small ?? "") &&
                    (a.Comments?.Count ?? 0).Equals(b.Comments?.Count ?? 0);
        }
        catch (Exception e) { App.Analytics.LogException("AreAlbumFilesEqual", e); }
        return equal;
    }

    /// <summary>
    /// Pull-to-refresh path: a forced reload that always replaces the rows and restarts paging from
    /// the first page.
    /// </summary>
    async Task OnRefresh()
    {
        IsRefreshing = true;
        await ReloadData(true);
        IsRefreshing = false;
    }
        
    /// <summary>
    /// A plain tap outside multi-select opens the viewer at the tapped file. A plain tap during
    /// multi-select recounts the selection. A long tap outside multi-select turns it on, and a long
    /// tap during multi-select does nothing here.
    /// </summary>
    private async Task ItemTapped(TapLongTapCommandArgs e)
    {
        // Guards against re-entry: a second tap while this handler is awaiting is ignored, and
        // finally releases the guard even on error.
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            if (e.LongTap == false && MultiSelectOn == false)
            {
                await ConvertMedias();
                // The index comes from walking the rows in the same order that ConvertMedias
                // flattens them, so it points at the same file in _medias.
                int tappedIndex = GetSelectedIndex((AlbumFile)e.Sender);
                // The bounds check stops a stale index, for example when the tapped file was not
                // found among the rows.
                if (_album != null && _medias != null && _medias.Count > tappedIndex && tappedIndex >= 0)
                {
                    var fullPhotosPage = new FullPhotoPage();
                    ((FullPhotoViewModel)fullPhotosPage.BindingContext).Closing += FullPhotosPage_Closing;
                    ((FullPhotoViewModel)fullPhotosPage.BindingContext).Init(_medias, _medias[tappedIndex], true, _album.Id, _album.Label, _folderPath, _album.SoundId, guestSession: _guestSession, accessRules: _album.AccessRules);
                    ((FullPhotoViewModel)fullPhotosPage.BindingContext).SetLoadMoreCallback(LoadMoreMedias);
                    // The push animates only on iOS. The status bar is then hidden on the main
                    // thread for the full-screen view.
                    await Navigation.PushModalAsync(fullPhotosPage, OperatingSystem.IsIOS());
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        var statusBarChanger = App.Services.GetService<IStatusBarChanger>();
                        statusBarChanger?.HideStatusBar();
                    });
                }
            }
            else
            {
                if (!e.LongTap)
                    UpdatePhotoCount();
                else if(!MultiSelectOn)
                {
                    // Setting MultiSelectOn has just cleared every Selected flag, so the count is
                    // reset to zero to match.
                    MultiSelectOn = true;
                    _selectedCount = 0;
                    OnPropertyChanged(nameof(SelectedCountText));
                }
            }
        }
        catch (Exception ex) { App.Analytics.LogException("MySpaceAlbumViewModel.ItemTapped", ex); }    
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Counts the non-null slots that come before the tapped file, comparing by reference. Third is
    /// checked only when Second is non-null, matching ConvertMedias, and the empty upload slot is
    /// skipped. Example: with rows (null, a, b) and (c, d, e), tapping d gives 3. If the file is
    /// not present, the result is the number of files walked.
    /// </summary>
    private int GetSelectedIndex(AlbumFile tappedFile)
    {
        int index = 0;
        foreach (var photoRow in AlbumPhotos)
        {
            if (photoRow.First != null)
            {
                if (photoRow.First == tappedFile)
                    break;
                index++;
            }
            if (photoRow.Second != null)
            {
                if (photoRow.Second == tappedFile)
                    break;
                index++;
                if (photoRow.Third != null)
                {
                    if (photoRow.Third == tappedFile)
                        break;
                    index++;
                }
            }
        }
        return index;
    }

    /// <summary>
    /// Builds _medias only when it is null, on a background thread, converting each loaded file
    /// with the album's folder path in row order. It then pads the list with empty Media objects up
    /// to the stats total, so the viewer sees the full length of the album before every page is
    /// loaded. Example: 120 images and 5 videos with 60 files loaded gives 65 empty entries. If
    /// more files are loaded than the stats count, no padding is added.
    /// </summary>
    private async Task ConvertMedias()
    {
        if (_medias == null)
        {
            await Task.Run(() =>
            {
                var mediaReader = App.Services.GetService<IMediaReader>();
                int totalMediasCount = _videosCount + _imagesCount;
                _medias = new List<Media>(totalMediasCount);
                if (AlbumPhotos != null && AlbumPhotos.Count > 0)
                {                    
                    foreach (var photoRow in AlbumPhotos)
                    {
                        if (photoRow.First != null)
                            _medias.Add(photoRow.First.ConvertToMedia(_folderPath));
                        if (photoRow.Second != null)
                        {
                            _medias.Add(photoRow.Second.ConvertToMedia(_folderPath));
                            if (photoRow.Third != null)
                                _medias.Add(photoRow.Third.ConvertToMedia(_folderPath));
                        }
                    }
                }
                while (_medias.Count < totalMediasCount) //fill with empty medias
                {
                    _medias.Add(new Media());
                }
            });
        }
    }

    private void OnCancelMultiSelect()
    {
        MultiSelectOn = false;
    }

    /// <summary>
    /// Opens the viewer at the first media. It differs from the tap path only in the start position
    /// and in passing true in the argument after the sound id.
    /// </summary>
    private async Task OnStartPresentation()
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            // Closes the top popup, if there is one, before going on; several handlers below begin
            // the same way.
            if (MopupService.Instance.PopupStack.Count > 0)
            {
                await MopupService.Instance.PopAsync(false);
            }
            await ConvertMedias();
            if (_medias != null && _medias.Count > 0)
            {
                var fullPhotosPage = new FullPhotoPage();
                ((FullPhotoViewModel)fullPhotosPage.BindingContext).Closing += FullPhotosPage_Closing;
                ((FullPhotoViewModel)fullPhotosPage.BindingContext).Init(_medias, _medias[0], true, _album.Id, _album.Label, _folderPath, _album.SoundId, true, _guestSession, _album.AccessRules);
                ((FullPhotoViewModel)fullPhotosPage.BindingContext).SetLoadMoreCallback(LoadMoreMedias);
                await Navigation.PushModalAsync(fullPhotosPage, OperatingSystem.IsIOS());
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    var statusBarChanger = App.Services.GetService<IStatusBarChanger>();
                    statusBarChanger?.HideStatusBar();
                });
            }
        }
        catch (Exception ex) { App.Analytics.LogException("MySpaceAlbumViewModel.OnStartPresentation", ex); }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Opens the album in the browser. The space name and session id come from the guest session
    /// when browsing as a guest, otherwise from the stored app settings, with empty text as the
    /// fallback.
    /// </summary>
    async Task OnOpenWeb()
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            if (MopupService.Instance.PopupStack.Count > 0)
            {
                await MopupService.Instance.PopAsync(false);
            }
            // Returns without opening anything when the album has no id; finally still clears
            // IsBusy.
            if (string.IsNullOrEmpty(_album?.Id)) return;
            string spaceName = _guestSession?.SpaceName ?? App.AppSettings.Get("space_name", "");
            string sessionId = _guestSession?.SessionId ?? App.AppSettings.Get("session_id", "");
            await Launcher.OpenAsync($"https://private.photospace.example/users/{spaceName}/albums/{_album.Id}?sessionid={sessionId}");
            App.Analytics.LogEvent("WebAlbum");
        }
        catch (Exception ex) { App.Analytics.LogException("MySpaceAlbumViewModel.OnOpenWeb", ex); }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// For files copied from the user's own space (no origin session), shows a popup bound to this
    /// view model, where CopyConfirmedCommand or MoveConfirmedCommand can run. Files copied from a
    /// guest space are copied at once, with no move option.
    /// </summary>
    private async Task OnPaste()
    {
        // OnCopyConfirmed does not set IsBusy, so _isCopying is what blocks a new paste while a
        // copy or move is running.
        if (IsBusy || _isCopying) return;
        try
        {
            IsBusy = true;
            var originSession = App.Clipboard.GetOriginSession();
            if (originSession == null)
            {
                if (MopupService.Instance.PopupStack.Count > 0)
                {
                    await MopupService.Instance.PopAsync(false);
                }
                var pastePopupPage = new ChoosePastePopupPage();
                pastePopupPage.BindingContext = this;
                await MopupService.Instance.PushAsync(pastePopupPage, true);
            }
            else
                await OnCopyConfirmed(false);            
        }
        catch (Exception ex) { App.Analytics.LogException("MySpaceAlbumViewModel.OnPaste", ex); }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Copies each clipboard file from its origin album into this album. For a move, each source
    /// file is deleted once its own copy has succeeded. A progress toast comes first and a result
    /// toast after: a single error toast if any copy failed, otherwise a success message based on
    /// the count. Paste is then turned off and the rows are reloaded with a forced refresh.
    /// </summary>
    private async Task OnCopyConfirmed(bool move)
    {
        _isCopying = true;
        try
        {
            if (MopupService.Instance.PopupStack.Count > 0)
            {
                await MopupService.Instance.PopAsync(false);
            }
            var originSession = App.Clipboard.GetOriginSession();
            var originAlbumId = App.Clipboard.GetFilesCopiedAlbumId();
            var filesToPaste = App.Clipboard.PasteAlbumFiles();
            CancellationToken ct = GetCancellationToken();            
            var toaster = App.Services.GetService<IToaster>();
            if (filesToPaste.Count == 1)
                toaster?.ShowSuccess(move ? CommonStrings.moving_file : CommonStrings.copying_file, false);
            else if (move)
                toaster?.ShowSuccess($"{filesToPaste.Count} {CommonStrings.moving_files}", false);
            else toaster?.ShowSuccess($"{filesToPaste.Count} {CommonStrings.copying_files}", false);
            // At most three copy requests are in flight at once.
            ParallelOptions parallelOptions = new()
            {
                MaxDegreeOfParallelism = 3
            };
            int failedCount = 0;
            // The loop body runs concurrently, so failedCount is only changed through Interlocked.
            await Parallel.ForEachAsync(filesToPaste, parallelOptions, async (file, ct) =>
            {
                if (ct.IsCancellationRequested) return;
                var copyResponse = await App.RestClient.CopyFileToAlbum(file.Name, file.FileId, originAlbumId, _album.Id, ct, originSession);
                // A missing response or a status outside 2xx counts as a failure and skips the
                // delete of the source.
                if (copyResponse == null || (int)copyResponse.StatusCode < 200 || (int)copyResponse.StatusCode >= 300)
                {
                    Interlocked.Increment(ref failedCount);
                    return;
                }
                if (move)
                    await App.RestClient.DeleteFile(originAlbumId, file.FileId, ct);
                return;
            });
            if (failedCount > 0)
                toaster?.ShowError(CommonStrings.copy_paste_error);
            else if (filesToPaste.Count == 1)
                toaster?.ShowSuccess(move ? CommonStrings.move_file_success : CommonStrings.copy_file_success, false);
            else if (move)
                toaster?.ShowSuccess($"{filesToPaste.Count} {CommonStrings.move_files_success}", false);
            else toaster?.ShowSuccess($"{filesToPaste.Count} {CommonStrings.copy_files_success}", false);
            // If the page's token was cancelled meanwhile, paste stays on and no reload runs.
            if (ct.IsCancellationRequested) return;
            CanPasteFiles = false;
            await ReloadData(true);
        }
        catch (Exception ex) 
        {
            var toaster = App.Services.GetService<IToaster>();
            toaster?.ShowError(CommonStrings.copy_paste_error);
            App.Analytics.LogException("MySpaceAlbumViewModel.OnCopyConfirmed", ex);
        }
        finally
        {
            // Cleared in finally so that a failure can never leave pasting blocked.
            _isCopying = false;
        }
    }

    /// <summary>
    /// Puts the selected files on the shared clipboard together with this album's id and guest
    /// session, which Init reads to decide whether pasting is offered, then leaves multi-select.
    /// </summary>
    private void OnCopyFiles()
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            List<AlbumFile> multiFilesToCopy = GetSelectedPhotos();
            App.Clipboard.CopyAlbumFiles(multiFilesToCopy, _album.Id, _guestSession);
            MultiSelectOn = false;
        }
        catch (Exception ex) { App.Analytics.LogException("MySpaceAlbumViewModel.OnCopyFiles", ex); }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Puts the whole album, by id and label, on the clipboard.
    /// </summary>
    private async Task OnCopyAlbum()
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            if (MopupService.Instance.PopupStack.Count > 0)
            {
                await MopupService.Instance.PopAsync(false);
            }
            App.Clipboard.CopyAlbum(_album.Id, _album.Label, _guestSession);
        }
        catch (Exception ex) { App.Analytics.LogException("MySpaceAlbumViewModel.OnCopyAlbum", ex); }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Menu route into multi-select, with the same resets as a long tap.
    /// </summary>
    private async Task OnEnableMultiSelect()
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            if (MopupService.Instance.PopupStack.Count > 0)
            {
                await MopupService.Instance.PopAsync(false);
            }
            MultiSelectOn = true;
            _selectedCount = 0;
            OnPropertyChanged(nameof(SelectedCountText));
        }
        catch (Exception ex) { App.Analytics.LogException("MySpaceAlbumViewModel.OnEnableMultiSelect", ex); }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Recounts the Selected flags across every row after a tap during multi-select, and refreshes
    /// the count text.
    /// </summary>
    private void UpdatePhotoCount()
    {
        int count = 0;
        AlbumPhotos.ForEach(ar =>
        {
            if (ar.First?.Selected == true) count++;
            if (ar.Second?.Selected == true) count++;
            if (ar.Third?.Selected == true) count++;
        });
        _selectedCount = count;
        OnPropertyChanged(nameof(SelectedCountText));
    }

    /// <summary>
    /// Null-safe, because the MultiSelectOn setter can call it before any rows have loaded.
    /// </summary>
    private void UnSelectAll()
    {
        AlbumPhotos?.ForEach(ar =>
        {
            if (ar?.First != null)
                ar.First.Selected = false;
            if (ar?.Second != null)
                ar.Second.Selected = false;
            if (ar?.Third != null)
                ar.Third.Selected = false;
        });
    }

    /// <summary>
    /// Acts only during multi-select: it records the kind and shows the confirmation popup, and
    /// OnValidate does the actual deletion.
    /// </summary>
    private async Task OnDeleteFiles()
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            if (MultiSelectOn)
            {
                _confirmationKind = AlbumPhotosConfirmation.Delete;
                ConfirmPopupPage popup = new(false);
                popup.BindingContext = this;
                await MopupService.Instance.PushAsync(popup);
            }
        }
        catch (Exception e) { App.Analytics.LogException("OnDeleteFiles", e); }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Same pattern as OnDeleteFiles, for downloading the selected files.
    /// </summary>
    private async Task OnDownload()
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            if (MultiSelectOn)
            {
                _confirmationKind = AlbumPhotosConfirmation.Download;
                ConfirmPopupPage popup = new(false);
                popup.BindingContext = this;
                await MopupService.Instance.PushAsync(popup);
            }
        }
        catch (Exception e) { App.Analytics.LogException("OnDownload", e); }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Runs the action the confirmation popup was opened for, as recorded in _confirmationKind.
    /// Downloading and deleting the selection also need multi-select to still be on; the album-wide
    /// actions do not. Each branch that finishes normally ends by leaving multi-select; the early
    /// returns on cancellation or a failed album listing skip that step.
    /// </summary>
    private async Task OnValidate()
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            if (MopupService.Instance.PopupStack.Count > 0)
            {
                await MopupService.Instance.PopAsync(false);
            }
            CancellationToken ct = GetCancellationToken();
            if (_confirmationKind == AlbumPhotosConfirmation.Download && MultiSelectOn)
            {
                // Queues the selected files with the transfer manager. If the main page is tabbed,
                // it then switches to the tab whose navigation root is TransfersPage.
                await App.TransferManager.AddPhotosToDownload(GetSelectedPhotos(), _album.Id, _album.Label, _folderPath, _guestSession?.SessionId);
                var tabbedPage = Application.Current.MainPage as TabbedPage;
                if (tabbedPage != null)
                    tabbedPage.CurrentPage = tabbedPage.Children.FirstOrDefault(x => x is NavigationPage && ((NavigationPage)x).RootPage is TransfersPage);
            }
            else if (_confirmationKind == AlbumPhotosConfirmation.DownloadAlbum)
            {
                // Asks for every file in the album in custom ascending order, whatever the current
                // sort. This list is not filtered by type, unlike the rows.
                var response = await App.RestClient.GetAllAlbumFiles(_album.Id, MediaSorting.Custom, SortDirection.Ascending, ct, _guestSession);
                if (!ct.IsCancellationRequested && response?.Result?.List != null && response.StatusCode == HttpStatusCode.OK)
                {
                    await App.TransferManager.AddPhotosToDownload(response.Result.List, _album.Id, _album.Label, _folderPath, _guestSession?.SessionId);
                    var tabbedPage = Application.Current.MainPage as TabbedPage;
                    if (tabbedPage != null)
                        tabbedPage.CurrentPage = tabbedPage.Children.FirstOrDefault(x => x is NavigationPage && ((NavigationPage)x).RootPage is TransfersPage);
                }
                else
                {
                    var toaster = App.Services.GetService<IToaster>();
                    toaster?.ShowError(CommonStrings.toast_error_something_wrong);
                    return;
                }
            }
            else if (_confirmationKind == AlbumPhotosConfirmation.Delete && MultiSelectOn)
            {
                var multiFilesToDelete = GetSelectedPhotos();
                List<Task<ResponseResultGeneric<object>>> tasks = new List<Task<ResponseResultGeneric<object>>>();
                // All deletes start at once and are awaited together. A 204 No Content response
                // counts as a success; for example, 5 requests with 4 such responses report 4
                // deleted.
                multiFilesToDelete.ForEach(x => tasks.Add(App.RestClient.DeleteFile(_album.Id, x.FileId, ct, _guestSession)));
                await Task.WhenAll(tasks);
                if (ct.IsCancellationRequested) return;
                int nNoContent = tasks.Count(x => x.Result != null && x.Result.StatusCode == HttpStatusCode.NoContent);
                var toaster = App.Services.GetService<IToaster>();
                if (nNoContent == 0)
                    toaster?.ShowError(CommonStrings.gallery_delete_files_fail);
                else if (nNoContent == 1)
                    toaster?.ShowSuccess(CommonStrings.gallery_delete_file_success, false);
                else toaster?.ShowSuccess($"{nNoContent} {CommonStrings.gallery_delete_files_success}", false);
                // A forced reload so the deleted files disappear and paging restarts from the
                // first page.
                await ReloadData(true);
            }
            else if (_confirmationKind == AlbumPhotosConfirmation.DeleteAlbum)
            {
                var response = await App.RestClient.DeleteAlbum(_album.Id, ct, _guestSession);
                if (ct.IsCancellationRequested) return;
                if (response != null && response.StatusCode == HttpStatusCode.NoContent)
                {
                    // Listeners hear about the deletion before the page is popped, and a success
                    // toast follows.
                    AlbumDeleted?.Invoke(this, null);
                    await Navigation.PopAsync();
                    var toaster = App.Services.GetService<IToaster>();
                    toaster?.ShowSuccess(CommonStrings.album_delete_success, false);
                }
                else UtilsMobile.ShowResponseError(response, CommonStrings.album_delete_fail);
            }
            MultiSelectOn = false;            
        }
        catch (Exception e) { App.Analytics.LogException("MySpaceAlbumViewModel.OnValidate", e); }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Collects the selected files in row order, First then Second then Third.
    /// </summary>
    private List<AlbumFile> GetSelectedPhotos()
    {
        List<AlbumFile> selectedPhotos = new();
        AlbumPhotos.ForEach(ar =>
        {
            if (ar.First?.Selected == true) selectedPhotos.Add(ar.First);
            if (ar.Second?.Selected == true) selectedPhotos.Add(ar.Second);
            if (ar.Third?.Selected == true) selectedPhotos.Add(ar.Third);
        });
        return selectedPhotos;
    }

    /// <summary>
    /// Collects every non-null file in row order.
    /// </summary>
    private List<AlbumFile> GetAllPhotos()
    {
        List<AlbumFile> allPhotos = new();
        AlbumPhotos.ForEach(ar =>
        {
            if (ar.First != null) allPhotos.Add(ar.First);
            if (ar.Second != null) allPhotos.Add(ar.Second);
            if (ar.Third != null) allPhotos.Add(ar.Third);
        });
        return allPhotos;
    }

    /// <summary>
    /// Cancels the shared token first so that in-flight loads stop at their next check, then pops
    /// this page.
    /// </summary>
    private async Task OnBack()
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            CancelCancellationToken();
            await Navigation.PopAsync();
        }
        catch (Exception ex) { App.Analytics.LogException("MySpaceAlbumViewModel.OnBack", ex); }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Opens the sharing page for this album modally, in its own navigation stack.
    /// </summary>
    public async Task OnShareAndOther()
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            if (MopupService.Instance.PopupStack.Count > 0)
            {
                await MopupService.Instance.PopAsync(false);
            }
            if (string.IsNullOrEmpty(_album?.Id)) return;
            var manageSharingPage = new ManageSharingPage();
            ((ManageSharingViewModel)manageSharingPage.BindingContext).Init(album: _album, folder: null);
            await Navigation.PushModalAsync(new NavigationPage(manageSharingPage));
            App.Analytics.LogEvent("ShareAlbum");
        }
        catch (Exception ex) { App.Analytics.LogException("MySpaceAlbumViewModel.OnShareAndOther", ex); }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Shows MySpaceAlbumOptionsPage as a menu under the IsBusy guard.
    /// </summary>
    async Task OnShowOptions()
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            await ShowMenu(new MySpaceAlbumOptionsPage());
        }
        catch (Exception ex) { App.Analytics.LogException("MySpaceAlbumViewModel.OnShowOptions", ex); }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Sets up the confirmation for downloading the whole album; after confirmation, OnValidate
    /// fetches the full file list.
    /// </summary>
    private async Task OnDownloadAlbum()
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            if (MopupService.Instance.PopupStack.Count > 0)
            {
                await MopupService.Instance.PopAsync(false);
            }
            _confirmationKind = AlbumPhotosConfirmation.DownloadAlbum;
            var confirmPopup = new ConfirmPopupPage(false);
            confirmPopup.BindingContext = this;
            await MopupService.Instance.PushAsync(confirmPopup);
        }
        catch (Exception e) { App.Analytics.LogException("MySpaceAlbumViewModel.OnDownloadAlbum", e); }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Leaves multi-select, checks gallery permission, and opens CreateAlbumPage in a mode that
    /// adds new media to this existing album. Without permission it shows an error toast and stops.
    /// </summary>
    private async Task OnAddMedia()
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            if (MopupService.Instance.PopupStack.Count > 0)
            {
                await MopupService.Instance.PopAsync(false);
            }
            MultiSelectOn = false;
            var permsOk = await UtilsMobile.HasGalleryPermissions();
            if (!permsOk)
            {
                var toaster = App.Services.GetService<IToaster>();
                toaster?.ShowError(CommonStrings.gallery_no_permission_title);
                return;
            }
            CreateAlbumPage createAlbumPage = new();
            ((CreateAlbumViewModel)createAlbumPage.BindingContext).Init(null, _album, new(), newMediaOnly: true, existingAlbum: true, guestSession: _guestSession);
            App.Analytics.LogEvent("CreateAlbumMS");
            await Navigation.PushModalAsync(createAlbumPage);
        }
        catch (Exception e) { App.Analytics.LogException("MySpaceAlbumViewModel.OnAddMedia", e); }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Sets up the whole-album delete confirmation that OnValidate handles.
    /// </summary>
    private async Task OnDeleteAlbum()
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            if (MopupService.Instance.PopupStack.Count > 0)
            {
                await MopupService.Instance.PopAsync(false);
            }
            _confirmationKind = AlbumPhotosConfirmation.DeleteAlbum;
            var confirmPopup = new ConfirmPopupPage(false);
            confirmPopup.BindingContext = this;
            await MopupService.Instance.PushAsync(confirmPopup);
        }
        catch (Exception e) { App.Analytics.LogException("MySpaceAlbumViewModel.OnDeleteAlbum", e); }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Requests the page at offset with the current sort and appends its image, raw and video files
    /// to albumPhotos, topping up the last row first. The offset grows by PageCount. Example:
    /// offset 100 with PageCount 50 and TotalCount 180 gives a next offset of 150 with more to
    /// request; a further PageCount of 30 gives 180 and stops. On failure or cancellation nothing
    /// changes, which the loop in ReloadData relies on.
    /// </summary>
    private async Task LoadMore(int offset, List<AlbumPhotosRow> albumPhotos, bool forceRefresh)
    {
        CancellationToken ct = GetCancellationToken();
        var response = await App.RestClient.GetAlbumFiles(_album.Id, SessionSettings.MediaSortingType, SessionSettings.MediaSortingDirection, offset, ct, _guestSession);
        if (ct.IsCancellationRequested) return;
        if (response?.StatusCode == HttpStatusCode.OK && response.Result?.List != null)
        {
            List<AlbumFile> filteredList = response.Result.List.Where((x) => x.LorvevoType.Equals("image") || x.LorvevoType.Equals("raw") || x.LorvevoType.Equals("video")).ToList();
            AddRowsFromResult(albumPhotos, filteredList);
            // Callers that pass true hand in the displayed AlbumPhotos, which is edited in place,
            // so DataChanged is raised on the main thread.
            if (forceRefresh)
                await MainThread.InvokeOnMainThreadAsync(() => { DataChanged?.Invoke(this, null); });
            HasMoreToRequest = response.Result.PageCount + offset < response.Result.TotalCount;
            _nextRequestOffset = response.Result.PageCount + offset;
        }
        else
            UtilsMobile.ShowResponseError(response);
    }

    /// <summary>
    /// Endless scrolling: appends the next page to the shown rows and drops _medias so the viewer
    /// list is rebuilt to include it.
    /// </summary>
    private async Task OnLastItemAppearing()
    {
        if (HasMoreToRequest)
        {
            await LoadMore(_nextRequestOffset, AlbumPhotos, true);
            _medias = null;
        }
    }

    /// <summary>
    /// Callback for the full-screen viewer. It loads the next page, rebuilds _medias and returns
    /// it; when there is nothing more to request, it returns the current list unchanged.
    /// </summary>
    private async Task<List<Media>> LoadMoreMedias()
    {
        if (HasMoreToRequest)
        {
            await LoadMore(_nextRequestOffset, AlbumPhotos, true);
            _medias = null;
            await ConvertMedias();
        }
        return _medias;
    }

    /// <summary>
    /// Shows the help page for this screen in its own navigation stack and logs which page asked
    /// for it.
    /// </summary>
    protected async Task OnShowHelp()
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            if (MopupService.Instance.PopupStack.Count > 0)
            {
                await MopupService.Instance.PopAsync(false);
            }
            var helpPage = new HelpPage();
            ((HelpViewModel)helpPage.BindingContext).Init("web_big_white.png", "web_big.png", CommonStrings.help_title_my_space_album, CommonStrings.help_text_my_space_album);
            await Navigation.PushModalAsync(new NavigationPage(helpPage));
            App.Analytics.LogEvent("Help", new Dictionary<string, string> { { "page", "MySpaceAlbum" } });
        }
        catch (Exception ex) { App.Analytics.LogException("MySpaceAlbumViewModel.OnShowHelp", ex); }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Copies the stored sort into CurrentMediaSorting, then shows the sorting popup with this view
    /// model as its binding context, where the Sort... commands live.
    /// </summary>
    private async Task OnSortTapped()
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            CurrentMediaSorting.SortingType = SessionSettings.MediaSortingType;
            CurrentMediaSorting.SortingDirection = SessionSettings.MediaSortingDirection;
            SortingMediaOptionsPage filtering = new SortingMediaOptionsPage();
            filtering.BindingContext = this;
            await MopupService.Instance.PushAsync(filtering, true);
        }
        catch (Exception ex) { App.Analytics.LogException("MySpaceAlbumViewModel.OnSortTapped", ex); }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Closes the popup. Only when the type actually changes does it store the new type in
    /// SessionSettings and force a reload from the first page; picking the current type does
    /// nothing, and the early return still clears IsBusy through finally.
    /// </summary>
    private async Task OnSortByType(MediaSorting sortType)
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            if (MopupService.Instance.PopupStack.Count > 0)
            {
                await MopupService.Instance.PopAsync(false);
            }
            if (SessionSettings.MediaSortingType == sortType)
                return;
            SessionSettings.MediaSortingType = sortType;
            await ReloadData(true);
        }
        catch (Exception ex) { App.Analytics.LogException("AlbumSelectionViewModel.OnSortByType", ex); }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Same as OnSortByType, for ascending or descending order.
    /// </summary>
    private async Task OnSortByDirection(SortDirection sortDirection)
    {
        if (IsBusy) return;
        IsBusy = true;
        try
        {
            if (MopupService.Instance.PopupStack.Count > 0)
            {
                await MopupService.Instance.PopAsync(false);
            }
            if (SessionSettings.MediaSortingDirection == sortDirection)
                return;
            SessionSettings.MediaSortingDirection = sortDirection;
            await ReloadData(true);
        }
        catch (Exception ex) { App.Analytics.LogException("AlbumSelectionViewModel.OnSortByDirection", ex); }
        finally { IsBusy = false; }
    }
    
}
