/*
 * Presents the device photo gallery and keeps it in step with the library and the sync service.
 * ReloadData fetches and sorts the album list through IMediaReader, restores or keeps the selected
 * album, then asks the sync service to start. ReloadCurrentAlbum turns the selected album's photos
 * into rows for display. iOS library and theme messages and transfer-manager downloads trigger
 * reloads, or set _needsReload so OnAppearing reloads later. Multi-select mode drives the
 * selection count, the don't-sync and re-sync buttons, and confirmation popups bound to this
 * model, while IsBusy keeps one command running at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Lorvevo.Core.Resources;
using Lorvevo.Database.Models;
using Lorvevo.GestureRecognizers;
using Lorvevo.Maui.Messages;
using Lorvevo.Models;
using Lorvevo.Services;
using Lorvevo.Views;
using Lorvevo.Views.Popups;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Mopups.Services;

namespace Lorvevo.ViewModels
{
    public partial class MyGalleryViewModel : SyncManagerViewModel, IGalleryViewModel
    {
        /// <summary>
        /// Set by SetNeedsReload, or when a download lands while the page is hidden. OnAppearing
        /// clears it once and runs a non-full reload.
        /// </summary>
        bool _needsReload;
        /// <summary>
        /// Set when a photo download finishes while the selected album is neither a device album
        /// nor, on Android, the album named "Lorvevo".
        /// </summary>
        bool _newPhotosDownloaded;
        /// <summary>
        /// Chosen just before a ConfirmPopupPage bound to this model is pushed, so ConfirmMessage
        /// returns the matching text.
        /// </summary>
        GalleryConfirmation _confirmationKind;
        /// <summary>
        /// Each UpdateSelectionButtons run cancels the previous run and replaces this source, so
        /// only the latest selection sets the button flags. Leaving multi-select also cancels it.
        /// </summary>
        CancellationTokenSource _ctsUpdateSelectionButtons;
        List<MediaRowList> _photos;
        bool _isLoadingGallery;
        List<Album> _albums;
        /// <summary>
        /// Reset to 0 on entering multi-select. SelectedCountText and the ShowDontSync/ShowReSync
        /// rules both read it.
        /// </summary>
        int _selectedCount;
        bool _multiSelectOn;
        bool _showDontSync;
        bool _showReSync;
        bool _noPermission;
        bool _showAllow;
        Album _selectedAlbum;

        /// <summary>
        /// DataChanged is raised after ReloadCurrentAlbum replaces Photos. Appearing is raised when
        /// OnAppearing finds nothing to reload.
        /// </summary>
        public event EventHandler DataChanged;
        public event EventHandler Appearing;
        /// <summary>
        /// Raised on every assignment of MultiSelectOn, even when the value does not change.
        /// </summary>
        public event EventHandler<bool> MultiSelectModeChanged;

        public Command<TapLongTapCommandArgs> ItemTappedCommand { get; private set; }
        public Command AlbumPickerTappedCommand { get; private set; }
        public Command CancelMultiSelectCommand { get; private set; }
        public Command EnableMultiSelectCommand { get; private set; }
        public Command NewAlbumCommand { get; private set; }
        public Command SyncNowCommand { get; private set; }
        public Command HelpCommand { get; private set; }
        public Command DeleteFilesCommand { get; private set; }
        public Command CancelCommand { get; private set; }
        public Command ValidateCommand { get; private set; }
        public Command AllowCommand { get; private set; }
        public Command RefreshCommand { get; private set; }
        public Command ConnectivityCommand { get; private set; }
        public Command CancelAlbumPickerCommand { get; private set; }
        public Command<Album> AlbumTappedCommand { get; private set; }
        public Command DontSyncCommand { get; private set; }
        public Command ReSyncCommand { get; private set; }
        /// <summary>
        /// For a signed-in user exactly one of these two is true, chosen by multi-select. Guests
        /// get neither. The MultiSelectOn setter raises their change notifications, since neither
        /// has a backing field.
        /// </summary>
        public bool BackupBarVisible => !App.IsGuest() && !MultiSelectOn;
        public bool ShowImportButton => !App.IsGuest() && MultiSelectOn;
        public List<MediaRowList> Photos { get => _photos; set => SetProperty(ref _photos, value); }
        public bool IsLoadingGallery { get => _isLoadingGallery; set => SetProperty(ref _isLoadingGallery, value); }
        public List<Album> Albums { get => _albums; set => SetProperty(ref _albums, value); }
        /// <summary>
        /// Computed text, so callers that change _selectedCount must raise its change notification
        /// themselves. Example: a count of 1 gives the singular string, while 0 or 3 give the
        /// plural one.
        /// </summary>
        public string SelectedCountText => $"{_selectedCount} {(_selectedCount == 1 ? CommonStrings.photo_selected : CommonStrings.photos_selected)}";

        public bool MultiSelectOn
        {
            get => _multiSelectOn;
            // Turning the mode on clears every photo's Selected flag, even if it was already on.
            // Turning it off cancels any pending button update. If a step throws, for example
            // UnSelectAll while Photos is still null, the exception is logged and the later steps
            // are skipped.
            set
            {
                try
                {
                    SetProperty(ref _multiSelectOn, value);
                    if (value)
                        UnSelectAll();
                    else
                        _ctsUpdateSelectionButtons?.Cancel();

                    MultiSelectModeChanged?.Invoke(this, value);

                    // The options menu appears only outside multi-select and with gallery
                    // permission. The NoPermission setter updates the same flag but does not look
                    // at multi-select.
                    HasOptionsMenu = !value && !NoPermission;
                    OnPropertyChanged(nameof(BackupBarVisible));
                    OnPropertyChanged(nameof(ShowImportButton));
                }
                catch (Exception ex)
                {
                    App.Analytics.LogException("MyGalleryViewModel.SetMultiSelectOn", ex);
                }
            }
        }

        public bool ShowDontSync { get => _showDontSync; set => SetProperty(ref _showDontSync, value); }
        public bool ShowReSync { get => _showReSync; set => SetProperty(ref _showReSync, value); }
        public bool NoPermission
        {
            get => _noPermission;
            set
            {
                SetProperty(ref _noPermission, value);
                HasOptionsMenu = !value;
            }
        }
        public bool ShowAllow { get => _showAllow; set => SetProperty(ref _showAllow, value); }
        /// <summary>
        /// Assignment goes through SetSelectedAlbum rather than SetProperty.
        /// </summary>
        public Album SelectedAlbum { get => _selectedAlbum; set => SetSelectedAlbum(value); }
        public string ConfirmMessage
        {
            get
            {
                // Any kind other than Delete, Sync or Exit yields an empty message.
                switch (_confirmationKind)
                {
                    case GalleryConfirmation.Delete:
                        return CommonStrings.confirm_delete_files;
                    case GalleryConfirmation.Sync:
                        return CommonStrings.confirm_sync_now;
                    case GalleryConfirmation.Exit:
                        return CommonStrings.confirm_exit;
                    default:
                        return "";
                }
            }
        }
        public string Title => CommonStrings.gallery_title;
        /// <summary>
        /// Empty string while no album is selected.
        /// </summary>
        public string SelectedAlbumName => SelectedAlbum?.NameWithCount ?? string.Empty;

        /// <summary>
        /// Matches the last '/'-separated segment of the path, trimmed, against album names,
        /// ignoring case and albums with empty names. Example: "DCIM/Camera " gives "Camera", which
        /// matches an album named "camera". A trailing slash gives an empty segment, which never
        /// matches, so the first album is chosen. A null or empty path leaves the selection
        /// unchanged. Otherwise Albums must be loaded and non-empty.
        /// </summary>
        public void SetCurrentAlbumByPath(string folderPath)
        {
            if (!string.IsNullOrEmpty(folderPath))
            {
                string albumName = folderPath.Split('/').Last().Trim();

                Album currentAlbum = Albums.FirstOrDefault(x => !string.IsNullOrEmpty(x.Name) && x.Name.ToLower().Equals(albumName.ToLower()));

                if (currentAlbum != null)
                    SelectedAlbum = currentAlbum;
                else
                    SelectedAlbum = Albums[0];
            }
        }

        /// <summary>
        /// Closes every popup with animation. The IsBusy guard ignores taps while another command
        /// runs.
        /// </summary>
        async Task OnCancelAlbumPicker()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                await MopupService.Instance.PopAllAsync(true);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("OnCancelAlbumPicker", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The album is assigned before the popups close, so a failure while popping still leaves
        /// the new selection in place.
        /// </summary>
        async Task OnAlbumTapped(Album album)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                SelectedAlbum = album;

                await MopupService.Instance.PopAllAsync(true);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("OnAlbumTapped", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Handles iOS library and theme events. OnDisappearing unregisters IOSMessage for this
        /// recipient, so the subscription lasts only until the page disappears unless it is
        /// registered again. WeakReferenceMessenger throws if the same recipient registers twice
        /// for one message type, so each call must be paired with that unregister.
        /// </summary>
        void SubscribeForever()
        {
            WeakReferenceMessenger.Default.Register<IOSMessage>(this, async (r, m) =>
            {
                if (m.Value == IOSMessage.IOSEvent.LibraryChanged)
                {
                    // Checked after the library check, so a cancelled session skips the reload.
                    CancellationToken ct = GetCancellationToken();

                    if (App.Services.GetService<IMediaReader>().CheckLibraryNeedsUpdate(m.Arg) && !ct.IsCancellationRequested)
                    {
                        // The reload is queued on the main thread because it updates bound
                        // properties. IsRefreshing is set first, so ReloadData sets
                        // IsLoadingGallery to false and shows the refresh indicator instead of the
                        // loading overlay.
                        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            IsRefreshing = true;
                            await ReloadData(false);
                            IsRefreshing = false;
                        });
                    }
                }
                else if (m.Value == IOSMessage.IOSEvent.DarkModeChanging)
                {
                    // A theme change triggers a full refresh only while the page is on screen.
                    if (_isShowing)
                    {
                        await OnRefresh();
                    }
                }
            });
        }

        /// <summary>
        /// On a finished download, the visible album is reloaded (not a full sync) if it is a
        /// device album, or on Android the album named "Lorvevo". If the page is hidden, the reload
        /// is deferred to OnAppearing. For any other album the download is only recorded in
        /// _newPhotosDownloaded.
        /// </summary>
        protected override async void OnTransferManagerMessage(TransferManagerMessage.TransferManagerEvent messageEvent)
        {
            base.OnTransferManagerMessage(messageEvent);

            if (messageEvent == TransferManagerMessage.TransferManagerEvent.PhotoDownloaded)
            {
                if (SelectedAlbum != null && (SelectedAlbum.AlbumType == AlbumTypeEnum.Device || (DeviceInfo.Platform == DevicePlatform.Android && SelectedAlbum.Name.Equals("Lorvevo"))))
                {
                    if (_isShowing)
                    {
                        // Waits 200 ms, then runs the reload on the main thread.
                        await Task.Delay(200);
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                        {
                            await ReloadData(false);
                        });
                    }
                    else
                        SetNeedsReload();
                }
                else
                    _newPhotosDownloaded = true;
            }
        }

        /// <summary>
        /// Guests get no gallery data. Everyone else gets a full-sync reload, with failures logged.
        /// </summary>
        async Task Init()
        {
            try
            {
                if (App.IsGuest())
                    return;

                await ReloadData(true);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("MyGalleryViewModel.Init", ex);
            }
        }

        /// <summary>
        /// If CheckPermissions(true) succeeds, the no-permission state is cleared and a full reload
        /// runs. Otherwise ShowAllow depends on ShouldShowGalleryPermissions.
        /// </summary>
        async Task OnAllow()
        {
            try
            {
                if (await UtilsMobile.CheckPermissions(true))
                {
                    NoPermission = false;
                    await ReloadData(true);
                }
                else
                    ShowAllow = UtilsMobile.ShouldShowGalleryPermissions();
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("MyGalleryViewModel.OnAllow", ex);
            }
        }

        /// <summary>
        /// Flattens album rows into items, dedups by UniqueId and queries the database for each
        /// photo in turn, marking it on cloud when found. It never sets IsOnCloud back to false.
        /// Because DistinctBy keeps the first item per id, a second Media object with the same id
        /// stays unmarked. Unlike the other handlers there is no IsBusy guard or try/catch, so a
        /// failure reaches the command.
        /// </summary>
        async Task OnValidate()
        {
            foreach (Media photo in Photos.SelectMany(prl => prl.SelectMany(pr => pr.Items)).DistinctBy(x => x.UniqueId))
            {
                if (await App.Database.IsOnCloud(photo.UniqueId, App.CurrentUserPrefs.UserEmail))
                    photo.IsOnCloud = true;
            }
            ValidateCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Only in multi-select. It sets the Delete kind and shows the confirm popup bound to this
        /// model. IsBusy clears as soon as the popup is pushed, not when the user answers.
        /// </summary>
        async Task OnDeleteFiles()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                if (MultiSelectOn)
                {
                    _confirmationKind = GalleryConfirmation.Delete;

                    await MopupService.Instance.PushAsync(new ConfirmPopupPage(false) { BindingContext = this });
                }
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("OnDeleteFiles", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void SetNeedsReload()
        {
            _needsReload = true;
        }

        void OnCancelMultiSelect()
        {
            MultiSelectOn = false;
        }

        /// <summary>
        /// Any open popup is popped without animation before the mode switches. The count is reset
        /// after MultiSelectOn, whose setter has already cleared the selections.
        /// </summary>
        async Task OnEnableMultiSelect()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                if (MopupService.Instance.PopupStack.Count > 0)
                    await MopupService.Instance.PopAsync(false);

                MultiSelectOn = true;
                _selectedCount = 0;
                OnPropertyChanged(nameof(SelectedCountText));
            }
            catch (Exception ex)
            {
                App.Analytics.LogException($"{nameof(MyGalleryViewModel)}.{nameof(OnEnableMultiSelect)}", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Opens the help page modally inside a NavigationPage after initialising its HelpViewModel
        /// with two image names, a title and a text. A BindingContext of another type makes the
        /// cast throw, and the exception is logged.
        /// </summary>
        async Task OnShowHelp()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                if (MopupService.Instance.PopupStack.Count > 0)
                    await MopupService.Instance.PopAsync(false);

                GalleryHelpPage page = new GalleryHelpPage();
                ((HelpViewModel)page.BindingContext).Init("gallery_big_white.png", "gallery_big.png", CommonStrings.help_title_gallery, CommonStrings.help_text_gallery);
                await Navigation.PushModalAsync(new NavigationPage(page));

                App.Analytics.LogEvent("Help", new Dictionary<string, string> { { "page", "Gallery" } });
            }
            catch (Exception ex)
            {
                App.Analytics.LogException($"{nameof(MyGalleryViewModel)}.{nameof(OnShowHelp)}", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Opens connection settings as a modal page and sets IsModal on its view model.
        /// </summary>
        async Task OnConnectivity()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                if (MopupService.Instance.PopupStack.Count > 0)
                    await MopupService.Instance.PopAsync(false);

                ConnectionSettingsPage page = new ConnectionSettingsPage();
                ((ConnectionSettingsViewModel)page.BindingContext).IsModal = true;
                await Navigation.PushModalAsync(new NavigationPage(page));
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("OnConnectivity", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Shows the options menu through ShowMenu, guarded by IsBusy.
        /// </summary>
        async Task OnShowOptions()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                await ShowMenu(new GalleryOptionsPage());
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("MyGalleryViewModel.OnShowOptions", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Closes any open popup, then asks for sync confirmation through the shared confirm popup.
        /// </summary>
        async Task OnSyncNow()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                if (MopupService.Instance.PopupStack.Count > 0)
                    await MopupService.Instance.PopAsync(false);

                _confirmationKind = GalleryConfirmation.Sync;

                await MopupService.Instance.PushAsync(new ConfirmPopupPage(false) { BindingContext = this });
            }
            catch (Exception ex)
            {
                App.Analytics.LogException($"{nameof(MyGalleryViewModel)}.{nameof(OnSyncNow)}", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Outside multi-select, the album selection page gets null. Inside it, the page gets every
        /// selected photo, and an empty selection shows an error toast and returns; the finally
        /// block still clears IsBusy. Multi-select ends only after the page has been pushed.
        /// </summary>
        async Task OnNewAlbum()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                if (MopupService.Instance.PopupStack.Count > 0)
                    await MopupService.Instance.PopAsync(false);

                List<Media> selectedPhotos = null;
                if (MultiSelectOn)
                {
                    selectedPhotos = new List<Media>();
                    Photos.ForEach(prl => prl.ForEach(pr => pr.ForEach(p => { if (p.Selected) selectedPhotos.Add(p); })));

                    if (selectedPhotos.Count == 0)
                    {
                        App.Services.GetService<IToaster>()?.ShowError(CommonStrings.toast_error_select_at_least_one);
                        return;
                    }
                }

                AlbumSelectionPage page = new AlbumSelectionPage();
                ((AlbumSelectionViewModel)page.BindingContext).Init(selectedPhotos);
                await Navigation.PushModalAsync(new NavigationPage(page));

                MultiSelectOn = false;
            }
            catch (Exception ex)
            {
                App.Analytics.LogException($"{nameof(MyGalleryViewModel)}.{nameof(OnNewAlbum)}", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// IsRefreshing is set before the full reload, so ReloadData keeps the loading overlay off
        /// during pull-to-refresh.
        /// </summary>
        async Task OnRefresh()
        {
            IsRefreshing = true;

            try
            {
                await ReloadData(true);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException($"{nameof(MyGalleryViewModel)}.{nameof(OnRefresh)}", ex);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Each selected photo is added to the not-to-sync list in turn. A SyncEventMessage
        /// (EndedWithChanges) is then sent on the main thread so subscribers react, and
        /// multi-select ends. A failure partway leaves the earlier database writes in place and
        /// multi-select on.
        /// </summary>
        async Task OnDontSyncFiles()
        {
            try
            {
                foreach (var prl in Photos)
                {
                    foreach (var pr in prl)
                    {
                        foreach (var p in pr)
                        {
                            if (p.Selected)
                                await App.Database.AddFileNotToSync(p.UniqueId, App.CurrentUserPrefs.UserEmail);
                        }
                    }
                }

                await MainThread.InvokeOnMainThreadAsync(() => WeakReferenceMessenger.Default.Send(new SyncEventMessage(SyncEventMessage.SyncEvent.EndedWithChanges)));
                OnCancelMultiSelect();
            }
            catch (Exception ex)
            {
                App.Analytics.LogException($"{nameof(MyGalleryViewModel)}.{nameof(OnDontSyncFiles)}", ex);
            }
        }

        /// <summary>
        /// Mirror of OnDontSyncFiles: each selected photo is removed from the not-to-sync list, the
        /// same message is sent and multi-select ends.
        /// </summary>
        async Task OnReSyncFiles()
        {
            try
            {
                foreach (var prl in Photos)
                {
                    foreach (var pr in prl)
                    {
                        foreach (var p in pr)
                        {
                            if (p.Selected)
                                await App.Database.RemoveFileNotToSync(p.UniqueId, App.CurrentUserPrefs.UserEmail);
                        }
                    }
                }

                await MainThread.InvokeOnMainThreadAsync(() => WeakReferenceMessenger.Default.Send(new SyncEventMessage(SyncEventMessage.SyncEvent.EndedWithChanges)));
                OnCancelMultiSelect();
            }
            catch (Exception ex)
            {
                App.Analytics.LogException($"{nameof(MyGalleryViewModel)}.{nameof(OnReSyncFiles)}", ex);
            }
        }

        /// <summary>
        /// The album picker popup uses this view model as its binding context.
        /// </summary>
        async Task OnAlbumPickerTapped()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                AlbumPickerPopupPage page = new AlbumPickerPopupPage();
                page.BindingContext = this;
                await MopupService.Instance.PushAsync(page);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("MyGalleryViewModel.OnAlbumPickerTapped", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// A plain tap outside multi-select on a non-null item opens the full-photo viewer over
        /// every photo of the album, starting at the tapped one. The push is animated only on iOS,
        /// and the status bar is then hidden. Otherwise a plain tap recounts the selection, and a
        /// long tap enters multi-select if it is off. A long tap while the mode is already on does
        /// nothing here.
        /// </summary>
        async Task ItemTapped(TapLongTapCommandArgs e)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                if (!e.LongTap && !MultiSelectOn && e.Sender != null)
                {
                    List<Media> PhotoFilesList = Photos.SelectMany(x => x.SelectMany(y => y.Items)).ToList();
                    FullPhotoPage page = new FullPhotoPage();
                    ((FullPhotoViewModel)page.BindingContext).Closing += FullPhotosPage_Closing;
                    ((FullPhotoViewModel)page.BindingContext).Init(PhotoFilesList, (Media)e.Sender, true);
                    await Navigation.PushModalAsync(page, OperatingSystem.IsIOS());

                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        App.Services.GetService<IStatusBarChanger>()?.HideStatusBar();
                    });
                }
                else
                {
                    if (!e.LongTap)
                    {
                        UpdatePhotoCount();
                    }
                    else
                    {
                        if (!MultiSelectOn)
                        {
                            MultiSelectOn = true;
                            _selectedCount = 0;
                            OnPropertyChanged(nameof(SelectedCountText));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.Analytics.LogException($"{nameof(MyGalleryViewModel)}.{nameof(ItemTapped)}", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Scans the selected photos until one is found on cloud, then stops, and counts how many
        /// scanned photos are in the not-to-sync list. Don't-sync shows when none is on cloud and
        /// none is excluded. Re-sync shows when none is on cloud and every one is excluded.
        /// Example: 3 selected, none on cloud, 3 excluded gives re-sync only; 2 of 3 excluded hides
        /// both. The comparison uses _selectedCount, so it must equal selectedPhotos.Count.
        /// </summary>
        async Task UpdateSelectionButtons(List<Media> selectedPhotos)
        {
            try
            {
                _ctsUpdateSelectionButtons?.Cancel();
                _ctsUpdateSelectionButtons = new CancellationTokenSource();
                CancellationToken ct = _ctsUpdateSelectionButtons.Token;
                int countDontSync = 0, countCloud = 0;

                List<FileNotToSync> filesNotToSync = await App.Database.GetAllNotToSync(App.CurrentUserPrefs.UserEmail);
                // A newer call has replaced this one, so it returns without touching the flags.
                if (ct.IsCancellationRequested)
                    return;

                foreach (Media p in selectedPhotos)
                {
                    if (countCloud == 0)
                    {
                        bool onCloud = await App.Database.IsOnCloud(p.UniqueId, App.CurrentUserPrefs.UserEmail);
                        if (ct.IsCancellationRequested)
                            return;

                        if (onCloud)
                            ++countCloud;

                        if (filesNotToSync.FirstOrDefault(x => x.LocalId.Equals(p.UniqueId)) != null)
                            ++countDontSync;
                    }
                    else
                        break;
                }

                ShowDontSync = !IsGuestSession && countCloud == 0 && _selectedCount > 0 && countDontSync == 0;
                ShowReSync = !IsGuestSession && countCloud == 0 && _selectedCount > 0 && countDontSync == _selectedCount;
            }
            catch (Exception ex)
            {
                App.Analytics.LogException($"{nameof(MyGalleryViewModel)}.{nameof(UpdateSelectionButtons)}", ex);
            }
        }

        /// <summary>
        /// Checks in order: a pending reload runs without full sync, then regained permission runs
        /// a full reload, and only then is Appearing raised.
        /// </summary>
        public override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                if (_needsReload)
                {
                    _needsReload = false;
                    await ReloadData(false);
                }
                else if (NoPermission && await UtilsMobile.CheckPermissions(false))
                {
                    await ReloadData(true);
                }
                else
                    Appearing?.Invoke(this, null);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException($"{nameof(MyGalleryViewModel)}.{nameof(OnAppearing)}", ex);
            }
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();

            WeakReferenceMessenger.Default.Unregister<IOSMessage>(this);
        }

        /// <summary>
        /// IsBusy stays true for the whole method. A null album list is treated as a permission
        /// problem. On success the albums are sorted by type, then name. On first load the
        /// selection is restored from the last saved album id; later the current album is found
        /// again by Id in the new list. The first album is the fallback. The sync service is then
        /// asked to start, full or not as requested.
        /// </summary>
        public async Task ReloadData(bool fullSync)
        {
            IsBusy = true;

            try
            {
                IsLoadingGallery = !IsRefreshing;
                CancellationToken ct = GetCancellationToken();
                // Albums are loaded before any permission state is cleared, so a failed read
                // leaves NoPermission as it was.
                List<Album> albumsList = await App.Services.GetService<IMediaReader>()?.GetAlbumsList(true);
                if (ct.IsCancellationRequested)
                    return;

                if (albumsList != null)
                {
                    Albums = albumsList.OrderBy(x => x.AlbumType).ThenBy(n => n.Name).ToList();
                    NoPermission = false;

                    Album selectedAlbum = null;
                    if (SelectedAlbum == null)
                    {
                        string lastAlbumId = await App.Preferences.GetLastSelectedAlbum();
                        if (ct.IsCancellationRequested)
                            return;
                        selectedAlbum = Albums.FirstOrDefault(x => x.Id.Equals(lastAlbumId));
                    }
                    else
                        selectedAlbum = Albums.FirstOrDefault(x => x.Id.Equals(_selectedAlbum.Id));

                    if (selectedAlbum != null)
                        SelectedAlbum = selectedAlbum;
                    else
                        SelectedAlbum = Albums[0];

                    WeakReferenceMessenger.Default.Send(new SyncMessage(SyncMessage.SyncAction.StartSync, false, fullSync));
                }
                else
                {
                    // The success path leaves IsLoadingGallery set. In this class,
                    // ReloadCurrentAlbum is the method that clears it once photos are loaded.
                    IsLoadingGallery = false;

                    bool hasPermissions = await UtilsMobile.HasGalleryPermissions();
                    NoPermission = !hasPermissions;
                    if (ct.IsCancellationRequested)
                        return;

                    // NoPermission is true here, so its setter has already hidden the options
                    // menu.
                    if (NoPermission)
                        ShowAllow = UtilsMobile.ShouldShowGalleryPermissions();
                }
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("MyGallery.ReloadData", ex);
                IsLoadingGallery = false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Loads the selected album's photos and groups them into rows with OrganizePhotos. A null
        /// result becomes an empty list, so bindings never see null Photos. The finally block
        /// clears IsBusy even though this method never sets it, which ends a busy period started
        /// elsewhere.
        /// </summary>
        public async Task ReloadCurrentAlbum()
        {
            try
            {
                CancellationToken ct = GetCancellationToken();
                if (ct.IsCancellationRequested)
                    return;

                IsLoadingGallery = true;

                List<Media> mediaList = await App.Services.GetService<IMediaReader>().GetAlbumPhotos(SelectedAlbum);
                if (ct.IsCancellationRequested)
                    return;

                if (mediaList != null)
                    Photos = UtilsMobile.OrganizePhotos(mediaList);
                else
                    Photos = new List<MediaRowList>();

                DataChanged?.Invoke(this, null);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("MyGalleryViewModel.ReloadCurrentAlbum", ex);
            }
            finally
            {
                IsBusy = false;
                IsLoadingGallery = false;
            }
        }

        /// <summary>
        /// Clears Selected on every item in every row but leaves _selectedCount alone; the callers
        /// that enter multi-select reset it afterwards.
        /// </summary>
        void UnSelectAll()
        {
            Photos.ForEach(prl => prl.ForEach(pr => pr.ForEach(p => p.Selected = false)));
        }
    }
}
