/*
 * Drives a page for browsing a folder tree of albums, where the user can pick or create an album,
 * create a folder, or choose a folder path. FolderStack acts as a breadcrumb, and its last entry
 * is the current folder. Tapping a folder pushes onto or trims that stack, and then ReloadData
 * either reuses rows cached on that NavigationFolder or fetches folders and albums from the REST
 * client and builds grid rows from them. Sort choices made in a popup bound to this view model are
 * written to SessionSettings and trigger an uncached reload. Command handlers share an IsBusy
 * guard, so a tap that arrives while another handler runs is dropped.
 */
using FFImageLoading;
using FFImageLoading.Helpers;
using Lorvevo.Core.Resources;
using Lorvevo.Helpers;
using Lorvevo.Models;
using Lorvevo.Models.Rest;
using Lorvevo.Services;
using Lorvevo.Views;
using Lorvevo.Views.Popups;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Mopups.Services;
using System.ComponentModel;
using System.Text;
using static Lorvevo.Helpers.Enums;

namespace Lorvevo.ViewModels;

public partial class AlbumSelectionViewModel : SyncManagerViewModel
{
    #region Fields

    // Margins
    private const double _sideMargin = 14;
    /// <summary>
    /// ThumbHeight uses these: the side margin is counted twice for both edges, the spacing twice
    /// for the two gaps between three thumbnails, and the aspect ratio turns a column width into a
    /// height.
    /// </summary>
    private const double _thumbsSpacing = 10;
    private const double _albumLabelHeight = 38;
    private const double _thumbsAspectRatio = 0.887;

    /// <summary>
    /// Written by OnCollapsedChanged from the section headers' current state.
    /// </summary>
    private bool _collapsedFolders;
    private bool _collapsedAlbums;

    /// <summary>
    /// Media handed in through Init(List&lt;Media&gt;), and copied into each create-album page that
    /// is opened.
    /// </summary>
    private List<Media> _photos;
    /// <summary>
    /// Passed to every REST call and create page so that they run under this session; protected so
    /// derived view models can set it.
    /// </summary>
    protected SessionInfo _guestSession;
    /// <summary>
    /// Set when a background load fails, so OnTabAppearing retries with an uncached reload.
    /// </summary>
    private bool _loadedWithError;

    #endregion

    #region Properties

    // Bindable properties

    protected bool CanChooseAlbums { get; set; }
    /// <summary>
    /// Set to true in Init, and chooses between a normal push and a modal push for the create
    /// pages.
    /// </summary>
    protected bool IsModal { get; set; }

    /// <summary>
    /// Every command is created once in Init and forwards to an async handler.
    /// </summary>
    public Command BackCommand { get; private set; }
    public Command RefreshCommand { get; private set; }
    public Command<NavigationFolder> FolderTappedCommand { get; private set; }
    public Command<object> AlbumTappedCommand { get; private set; }
    public Command NewAlbumCommand { get; private set; }
    public Command NewFolderCommand { get; private set; }
    public Command CancelCommand { get; private set; }
    public Command ValidateCommand { get; private set; }
    public Command HelpCommand { get; private set; }
    public Command SortByCustomCommand { get; private set; }
    public Command SortByNameCommand { get; private set; }
    public Command SortByDateCommand { get; private set; }
    public Command SortByAscendingCommand { get; private set; }
    public Command SortByDescendingCommand { get; private set; }

    public event EventHandler AlbumCreated;
    public event EventHandler PagePopped;
    public event EventHandler<string> FolderPicked;

    /// <summary>
    /// IsLoading counts as content, so the list area stays shown during a load instead of switching
    /// to the empty state.
    /// </summary>
    public bool HasAlbumsOrFolders => HasFolders || HasAlbums || IsLoading;
    /// <summary>
    /// True only when nothing is loading, the no-internet state is off and there are neither albums
    /// nor folders, so the empty message never overlaps the offline message.
    /// </summary>
    public bool HasNoAlbumsOrFolders => !HasAlbumsOrFolders && !HasNoInternet && !IsLoading;

    /// <summary>
    /// A null header gives false, because a null IsCollapsed is not equal to false.
    /// </summary>
    public bool ShowFolders => FolderRows != null && FoldersHeader?.IsCollapsed == false;
    /// <summary>
    /// Also false whenever OnlyFolders is set, which hides albums in folder-picking mode.
    /// </summary>
    public bool ShowAlbums => !OnlyFolders && AlbumRows != null && AlbumsHeader?.IsCollapsed == false;

    private bool _isLoading;
    /// <summary>
    /// HasNoAlbumsOrFolders and HasAlbumsOrFolders both read IsLoading, so the setter raises change
    /// notifications for them.
    /// </summary>
    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            SetProperty(ref _isLoading, value);
            OnPropertyChanged("HasNoAlbumsOrFolders");
            OnPropertyChanged("HasAlbumsOrFolders");
        }
    }

    private List<AlbumRow> _albumRows;
    /// <summary>
    /// After storing the value, the setter recomputes HasAlbums, preferring the rows cached on the
    /// current folder when that folder has any.
    /// </summary>
    public List<AlbumRow> AlbumRows
    {
        get => _albumRows;
        set
        {
            SetProperty(ref _albumRows, value);
            List<AlbumRow> list = value;
            if (GetCurrentFolder()?.AlbumRows != null)
            {
                list = GetCurrentFolder().AlbumRows;
            }
            // Counts a row only if at least one of its three columns exists and is not an add
            // button, so a grid holding only the add tile reports no albums.
            HasAlbums = list != null && list.Count > 0 && (list
                .Where(x => x.First?.IsAddButton == false || x.Second?.IsAddButton == false || x.Third?.IsAddButton == false)
                .Count() > 0);
        }
    }

    private List<FolderRow> _folderRows;
    /// <summary>
    /// Mirrors AlbumRows, but folder rows have four columns, so all four are checked before
    /// HasFolders is set.
    /// </summary>
    public List<FolderRow> FolderRows
    {
        get => _folderRows;
        set
        {
            SetProperty(ref _folderRows, value);
            List<FolderRow> list = value;
            if (GetCurrentFolder()?.FolderRows != null)
            {
                list = GetCurrentFolder().FolderRows;
            }
            HasFolders = list != null && list.Count > 0 && (list
                .Where(x => x.First?.IsAddButton == false || x.Second?.IsAddButton == false || x.Third?.IsAddButton == false || x.Fourth?.IsAddButton == false)
                .Count() > 0);
        }
    }

    private SpaceHeader _albumsHeader;
    public SpaceHeader AlbumsHeader
    {
        get => _albumsHeader;
        set
        {
            SetProperty(ref _albumsHeader, value);
        }
    }

    private SpaceHeader _foldersHeader;
    public SpaceHeader FoldersHeader
    {
        get => _foldersHeader;
        set
        {
            SetProperty(ref _foldersHeader, value);
        }
    }

    private bool _hasAlbums;
    /// <summary>
    /// ShowAlbums and HasAlbumsOrFolders depend on this flag, so its setter notifies both.
    /// </summary>
    public bool HasAlbums
    {
        get => _hasAlbums;
        set
        {
            SetProperty(ref _hasAlbums, value);
            OnPropertyChanged("HasAlbumsOrFolders");
            OnPropertyChanged("ShowAlbums");
        }
    }

    private bool _hasFolders;
    /// <summary>
    /// ShowFolders and HasAlbumsOrFolders depend on this flag, so its setter notifies both.
    /// </summary>
    public bool HasFolders
    {
        get => _hasFolders;
        set
        {
            SetProperty(ref _hasFolders, value);
            OnPropertyChanged("HasAlbumsOrFolders");
            OnPropertyChanged("ShowFolders");
        }
    }

    private bool _hasNoInternet;
    /// <summary>
    /// Raises HasNoAlbumsOrFolders so the empty message hides while the offline state is shown.
    /// </summary>
    public bool HasNoInternet
    {
        get => _hasNoInternet;
        set
        {
            SetProperty(ref _hasNoInternet, value);
            OnPropertyChanged("HasNoAlbumsOrFolders");
        }
    }

    private double _thumbHeight;
    public double ThumbHeight
    {
        get => _thumbHeight;
        set
        {
            SetProperty(ref _thumbHeight, value);
        }
    }

    private bool _onlyFolders;
    public bool OnlyFolders
    {
        get => _onlyFolders;
        set
        {
            SetProperty(ref _onlyFolders, value);
        }
    }

    private List<NavigationFolder> _folderStack;
    /// <summary>
    /// The first entry is the root and the last is the folder being shown; setters assign a new
    /// list so that the change notification fires.
    /// </summary>
    public List<NavigationFolder> FolderStack
    {
        get => _folderStack;
        set
        {
            SetProperty(ref _folderStack, value);
        }
    }


    /// <summary>
    /// Holds the section, type and direction shown by the sorting popup, filled from
    /// SessionSettings when the popup opens.
    /// </summary>
    public CurrentFolderSorting CurrentFolderSorting { get; private set; }

    public virtual string Title =>
        CommonStrings.album_selection_title;

    #endregion

    #region Constructors

    /// <summary>
    /// Passes false to the base constructor, which the parameterised overload also does by default.
    /// </summary>
    public AlbumSelectionViewModel() : base(false)
    {
        Init();
    }
    public AlbumSelectionViewModel(bool activateSyncBase = false) : base(activateSyncBase)
    {
        Init();
    }

    /// <summary>
    /// Called by both constructors; the empty row lists keep bindings non-null before the first
    /// load.
    /// </summary>
    private void Init()
    {
        CurrentFolderSorting = new CurrentFolderSorting();
        AlbumRows = new List<AlbumRow>();
        FolderRows = new List<FolderRow>();

        BackCommand = new Command(async () => await OnBack());
        RefreshCommand = new Command(async () => await ReloadData(false));
        FolderTappedCommand = new Command<NavigationFolder>(async x => await OnFolderTapped(x));
        AlbumTappedCommand = new Command<object>(async x => await OnAlbumTapped(x));
        NewAlbumCommand = new Command(async () => await OnNewAlbum());
        NewFolderCommand = new Command(async () => await OnNewFolderTapped());
        // ShowOptionsCommand is declared by the base view model and assigned here.
        ShowOptionsCommand = new Command(async () => await OnShowOptions());
        CancelCommand = new Command(async () => await OnCancel());
        ValidateCommand = new Command(async () => await OnValidate());
        HelpCommand = new Command(async () => await OnShowHelp());
        SortByCustomCommand = new Command(async () => await OnSortByType(FoldersSorting.Custom));
        SortByNameCommand = new Command(async () => await OnSortByType(FoldersSorting.Name));
        SortByDateCommand = new Command(async () => await OnSortByType(FoldersSorting.CreationDate));
        SortByAscendingCommand = new Command(async () => await OnSortByDirection(SortDirection.Ascending));
        SortByDescendingCommand = new Command(async () => await OnSortByDirection(SortDirection.Descending));

        // Converts pixels to device-independent units, for example 1080 px at density 3 gives 360;
        // then (360 - 28 - 20) / 3 * 0.887 gives a height of about 92.2.
        var screenWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
        ThumbHeight = ((screenWidth - (_sideMargin * 2)) - (_thumbsSpacing * 2)) / 3.0 * _thumbsAspectRatio;

        HasOptionsMenu = true;
        IsModal = true;
    }

    /// <summary>
    /// These two fix which section, folders or albums, the sorting popup edits.
    /// </summary>
    private void OnFoldersSortTapped()
    {
        OnSortTapped(SortingSection.Folders);
    }

    private void OnAlbumsSortTapped()
    {
        OnSortTapped(SortingSection.Albums);
    }

    /// <summary>
    /// Loads the saved type and direction for the chosen section into CurrentFolderSorting, then
    /// shows the sorting popup bound to this view model so its buttons reach the SortBy commands.
    /// </summary>
    private async void OnSortTapped(SortingSection sortingSection)
    {
        if (IsBusy)
        {
            return;
        }
        IsBusy = true;

        try
        {
            CurrentFolderSorting.SortingSection = sortingSection;
            if (sortingSection == SortingSection.Folders)
            {
                CurrentFolderSorting.SortingType = SessionSettings.FoldersSortingType;
                CurrentFolderSorting.SortingDirection = SessionSettings.FoldersSortingDirection;
            }
            else
            {
                CurrentFolderSorting.SortingType = SessionSettings.AlbumsSortingType;
                CurrentFolderSorting.SortingDirection = SessionSettings.AlbumsSortingDirection;
            }

            var page = new SortingFoldersOptionsPage();
            page.BindingContext = this;
            await MopupService.Instance.PushAsync(page, true);
        }
        catch (Exception e)
        {
            App.Analytics.LogException("AlbumSelectionViewModel.OnSortTapped", e);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Closes any open popup first, such as the options menu, then opens the help page modally
    /// inside its own NavigationPage.
    /// </summary>
    protected virtual async Task OnShowHelp()
    {
        if (IsBusy)
        {
            return;
        }
        IsBusy = true;

        try
        {
            if (MopupService.Instance.PopupStack.Count > 0)
            {
                await MopupService.Instance.PopAsync(false);
            }
            var page = new HelpPage();
            ((HelpViewModel)page.BindingContext).Init(
                "folder_big_white.png",
                "folder_big.png",
                CommonStrings.help_title_album_selection,
                CommonStrings.help_text_album_selection);
            await Navigation.PushModalAsync(new NavigationPage(page));

            App.Analytics.LogEvent("Help", new Dictionary<string, string>
            {
                { "page", "AlbumSelection" }
            });
        }
        catch (Exception e)
        {
            App.Analytics.LogException("OnShowHelp", e);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// ShowMenu comes from the base view model; the IsBusy guard stops a double tap from opening
    /// two menus.
    /// </summary>
    protected virtual async Task OnShowOptions()
    {
        if (IsBusy)
        {
            return;
        }
        IsBusy = true;

        try
        {
            await ShowMenu(new AlbumSelectionOptionsPage());
        }
        catch (Exception e)
        {
            App.Analytics.LogException("OnShowOptions", e);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Handles a breadcrumb tap by cutting FolderStack back so the tapped folder is last, then
    /// reloads from the cache.
    /// </summary>
    private async Task OnFolderTapped(NavigationFolder folder)
    {
        if (IsBusy)
        {
            return;
        }
        IsBusy = true;

        try
        {
            var index = FolderStack.IndexOf(folder);
            // For example, with the stack [root, A, B], tapping A finds index 1 and keeps the
            // range (0, 2), which is [root, A].
            FolderStack = FolderStack.GetRange(0, index + 1);
            await ReloadData(true);
        }
        catch (Exception e)
        {
            App.Analytics.LogException("OnFolderTapped", e);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// The grid passes either an AlbumColumn or a FolderColumn; each one is either an add tile or a
    /// real item, which gives four cases.
    /// </summary>
    private async Task OnAlbumTapped(object parameter)
    {
        if (IsBusy)
        {
            return;
        }
        IsBusy = true;

        try
        {
            if (parameter is AlbumColumn album)
            {
                if (album.IsAddButton)
                {
                    await CreateAlbum();
                }
                else
                {
                    await SelectAlbum(album);
                }
            }
            else if (parameter is FolderColumn folder)
            {
                if (folder.IsAddButton)
                {
                    await ShowCreateNewFolder();
                }
                else
                {
                    // Copies the stack before adding the folder so that FolderStack receives a new
                    // list and raises its change notification; the reload may then use the new
                    // folder's cached rows.
                    var l = new List<NavigationFolder>(FolderStack);
                    l.Add(new NavigationFolder(folder.Label, folder.Id));
                    FolderStack = l;
                    await ReloadData(true);
                }
            }
        }
        catch (Exception e)
        {
            App.Analytics.LogException("OnAlbumTapped", e);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Has no try block of its own because CreateAlbum catches and logs its own exceptions, so
    /// IsBusy is always reset.
    /// </summary>
    private async Task OnNewAlbum()
    {
        if (IsBusy)
        {
            return;
        }
        IsBusy = true;

        await CreateAlbum();

        IsBusy = false;
    }

    /// <summary>
    /// Has no IsBusy guard, because it runs inside the guarded handlers that call it; a null album
    /// starts a new album, while a given one is passed to the create page.
    /// </summary>
    protected async Task CreateAlbum(AlbumColumn album = null)
    {
        try
        {
            // Pop loading popup
            if (MopupService.Instance.PopupStack.Count > 0)
            {
                await MopupService.Instance.PopAsync(false);
            }

            // Show create album
            var page = new CreateAlbumPage();

            // An empty folder id is turned into null so the create page sees the root the same way
            // in both cases.
            var folderId = GetCurrentFolder()?.Id;
            if (string.IsNullOrEmpty(folderId))
            {
                folderId = null;
            }

            // Passes a copy of the media list so the create page never works on this view model's
            // list.
            List<Media> photos = null;
            if (_photos != null)
            {
                photos = new List<Media>(_photos);
            }

            ((CreateAlbumViewModel)page.BindingContext).Init(folderId, album, photos, !IsModal, false, _guestSession);
            ((CreateAlbumViewModel)page.BindingContext).AlbumCreated += OnAlbumCreated;
            // The Disappearing handler removes both subscriptions, so a closed create page does
            // not keep calling back into this view model.
            page.Disappearing += CreateAlbumPage_Disappearing;

            App.Analytics.LogEvent("CreateAlbumAS");

            // When IsModal is true this page already sits in a modal navigation stack, so the
            // create page is pushed onto that stack; otherwise it is shown modally.
            if (IsModal)
            {
                await Navigation.PushAsync(page);
            }
            else
            {
                await Navigation.PushModalAsync(page);
            }
        }
        catch (Exception e)
        {
            App.Analytics.LogException("SelectAlbum", e);
        }
    }

    /// <summary>
    /// By default, choosing an existing album opens the create page with that album; derived view
    /// models can override this.
    /// </summary>
    protected virtual async Task SelectAlbum(AlbumColumn album)
    {
        try
        {
            await CreateAlbum(album);
        }
        catch (Exception e)
        {
            App.Analytics.LogException("SelectAlbum", e);
        }
    }

    /// <summary>
    /// Same shape as OnNewAlbum; ShowCreateNewFolder handles its own exceptions.
    /// </summary>
    private async Task OnNewFolderTapped()
    {
        if (IsBusy)
        {
            return;
        }
        IsBusy = true;

        await ShowCreateNewFolder();

        IsBusy = false;
    }

    /// <summary>
    /// Creates the new folder inside the current folder, or at the root when the stack is null, and
    /// follows the same push rule and subscriptions as CreateAlbum.
    /// </summary>
    private async Task ShowCreateNewFolder()
    {
        try
        {
            // Pop loading popup
            if (MopupService.Instance.PopupStack.Count > 0)
            {
                await MopupService.Instance.PopAsync(false);
            }

            // Show create folder
            var page = new CreateFolderPage();
            ((CreateFolderViewModel)page.BindingContext).Init(GetCurrentFolder()?.Id, !IsModal, _guestSession);
            ((CreateFolderViewModel)page.BindingContext).FolderCreated += AlbumSelectionViewModel_FolderCreated;
            page.Disappearing += CreateFolderPage_Disappearing;

            if (IsModal)
            {
                await Navigation.PushAsync(page);
            }
            else
            {
                await Navigation.PushModalAsync(page);
            }
        }
        catch (Exception e)
        {
            App.Analytics.LogException("ShowCreateNewFolder", e);
        }
    }

    /// <summary>
    /// Undoes the subscriptions made in ShowCreateNewFolder once the create-folder page leaves the
    /// screen.
    /// </summary>
    private void CreateFolderPage_Disappearing(object sender, EventArgs e)
    {
        var page = (CreateFolderPage)sender;
        ((CreateFolderViewModel)page.BindingContext).FolderCreated -= AlbumSelectionViewModel_FolderCreated;
        page.Disappearing -= CreateFolderPage_Disappearing;
    }

    /// <summary>
    /// Undoes the subscriptions made in CreateAlbum once the create-album page leaves the screen.
    /// </summary>
    private void CreateAlbumPage_Disappearing(object sender, EventArgs e)
    {
        var page = (CreateAlbumPage)sender;
        ((CreateAlbumViewModel)page.BindingContext).AlbumCreated -= OnAlbumCreated;
        page.Disappearing -= CreateAlbumPage_Disappearing;
    }

    /// <summary>
    /// Forwards the creation to listeners first, then raises PagePopped with null arguments so the
    /// owner can close this selection flow.
    /// </summary>
    protected virtual void OnAlbumCreated(object sender, EventArgs e)
    {
        try
        {
            AlbumCreated?.Invoke(this, e);

            PagePopped?.Invoke(this, null);
        }
        catch (Exception ex)
        {
            App.Analytics.LogException("OnAlbumCreated", ex);
        }
    }

    /// <summary>
    /// Cancels pending loads, then pops within the navigation stack if there is a page below this
    /// one, otherwise closes the modal; PagePopped is raised only in the modal case.
    /// </summary>
    protected override async Task OnCancel()
    {
        if (IsBusy)
        {
            return;
        }
        IsBusy = true;

        try
        {
            CancelCancellationToken();

            if (Navigation.NavigationStack.Count > 1)
            {
                await Navigation.PopAsync();
            }
            else
            {
                await Navigation.PopModalAsync();
                PagePopped?.Invoke(this, null);
            }
        }
        catch (Exception e)
        {
            App.Analytics.LogException("AlbumSelectionViewModel.OnCancel", e);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Same steps as OnCancel, but reached through BackCommand.
    /// </summary>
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

            if (Navigation.NavigationStack.Count > 1)
            {
                await Navigation.PopAsync();
            }
            else
            {
                await Navigation.PopModalAsync();
                PagePopped?.Invoke(this, null);
            }
        }
        catch (Exception e)
        {
            App.Analytics.LogException("AlbumSelectionViewModel.OnBack", e);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Builds the chosen path from the breadcrumb, skipping the root at index 0. For example, with
    /// separator "/" and stack [root, Trips, Summer], the path is "/Trips/Summer"; with only the
    /// root, it is "/".
    /// </summary>
    protected virtual async Task OnValidate()
    {
        if (IsBusy)
        {
            return;
        }
        IsBusy = true;

        try
        {
            // Create path
            var sb = new StringBuilder();
            var separator = await App.GetFolderPathSeparator();
            sb.Append($"{separator}");
            for (int i = 1; i < FolderStack.Count; i++)
            {
                if (i == 1)
                {
                    sb.Append($"{FolderStack[i].Label}");
                }
                else
                {
                    sb.Append($"{separator}{FolderStack[i].Label}");
                }
            }

            // Listeners receive the path before the page is popped, while this view model is still
            // on screen.
            FolderPicked?.Invoke(this, sb.ToString());

            CancelCancellationToken();

            await Navigation.PopAsync();
        }
        catch (Exception e)
        {
            App.Analytics.LogException("AlbumSelectionViewModel.OnValidate", e);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Returns null only when there is no stack; Enumerable.Last requires a non-empty stack.
    /// </summary>
    protected NavigationFolder GetCurrentFolder()
    {
        if (FolderStack == null)
        {
            return null;
        }
        return FolderStack.Last();
    }

    /// <summary>
    /// Retries only when the previous load failed, so switching tabs does not refetch good data.
    /// </summary>
    public override async void OnTabAppearing()
    {
        base.OnTabAppearing();

        if (_loadedWithError)
        {
            await ReloadData(false);
        }
    }

    /// <summary>
    /// With useCache set and rows cached on the current folder, it shows those rows without any
    /// network call. Otherwise it clears image caches and current state, fetches in the background,
    /// and marks errors for a later retry.
    /// </summary>
    protected virtual async Task ReloadData(bool useCache)
    {
        // The IsLoading check makes a second reload return at once while one is still running.
        if (FolderStack == null || IsLoading)
        {
            return;
        }

        try
        {
            IsLoading = true;
            var folder = GetCurrentFolder();
            // Headers are set before the rows so the Show* properties see them when the row
            // setters notify.
            if (useCache && (folder.AlbumRows != null || folder.FolderRows != null))
            {
                SetHeaders(folder);
                AlbumRows = folder.AlbumRows;
                FolderRows = folder.FolderRows;
            }
            else
            {
                // Clears FFImageLoading's memory and disk caches so that thumbnails are loaded
                // again.
                var imageService = ServiceHelper.GetService<IImageService>();
                imageService?.InvalidateMemoryCache();
                imageService.DiskCache?.ClearAsync();

                // The folder's cached rows are cleared before the properties are set to null, so
                // the setters compute HasAlbums and HasFolders from the new null value and not
                // from stale cache.
                folder.AlbumRows = null;
                folder.FolderRows = null;
                AlbumRows = null;
                FolderRows = null;
                FoldersHeader = null;
                AlbumsHeader = null;

                // Resets the error flags so that a previous failure does not persist through this
                // attempt.
                IsRefreshing = true;
                HasNoInternet = false;
                _loadedWithError = false;

                var albumRows = new List<AlbumRow>();
                var folderRows = new List<FolderRow>();

                await Task.Run(async () =>
                {
                    try
                    {
                        // Get albums async
                        var getFolderChildrenTask = App.RestClient.GetFolders(folder.Id, SessionSettings.FoldersSortingType, SessionSettings.FoldersSortingDirection, CancellationToken, _guestSession);
                        ResponseResultGeneric<ListOf<FolderDetail>> folderResult = null;
                        // The album request is started before the folder request is awaited, so
                        // both run at the same time.
                        var getAlbumChildrenTask = App.RestClient.GetLastAlbums(-1, folder.Id, null, SessionSettings.AlbumsSortingType, SessionSettings.AlbumsSortingDirection, CancellationToken, _guestSession);
                        ResponseResultGeneric<ListOf<AlbumDetail>> albumResult = null;

                        // Handle folder result if any
                        if (getFolderChildrenTask != null)
                        {
                            folderResult = await getFolderChildrenTask;
                            // The result is sorted again on the client using the same session
                            // settings that were sent with the request.
                            FolderSortHelper.SortList(folderResult.Result.List, SessionSettings.FoldersSortingType, SessionSettings.FoldersSortingDirection);
                        }

                        // An empty or missing folder list leaves FolderRows null, which makes
                        // ShowFolders and HasFolders false.
                        if (folderResult?.Result != null && folderResult.Result.List.Count > 0)
                        {
                            // Assigned from the Task.Run thread, so the property change
                            // notifications are raised from there.
                            FolderRows = ConstructFolderRows(folderResult?.Result.List);
                        }

                        // Handle album result if any
                        if (getAlbumChildrenTask != null)
                        {
                            albumResult = await getAlbumChildrenTask;
                            AlbumSortHelper.SortList(albumResult.Result.List, SessionSettings.AlbumsSortingType, SessionSettings.AlbumsSortingDirection);
                        }

                        // The same rule applies to albums: rows are built only when the list has
                        // at least one entry.
                        if (albumResult?.Result != null && albumResult.Result.List.Count > 0)
                        {
                            AlbumRows = ConstructAlbumRows(albumResult?.Result.List);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure in either request flags the load for a retry on the next
                        // OnTabAppearing.
                        _loadedWithError = true;
                        App.Analytics.LogException("ReloadData", e);
                    }
                });

                // The offline state is shown only when the load failed and the device reports no
                // internet access; other failures leave just the retry flag.
                if (_loadedWithError && Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    HasNoInternet = true;
                }
            }
        }
        catch (Exception e)
        {
            App.Analytics.LogException("AlbumSelectionViewModel.ReloadData", e);
        }
        finally
        {
            IsLoading = false;
            IsRefreshing = false;
        }
    }

    /// <summary>
    /// Notifies the visibility properties that read the header collapse state, then records that
    /// state in the fields.
    /// </summary>
    private void OnCollapsedChanged()
    {
        OnPropertyChanged("ShowFolders");
        OnPropertyChanged("ShowAlbums");

        _collapsedFolders = FoldersHeader?.IsCollapsed ?? false;
        _collapsedAlbums = AlbumsHeader?.IsCollapsed ?? false;
    }

    #endregion

    #region Public

    /// <summary>
    /// Switches to folder-picking mode, where ShowAlbums stays false.
    /// </summary>
    public void SetOnlyFolders()
    {
        OnlyFolders = true;
    }

    /// <summary>
    /// CanChooseAlbums is true only when a media list is supplied; passing null clears both.
    /// </summary>
    public void Init(List<Media> photos)
    {
        _photos = photos;
        CanChooseAlbums = _photos != null;
    }

    #endregion

    #region Sorting

    /// <summary>
    /// Closes the sorting popup, saves the new type for the active section and reloads without
    /// cache. Picking the type that is already saved returns early, but finally still clears
    /// IsBusy.
    /// </summary>
    private async Task OnSortByType(FoldersSorting sortType)
    {
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;
        try
        {
            if (MopupService.Instance.PopupStack.Count > 0)
            {
                await MopupService.Instance.PopAsync(false);
            }

            // If the section is neither Folders nor Albums, nothing is saved but the reload still
            // runs.
            if (CurrentFolderSorting.SortingSection == SortingSection.Folders)
            {
                if (SessionSettings.FoldersSortingType == sortType)
                {
                    return;
                }

                SessionSettings.FoldersSortingType = sortType;
            }
            else if (CurrentFolderSorting.SortingSection == SortingSection.Albums)
            {
                if (SessionSettings.AlbumsSortingType == sortType)
                {
                    return;
                }

                SessionSettings.AlbumsSortingType = sortType;
            }

            await ReloadData(false);
        }
        catch (Exception e)
        {
            App.Analytics.LogException("AlbumSelectionViewModel.OnSortByType", e);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Saves a new direction for the active section and reloads without cache; an unchanged
    /// direction returns before the reload.
    /// </summary>
    private async Task OnSortByDirection(SortDirection sortDirection)
    {
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;
        try
        {
            // A custom order has no direction, so the popup stays open and nothing changes.
            if (CurrentFolderSorting.SortingType == FoldersSorting.Custom)
            {
                // Don't do anything if custom order
                return;
            }

            if (MopupService.Instance.PopupStack.Count > 0)
            {
                await MopupService.Instance.PopAsync(false);
            }

            if (CurrentFolderSorting.SortingSection == SortingSection.Folders)
            {
                if (SessionSettings.FoldersSortingDirection == sortDirection)
                {
                    return;
                }

                SessionSettings.FoldersSortingDirection = sortDirection;
            }
            else if (CurrentFolderSorting.SortingSection == SortingSection.Albums)
            {
                if (SessionSettings.AlbumsSortingDirection == sortDirection)
                {
                    return;
                }

                SessionSettings.AlbumsSortingDirection = sortDirection;
            }

            await ReloadData(false);
        }
        catch (Exception e)
        {
            App.Analytics.LogException("AlbumSelectionViewModel.OnSortByDirection", e);
        }
        finally
        {
            IsBusy = false;
        }
    }

    #endregion
}
