/*
 * A view model for the album browser of the user's own space, or of a guest space opened through a
 * shared session. On its first appearance it sets up a one-time hint bubble, guest mode and a
 * background remote-config check that can show a maintenance popup. Long-pressing an album stores
 * it in _longPressedAlbum and opens a context menu; the menu commands then act on that album.
 * Destructive actions only set _confirmationKind and push a confirm popup bound to this instance,
 * which reads ConfirmMessage. Copy and paste go through App.Clipboard, and OnCopyConfirmed
 * performs the move or copy over the REST client before reloading the folder data.
 */
using CommunityToolkit.Maui.Core;
using Lorvevo.Extensions;
using Lorvevo.Models;
using Lorvevo.Models.Rest;
using Lorvevo.Services;
using Lorvevo.Views;
using Lorvevo.Views.Popups;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Mopups.Services;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls;
using Lorvevo.Core.Resources;

namespace Lorvevo.ViewModels
{
    public partial class MySpaceViewModel : AlbumSelectionViewModel
    {
        /// <summary>
        /// Set while OnCopyConfirmed runs, so a paste tapped during a copy is ignored. IsBusy alone
        /// cannot cover this, because OnCopyConfirmed can be reached directly from
        /// CopyConfirmedCommand or MoveConfirmedCommand without IsBusy being set.
        /// </summary>
        private bool _isCopying = false;
        /// <summary>
        /// Album view model pushed by SelectAlbum. It is kept so that OnAppearing can detach the
        /// AlbumDeleted handler once the user comes back to this page.
        /// </summary>
        private MySpaceAlbumViewModel? _presentingAlbum = null;
        /// <summary>
        /// Chosen just before a ConfirmPopupPage is pushed; ConfirmMessage reads it to pick the
        /// popup's text.
        /// </summary>
        private MySpaceConfirmation _confirmationKind = MySpaceConfirmation.DeleteFolderAndContent;
        /// <summary>
        /// Album picked by the last long press. The context-menu commands and the Can*Selected
        /// properties all read it, so it must be set before the menu opens.
        /// </summary>
        private AlbumColumn? _longPressedAlbum = null;
        private bool _canPasteAlbum = false;
        private bool _isGuestSpace = false;
        private bool _showHint;
        private Rect _hintBounds;
        private Thickness _pointerMargin;
        private ImageSource _hintIconSource = null!;
        private string _hintText = null!;

        public Command DeleteFolderCommand { get; private set; } = null!;
        public Command RemoveFolderOnlyCommand { get; private set; } = null!;
        public Command ShareFolderCommand { get; private set;} = null!;
        public Command AddAlbumTappedCommand { get; private set;} = null!;
        public Command PasteAlbumCommand { get; private set;} = null!;
        public Command CopyConfirmedCommand { get; private set;} = null!;
        public Command MoveConfirmedCommand { get; private set;} = null!;
        public Command CloseHintCommand { get; private set;} = null!;

        /* Albums options */
        public Command CopyAlbumCommand { get; private set;} = null!;
        public Command DownloadAlbumCommand { get; private set;} = null!;
        public Command ShareAndOtherCommand { get; private set;} = null!;
        public Command OpenWebCommand { get; private set;} = null!;
        public Command DeleteAlbumCommand { get; private set;} = null!;
        public Command OpenAlbumCommand { get; private set; } = null!;
        public Command AddMediaCommand { get; private set; } = null!;

        /// <summary>
        /// Set in Init. OnAppearing treats a null value as meaning Init has not run yet, so this
        /// property also acts as a first-appearance flag.
        /// </summary>
        public Action<AlbumColumn> AlbumLongPressed { get; private set; } = null!;

        /// <summary>
        /// In a guest space, both the guest title prefix and the space name are upper-cased and
        /// joined with a space. Otherwise the plain my-space title is used.
        /// </summary>
        public override string Title => this.IsGuestSpace ? CommonStrings.my_space_guest_title.ToUpper() + " " + this.GuestSpaceName.ToUpper() : CommonStrings.my_space_title;

        public string? GuestSpaceName => this._guestSession?.SpaceName;

        /// <summary>
        /// Permission checks for the long-pressed album. In the owner's space they are always true.
        /// In a guest space they need the album's AccessRules to be present and the matching flag
        /// to be set, so a missing AccessRules denies the action.
        /// </summary>
        public bool CanUploadSelected => this.IsGuestSpace ? this._longPressedAlbum?.AccessRules != null && this._longPressedAlbum.AccessRules.Upload : true;

        public bool CanDownloadSelected => this.IsGuestSpace ? this._longPressedAlbum?.AccessRules != null && this._longPressedAlbum.AccessRules.Download : true;

        public bool CanDeleteSelected => this.IsGuestSpace ? this._longPressedAlbum?.AccessRules != null && this._longPressedAlbum.AccessRules.Delete : true;

        public bool CanOrderPrintsSelected => this.IsGuestSpace ? this._longPressedAlbum?.AccessRules != null && this._longPressedAlbum.AccessRules.PrintOrder : true;

        public bool CanPasteAlbum
        {
            get
            {
                return _canPasteAlbum;
            }
            set
            {
                SetProperty(ref _canPasteAlbum, value);
            }
        }

        public bool IsGuestSpace
        {
            get
            {
                return _isGuestSpace;
            }
            set
            {
                // Title and GuestSpaceName are computed from this flag and _guestSession, so
                // bindings are told to re-read them whenever the flag is assigned.
                SetProperty(ref _isGuestSpace, value);
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(GuestSpaceName));
            }
        }

        public string ConfirmMessage
        {
            get
            {
                if (_confirmationKind == MySpaceConfirmation.DeleteFolderAndContent)
                {
                    return CommonStrings.confirm_delete_folder;
                }
                if (_confirmationKind == MySpaceConfirmation.DeleteFolderOnly)
                {
                    return CommonStrings.confirm_delete_folder_only;
                }
                if (_confirmationKind == MySpaceConfirmation.Exit)
                {
                    return CommonStrings.confirm_exit;
                }
                if (_confirmationKind == MySpaceConfirmation.DownloadAlbum)
                {
                    return CommonStrings.confirm_download_album;
                }
                if (_confirmationKind == MySpaceConfirmation.DeleteAlbum)
                {
                    return CommonStrings.confirm_delete_whole_album;
                }
                // Fallback text for a kind not matched above; all five enum members have a message
                // here.
                return "";
            }
        }

        public bool ShowHint
        {
            get
            {
                return _showHint;
            }
            set
            {
                SetProperty(ref _showHint, value);
            }
        }

        /// <summary>
        /// The pop-up bounds in density independent pixels (DP)
        /// </summary>
        public Rect HintBounds
        {
            get
            {
                return _hintBounds;
            }
            set
            {
                SetProperty(ref _hintBounds, value);
            }
        }

        /// <summary>
        /// The pointer margin (coordinate of the pointer on the pop-up)
        /// </summary>
        public Thickness PointerMargin
        {
            get
            {
                return _pointerMargin;
            }
            set
            {
                SetProperty(ref _pointerMargin, value);
            }
        }

        public ImageSource HintIconSource
        {
            get
            {
                return _hintIconSource;
            }
            set
            {
                SetProperty(ref _hintIconSource, value);
            }
        }

        public string HintText
        {
            get
            {
                return _hintText;
            }
            set
            {
                SetProperty(ref _hintText, value);
            }
        }
        private async Task InitHints()
        {
            // Hints are skipped while a ContactsPage is anywhere in the current tab's navigation
            // stack.
            TabbedPage? tabbedPage = Application.Current?.MainPage as TabbedPage;
            if (tabbedPage != null)
            {
                Page? contactPage = tabbedPage.CurrentPage?.Navigation?.NavigationStack?.FirstOrDefault(x => x is ContactsPage);
                if (contactPage != null)
                {
                    return;
                }
            }
            // Guest sessions never show hints.
            if (!IsGuestSession)
            {
                // The stored hint index selects which tab the bubble points at. Indexes 1 to 4 map
                // to anchors at 10%, 30%, 50% and 70% of the screen width. Any other value hides
                // the hint.
                int hintToShow = await App.Preferences.GetHintToShow();

                int heightPopup = 186;
                int heightArrow = 32;
                // Screen width in device-independent units: pixel width divided by display
                // density.
                double widthScreen = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
                double hintOffsetX = 0;

                switch (hintToShow)
                {
                    case 1:
                        ShowHint = true;
                        hintOffsetX = widthScreen * 0.1f;
                        HintIconSource = ImageSource.FromFile("gallery_medium_white.png");
                        HintText = CommonStrings.gallery_hint_gallery;
                        break;
                    case 2:
                        ShowHint = true;
                        hintOffsetX = widthScreen * 0.30f;
                        HintIconSource = ImageSource.FromFile("cloud_medium_white.png");
                        HintText = CommonStrings.gallery_hint_space;
                        break;
                    case 3:
                        ShowHint = true;
                        hintOffsetX = widthScreen * 0.50f;
                        HintIconSource = ImageSource.FromFile("network_medium_white.png");
                        HintText = CommonStrings.gallery_hint_network;
                        break;
                    case 4:
                        ShowHint = true;
                        hintOffsetX = widthScreen * 0.70f;
                        HintIconSource = ImageSource.FromFile("upload_medium_white.png");
                        HintText = CommonStrings.gallery_hint_transfers;
                        break;
                    default:
                        ShowHint = false;
                        break;
                }

                if (ShowHint)
                {
                    // The bubble is centred on the anchor but clamped to the left screen edge, and
                    // the arrow is placed so its centre sits on the anchor. Example with a screen
                    // 392.7 units wide and hint 2: the anchor is 117.8, left = max(117.8 - 93, 0)
                    // = 24.8, and offset = 117.8 - 24.8 - 16 = 77. For hint 1 the anchor is 39.3,
                    // left clamps to 0, and offset = 23.3.
                    double left = Math.Max(hintOffsetX - heightPopup / 2f, 0);
                    double offset = hintOffsetX - left - heightArrow / 2f;

                    // The left edge is truncated to an integer here, while the arrow offset above
                    // was computed from the untruncated value. The bubble is 186 wide and 210
                    // high.
                    HintBounds = new Rect((int)left, 1, 186, 210);
                    PointerMargin = new Thickness(offset, -10, 0, 0);
                }
            }
        }

        /// <summary>
        /// Runs once per instance, from the first OnAppearing. Hints are prepared first, and
        /// AlbumLongPressed is assigned after them, which marks initialisation as done.
        /// </summary>
        private async Task Init()
        {
            await InitHints();
            AlbumLongPressed = new Action<AlbumColumn>(OnAlbumLongPressed);
            HasOptionsMenu = true;
            IsModal = false;
            CanChooseAlbums = true;
            // For a guest, a provisional session is built from stored settings and guest mode is
            // set at once, so the title and permissions switch before any network call.
            if (App.IsGuest())
            {
                SessionInfo guestSession = new SessionInfo
                {
                    SessionId = App.AppSettings.Get<string>("session_id", null),
                    SpaceName = App.AppSettings.Get<string>("space_name", null),
                    SessionType = 1
                };
                SetGuestMode(guestSession);

                // The full session is fetched on a worker thread and awaited. When it arrives, it
                // replaces the provisional one. The data is reloaded only if the rules allow
                // creating an album or a folder.
                await Task.Run(async () =>
                {
                    guestSession = await App.GetUserSessionInfo(guestSession.SessionId!);
                    if (guestSession != null)
                    {
                        _guestSession = guestSession;
                        if ((_guestSession?.AccessRules?.AllowCreateAlbum == true) || (_guestSession?.AccessRules?.AllowCreateFolder == true))
                        {
                            await ReloadData(true);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Started without being awaited from OnAppearing. Every failure is logged, so the caller
        /// never sees an exception.
        /// </summary>
        private async Task InitRemoteConfig()
        {
            try
            {
                // Polls once a second until internet access is reported. With no connection this
                // loop keeps running in the background.
                while (Connectivity.NetworkAccess is not NetworkAccess.Internet)
                {
                    await Task.Delay(1000);
                }

                IRemoteConfigService remoteConfig = App.Services.GetService<IRemoteConfigService>()!;
                try
                {
                    // If the fetch fails, the check stops quietly and the app keeps running
                    // normally.
                    await remoteConfig.FetchAndActivateAsync();
                }
                catch (Exception)
                {
                    return;
                }
                string maintenanceConfig = remoteConfig.GetString("MaintenanceMode");
                // Maintenance is on only when the value is "true", in any letter case. The popup
                // is bound to this view model, and closing it ends the app through
                // MaintenancePage_Disappearing.
                if (!string.IsNullOrEmpty(maintenanceConfig) && maintenanceConfig.ToLower().Equals("true"))
                {
                    MaintenancePopupPage maintenancePopupPage = new MaintenancePopupPage { BindingContext = this };
                    maintenancePopupPage.Disappearing += MaintenancePage_Disappearing;
                    await MopupService.Instance.PushAsync(maintenancePopupPage, true);

                    return;
                }
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("MySpaceViewModel.InitRemoteConfig", ex);
            }
        }

        /// <summary>
        /// Detaches itself from the maintenance popup and then exits the process with code 0. As a
        /// result, the app cannot be used while maintenance mode is active.
        /// </summary>
        private void MaintenancePage_Disappearing(object? sender, EventArgs e)
        {
            ((BasePopupPage)sender!).Disappearing -= MaintenancePage_Disappearing;

            Environment.Exit(0);
        }

        /// <summary>
        /// Hides the bubble and advances the stored hint index. The next hint is read by InitHints,
        /// which only runs once per instance from Init.
        /// </summary>
        private async Task OnCloseHint()
        {
            try
            {
                ShowHint = false;
                await App.Preferences.SetNextHintToShow();
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("MySpaceViewModel.OnCloseHint", ex);
            }
        }

        /// <summary>
        /// Public entry point for opening a guest space. The back action becomes a close action,
        /// and IsGuestSpace raises change notifications for the title.
        /// </summary>
        public void SetGuestMode(SessionInfo sessionInfo)
        {
            _guestSession = sessionInfo;
            BackIsClose = true;
            IsGuestSpace = true;
        }

        /// <summary>
        /// async void because it overrides a lifecycle callback. Init is awaited before the base
        /// appearing logic runs. The remote-config check is started but not awaited.
        /// </summary>
        public override async void OnAppearing()
        {
            if (AlbumLongPressed == null)
            {
                await Init();
                _ = InitRemoteConfig();
            }
            base.OnAppearing();

            // First-launch setup for non-guest users. The flag is cleared before the permission
            // await, so a later appearance does not show the sync settings page again. The page is
            // pushed only when gallery permission has already been granted.
            if (UtilsMobile.IsFirstLaunchEver.GetValueOrDefault() && !App.IsGuest())
            {
                UtilsMobile.IsFirstLaunchEver = false;
                if (await UtilsMobile.HasGalleryPermissions())
                {
                    SyncSettingsPage syncSettingsPage = new SyncSettingsPage();
                    ((SyncSettingsViewModel)syncSettingsPage.BindingContext).SetFirstUse();
                    ((SyncSettingsViewModel)syncSettingsPage.BindingContext).StartedSync += Settings_StartedSync;
                    await Navigation.PushModalAsync(new NavigationPage(syncSettingsPage), false);
                }
            }


            // Coming back from an album page pushed by SelectAlbum: its AlbumDeleted handler is
            // detached and the reference is dropped.
            if (_presentingAlbum != null)
            {
                _presentingAlbum.AlbumDeleted -= MySpaceViewModel_AlbumDeleted;
            }
            _presentingAlbum = null;

        }

        /// <summary>
        /// Menu actions share one pattern: do nothing while busy, close the open context menu, act
        /// on _longPressedAlbum, then clear IsBusy in finally, including after an early return.
        /// </summary>
        private async Task OnCopyAlbum()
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

                // The clipboard stores the album id, its label and the guest session, if any.
                // OnCopyConfirmed later uses them to read the source album's files.
                App.Clipboard.CopyAlbum(_longPressedAlbum!.Id!, _longPressedAlbum.Label, _guestSession);

                // The copied album is listed in the current view, so pasting stays disabled here.
                // ReloadData applies the same rule whenever the data is refreshed.
                CanPasteAlbum = false;
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("MySpaceViewModel.OnCopyAlbum", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnDownloadAlbum()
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
                // Only asks for confirmation: the kind set here makes ConfirmMessage show the
                // download-album text in the popup pushed next.
                _confirmationKind = MySpaceConfirmation.DownloadAlbum;
                ConfirmPopupPage confirmPopup = new ConfirmPopupPage(false) { BindingContext = this };
                await MopupService.Instance.PushAsync(confirmPopup, true);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("MySpaceViewModel.OnDownloadAlbum", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task OnShareAndOther()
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

                // Nothing is opened for an album without an id. The return still runs the finally
                // block, which clears IsBusy.
                if (string.IsNullOrEmpty(_longPressedAlbum?.Id))
                {
                    return;
                }
                ManageSharingPage manageSharingPage = new ManageSharingPage();
                ((ManageSharingViewModel)manageSharingPage.BindingContext).Init(_longPressedAlbum, null);
                await Navigation.PushModalAsync(new NavigationPage(manageSharingPage));
                App.Analytics.LogEvent("ShareAlbum");
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("MySpaceViewModel.OnShareAndOther", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnOpenWeb()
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
                if (string.IsNullOrEmpty(_longPressedAlbum?.Id))
                {
                    return;
                }
                // The guest session's space name and session id are preferred, with the stored
                // settings as a fallback. Both go into the web address together with the album id.
                string? spaceName = _guestSession?.SpaceName ?? App.AppSettings.Get<string>("space_name", null);
                string? sessionId = _guestSession?.SessionId ?? App.AppSettings.Get<string>("session_id", null);
                await Launcher.OpenAsync($"https://private.albums.example/users/{spaceName}/albums/{_longPressedAlbum.Id}?sessionid={sessionId}");
                App.Analytics.LogEvent("WebAlbum");
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("MySpaceViewModel.OnOpenWeb", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnDeleteAlbum()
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
                _confirmationKind = MySpaceConfirmation.DeleteAlbum;
                ConfirmPopupPage confirmPopup = new ConfirmPopupPage(false) { BindingContext = this };
                await MopupService.Instance.PushAsync(confirmPopup, true);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("MySpaceViewModel.OnDeleteAlbum", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnOpenAlbum()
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
                await SelectAlbum(_longPressedAlbum!);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("MySpaceViewModel.OnOpenAlbum", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnAddMedia()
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
                // Without gallery permission an error toast is shown and the create page is not
                // opened.
                if (!await UtilsMobile.HasGalleryPermissions())
                {
                    IToaster? toaster = App.Services.GetService<IToaster>();
                    toaster?.ShowError(CommonStrings.gallery_no_permission_title);
                    return;
                }
                CreateAlbumPage createAlbumPage = new CreateAlbumPage();
                ((CreateAlbumViewModel)createAlbumPage.BindingContext).Init(null, _longPressedAlbum!, new List<Media>(), true, true, _guestSession);
                App.Analytics.LogEvent("CreateAlbumMS");
                await Navigation.PushModalAsync(createAlbumPage);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("MySpaceViewModel.OnAddMedia", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnPasteAlbum()
        {
            if (IsBusy || _isCopying)
            {
                return;
            }
            try
            {
                IsBusy = true;
                // An origin session on the clipboard means the album was copied from a guest
                // space. It is then pasted straight away as a copy, and no copy-or-move choice is
                // offered. Otherwise a popup lets the user choose, through CopyConfirmedCommand or
                // MoveConfirmedCommand.
                if (App.Clipboard.GetOriginSession() != null)
                {
                    await OnCopyConfirmed(false);
                }
                else
                {
                    if (MopupService.Instance.PopupStack.Count > 0)
                    {
                        await MopupService.Instance.PopAsync(false);
                    }
                    ChoosePastePopupPage choosePopup = new ChoosePastePopupPage { BindingContext = this };
                    await MopupService.Instance.PushAsync(choosePopup, true);
                }
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("MySpaceViewModel.OnPasteAlbum", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// async void because it is handed out as an Action&lt;AlbumColumn&gt;. A long press is
        /// ignored while any popup is open or when the tile is the add button.
        /// </summary>
        private async void OnAlbumLongPressed(AlbumColumn albumColumn)
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            try
            {
                if (MopupService.Instance.PopupStack.Count == 0 && !albumColumn.IsAddButton)
                {
                    _longPressedAlbum = albumColumn;
                    await ShowMenu(new MySpaceContextOptionsPage());
                }
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("OnAlbumLongPressed", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Opens an album given its folder path from the root. The folder stack is rebuilt as the
        /// root plus each folder in the list, and the data is reloaded. The album is then looked up
        /// by id among the loaded columns. A null path does nothing.
        /// </summary>
        public async Task NavigateToAlbum(List<FolderDetail> pathToAlbum, AlbumDetail album)
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            try
            {
                NavigationFolder root = RootFolder;
                if (pathToAlbum != null)
                {
                    RootFolder = new NavigationFolder(CommonStrings.folder_root, "-1");
                    FolderStack = new List<NavigationFolder>
                    {
                        RootFolder
                    };
                    foreach (FolderDetail folder in pathToAlbum)
                    {
                        FolderStack.Add(new NavigationFolder(folder.Label, folder.FolderId!));
                    }
                    await ReloadData(true);
                    AlbumColumn? pAlbum = GetAlbumColumns().FirstOrDefault(x => !string.IsNullOrEmpty(x.Id) && x.Id.Equals(album.Albumid));
                    // If the album is not found in the reloaded folder, RootFolder is set back to
                    // the object it held before, and no album page opens.
                    if (pAlbum == null)
                    {
                        RootFolder = root;
                    }
                    else
                    {
                        await SelectAlbum(pAlbum);
                    }
                }
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("MySpaceViewModel.NavigateToAlbum", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Pushes the album page with a readable folder path, and subscribes to AlbumDeleted. That
        /// handler stays attached until OnAppearing runs again on return.
        /// </summary>
        protected override async Task SelectAlbum(AlbumColumn album)
        {
            try
            {
                MySpaceAlbumPage albumPage = new MySpaceAlbumPage();
                _presentingAlbum = (MySpaceAlbumViewModel)albumPage.BindingContext;
                _presentingAlbum.Init(album, GetFolderPath(album), _guestSession);
                _presentingAlbum.AlbumDeleted += MySpaceViewModel_AlbumDeleted;
                await Navigation.PushAsync(albumPage);
                App.Analytics.LogEvent("ExploreAlbum", new Dictionary<string, string>() { { "page", "MySpace" } });
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("SelectAlbum", ex);
            }
        }

        /// <summary>
        /// Builds a breadcrumb from the folder stack without the root entry. Example: a stack of
        /// root, Travel, Summer and an album named Beach gives "Travel / Summer / Beach". With only
        /// the root on the stack the result is just "Beach".
        /// </summary>
        private string GetFolderPath(AlbumColumn album)
        {
            string result = "";
            if (FolderStack.Count > 1)
            {
                for (int i = 1/*skip root*/; i < FolderStack.Count; i++)
                {
                    result += FolderStack[i].Label + " / ";
                }
            }
            result += album.Label;
            return result;
        }

        public async Task OnShareFolder()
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

                NavigationFolder? currentFolder = GetCurrentFolder();
                // Sharing needs a current folder with a non-empty id. Otherwise the method
                // returns, and finally still clears IsBusy.
                if (string.IsNullOrEmpty(currentFolder?.Id))
                {
                    return;
                }
                ManageSharingPage manageSharingPage = new ManageSharingPage();
                ((ManageSharingViewModel)manageSharingPage.BindingContext).Init(null, currentFolder);
                await Navigation.PushModalAsync(new NavigationPage(manageSharingPage));
                App.Analytics.LogEvent("ShareAlbum");
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("MySpaceViewModel.OnShareFolder", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        protected override async Task OnShowHelp()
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
                HelpPage page = new HelpPage();

                // The owner's space and a guest space get different help icons and texts. The
                // guest title is upper-cased.
                if (_guestSession == null)
                {
                    ((HelpViewModel)page.BindingContext).Init("album_add_big_white.png", "album_add_big.png", CommonStrings.help_title_my_space, CommonStrings.help_text_my_space);
                }
                else
                {
                    ((HelpViewModel)page.BindingContext).Init("eye_big_white.png", "eye_big.png", CommonStrings.help_title_contact_space.ToUpper(), CommonStrings.help_text_contact_space);
                }
                await Navigation.PushModalAsync(new NavigationPage(page));
                App.Analytics.LogEvent("Help", new Dictionary<string, string>() { { "page", "MySpace" } });
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("MySpaceViewModel.OnShowHelp", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        protected override async Task OnShowOptions()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            try
            {
                // In a guest space, the options menu offers only help.
                BasePopupPage popup = _guestSession != null
                                        ? new OnlyHelpOptionsPage()
                                        : new MySpaceOptionsPage();
                await ShowMenu(popup);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("MySpaceViewModel.OnShowOptions", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnDeleteFolder(bool deleteFolderOnly)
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
                // Both delete commands end here. The flag only decides which confirmation text
                // ConfirmMessage will show.
                _confirmationKind = deleteFolderOnly ? MySpaceConfirmation.DeleteFolderOnly : MySpaceConfirmation.DeleteFolderAndContent;
                ConfirmPopupPage confirmPopup = new ConfirmPopupPage(false) { BindingContext = this };
                await MopupService.Instance.PushAsync(confirmPopup, true);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("MySpaceViewModel.OnDeleteFolder", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Pastes the clipboard album into the current folder. A move re-parents the album. A copy
        /// creates a new album with the same label and then copies every file into it.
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

                SessionInfo? originSession = App.Clipboard.GetOriginSession();
                // Origin session and label are read from the clipboard before PasteAlbum is called
                // to get the album id.
                string label = App.Clipboard.AlbumLabel!;
                string? albumToPaste = App.Clipboard.PasteAlbum();
                CancellationToken ct = GetCancellationToken();
                bool hadError = false;

                IToaster? toaster = App.Services.GetService<IToaster>();

                if (move)
                {
                    toaster?.ShowSuccess(CommonStrings.moving_album, true);
                }
                else
                {
                    toaster?.ShowSuccess(CommonStrings.copying_album, true);
                }

                // The current folder must exist here. An empty id stands for the root.
                string folderDest = GetCurrentFolder()!.Id!;
                if (move)
                {
                    // For a move, an empty destination becomes "-1", the id NavigateToAlbum gives
                    // the root folder. The move counts as done only with status 200 and a returned
                    // album.
                    if (string.IsNullOrEmpty(folderDest))
                    {
                        folderDest = "-1";
                    }
                    AlbumUpdate albumUpdate = new AlbumUpdate { FolderId = folderDest };
                    ResponseResultGeneric<AlbumDetail> response = await App.RestClient.UpdateAlbum(albumToPaste, albumUpdate, ct);
                    hadError = response.StatusCode != HttpStatusCode.OK || response.Result == null;
                }
                else
                {
                    // For a copy, an empty destination is sent as null. Creating the album must
                    // return status 201 with a result before any file is copied.
                    if (string.IsNullOrEmpty(folderDest))
                    {
                        folderDest = null!;
                    }
                    ResponseResultGeneric<AlbumDetail> createResponse = await App.RestClient.CreateAlbum(label, folderDest, ct);
                    if (createResponse.StatusCode == HttpStatusCode.Created && createResponse.Result != null)
                    {
                        // The source files are listed with the origin session, so an album copied
                        // from a guest space can still be read.
                        ResponseResultGeneric<ListOf<AlbumFile>> responseFile = await App.RestClient.GetAllAlbumFiles(albumToPaste, MediaSorting.ImportDate, SortDirection.Descending, ct, originSession);
                        if (responseFile.StatusCode == HttpStatusCode.OK && responseFile.Result != null)
                        {
                            List<AlbumFile> files = responseFile.Result.List!;

                            // Up to three file copies run at once. hadError is only ever set to
                            // true, so concurrent writes from these tasks all agree. Files copied
                            // before a failure stay in the new album.
                            ParallelOptions options = new ParallelOptions { MaxDegreeOfParallelism = 3 };

                            await Parallel.ForEachAsync(files, options, async (file, cts) =>
                            {
                                if (!cts.IsCancellationRequested)
                                {
                                    ResponseResultGeneric<AddFileToAlbumResponse> responseCopy = await App.RestClient.CopyFileToAlbum(file.Name!, file.FileId!, albumToPaste, createResponse.Result.Albumid!, cts, originSession);
                                    if (responseCopy.StatusCode != HttpStatusCode.Created || responseCopy.Result == null)
                                    {
                                        hadError = true;
                                    }
                                }
                            });
                        }
                        else
                        {
                            hadError = true;
                        }
                    }
                    else
                    {
                        hadError = true;
                    }
                }

                // The first toast shown above is replaced by an error or a success message,
                // depending on whether any step failed.
                if (hadError)
                {
                    toaster?.ShowError(CommonStrings.copy_paste_error);
                }
                else
                {
                    if (move)
                    {
                        toaster?.ShowSuccess(CommonStrings.move_album_success, false);
                    }
                    else
                    {
                        toaster?.ShowSuccess(CommonStrings.copy_album_success, false);
                    }
                }

                // After cancellation the toast has already been shown, but the paste state and the
                // data are left as they are.
                if (ct.IsCancellationRequested)
                {
                    return;
                }
                CanPasteAlbum = false;
                // The cached rows of every folder on the stack are cleared, and ReloadData(false)
                // then fetches fresh content instead of reusing stale lists.
                FolderStack.ForEach(x => { x.AlbumRows = null; x.FolderRows = null; });
                await ReloadData(false);
            }
            catch (Exception ex)
            {
                IToaster? toaster = App.Services.GetService<IToaster>();
                toaster?.ShowError(CommonStrings.copy_paste_error);
                App.Analytics.LogException("MySpaceViewModel.OnCopyConfirmed", ex);
            }
            finally
            {
                _isCopying = false;
            }
        }

        /// <summary>
        /// Cancelling a confirm or choice popup just closes it. The pending _confirmationKind is
        /// left as it is.
        /// </summary>
        protected override async Task OnCancel()
        {
            try
            {
                if (MopupService.Instance.PopupStack.Count > 0)
                {
                    await MopupService.Instance.PopAsync(false);
                }
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("MySpaceViewModel.OnCancel", ex);
            }
        }

        /// <summary>
        /// The popup is closed before OnConfirmed runs, so whatever OnConfirmed opens is not
        /// stacked on top of it.
        /// </summary>
        protected override async Task OnValidate()
        {
            try
            {
                if (IsBusy)
                {
                    return;
                }
                IsBusy = true;
                if (MopupService.Instance.PopupStack.Count > 0)
                {
                    await MopupService.Instance.PopAsync(false);
                }
                await OnConfirmed();
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("OpenMenuButtonPage", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// After the base reload, pasting is enabled in the owner's space only when the clipboard
        /// holds an album id that does not appear in any of the three columns of the loaded rows.
        /// Example: with "a7" copied and a row whose second column is a7, pasting stays off. In a
        /// guest space CanPasteAlbum is left unchanged.
        /// </summary>
        protected override async Task ReloadData(bool useCache)
        {
            await base.ReloadData(useCache);
            string? copiedAlbumId = App.Clipboard.GetAlbumCopied();
            if (!IsGuestSpace)
            {
                CanPasteAlbum = !string.IsNullOrEmpty(copiedAlbumId) &&
                            AlbumRows?.FirstOrDefault(x => (x.First != null && !x.First.IsAddButton && x.First.Id!.Equals(copiedAlbumId)) ||
                                                 (x.Second != null && !x.Second.IsAddButton && x.Second.Id!.Equals(copiedAlbumId)) ||
                                                 (x.Third != null && !x.Third.IsAddButton && x.Third.Id!.Equals(copiedAlbumId))) == null;
            }
        }

        /// <summary>
        /// Each command wraps its async handler in an async lambda. Busy guards and exception
        /// logging live in the handlers themselves.
        /// </summary>
        public MySpaceViewModel() : base(true)
        {
            DeleteFolderCommand = new Command(async () => await OnDeleteFolder(false));
            RemoveFolderOnlyCommand = new Command(async () => await OnDeleteFolder(true));
            ShareFolderCommand = new Command(async () => await OnShareFolder());
            CopyAlbumCommand = new Command(async () => await OnCopyAlbum());
            DownloadAlbumCommand = new Command(async () => await OnDownloadAlbum());
            ShareAndOtherCommand = new Command(async () => await OnShareAndOther());
            OpenWebCommand = new Command(async () => await OnOpenWeb());
            DeleteAlbumCommand = new Command(async () => await OnDeleteAlbum());
            OpenAlbumCommand = new Command(async () => await OnOpenAlbum());
            AddMediaCommand = new Command(async () => await OnAddMedia());
            // The add tile uses the guest session if there is one. Otherwise it fetches the user's
            // own session from the stored session id, or from an empty string when none is stored.
            // Adding goes ahead only if the session's rules allow creating an album or a folder,
            // for owners as well as guests.
            AddAlbumTappedCommand = new Command(async () =>
            {
                SessionInfo? guestSession = _guestSession;
                if (guestSession == null)
                {
                    guestSession = await App.GetUserSessionInfo(App.AppSettings.Get<string>("session_id", null) ?? "");
                }
                if ((guestSession != null) && ((guestSession?.AccessRules?.AllowCreateAlbum == true) || (guestSession?.AccessRules?.AllowCreateFolder == true)))
                {
                    OnAddItem();
                }
            });
            PasteAlbumCommand = new Command(async () => await OnPasteAlbum());
            CopyConfirmedCommand = new Command(async () => await OnCopyConfirmed(false));
            MoveConfirmedCommand = new Command(async () => await OnCopyConfirmed(true));
            CloseHintCommand = new Command(async () => await OnCloseHint());
        }

        /// <summary>
        /// Which confirmation the shared confirm popup is currently asking for. ConfirmMessage maps
        /// each member to its text.
        /// </summary>
        private enum MySpaceConfirmation
        {
            DeleteFolderAndContent = 0,
            DeleteFolderOnly = 1,
            Exit = 2,
            DownloadAlbum = 3,
            DeleteAlbum = 4,
        }
    }
}
