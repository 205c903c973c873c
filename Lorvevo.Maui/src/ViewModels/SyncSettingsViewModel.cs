using CommunityToolkit.Mvvm.Messaging;
using Lorvevo.Core.Resources;
using Lorvevo.Models;
using Lorvevo.Models.Database;
using Lorvevo.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Lorvevo.Maui.Messages;
using Lorvevo.Services;

namespace Lorvevo.ViewModels
{
    public partial class SyncSettingsViewModel : BaseViewModel
    {
        #region Private variables

        private List<SyncFolder> _syncFolders;
        private bool _syncModeOn;
        private bool _hasFolders;
        private bool _firstUse;
        private bool _allowRepeated;

        #endregion Private variables

        #region Public variables

        public Command BackCommand { get; private set; }
        public Command CancelCommand { get; private set; }
        public Command ValidateCommand { get; private set; }
        public Command StartSyncCommand { get; private set; }
        public Command SkipCommand { get; private set; }
        public Command<SyncFolder> AlbumTappedCommand { get; private set; }
        public Command RepeatedHelpCommand { get; private set; }
        public Command ShowMoreOptionsCommand { get; private set; }

        public event System.EventHandler StartedSync;

        public List<SyncFolder> SyncFolders
        {
            get => _syncFolders;
            set => SetProperty(ref _syncFolders, value);
        }

        public bool SyncModeOn
        {
            get => _syncModeOn;
            set => SetProperty(ref _syncModeOn, value);
        }

        public bool HasFolders
        {
            get => _hasFolders;
            set => SetProperty(ref _hasFolders, value);
        }

        public bool FirstUse
        {
            get => _firstUse;
            set => SetProperty(ref _firstUse, value);
        }

        public bool AllowRepeated
        {
            get => _allowRepeated;
            set => SetProperty(ref _allowRepeated, value);
        }

        public bool IsModal { get; set; }

        public void SetFirstUse()
        {
            FirstUse = true;
        }

        public string Title => CommonStrings.sync_settings_title;

        #endregion Public variables

        #region Private methods

        private async Task Init()
        {
            IList<Album> albums = await App.MediaReader.GetAlbumsList(true);
            var syncfolders = await App.Database.GetSyncFolders();

            var isAllFoldersEnabled = syncfolders.FirstOrDefault(x => x.LocalId.Equals("ALL_PHOTOS_ALBUM"));
            App.CurrentUserPrefs.SingleSync = isAllFoldersEnabled == null;

            if (App.CurrentUserPrefs.SyncModeOn && (albums == null || albums.Count == 0 || syncfolders == null ||
                (syncfolders.Count == 0 && !(isAllFoldersEnabled?.SyncOn ?? false) &&
                albums.FirstOrDefault(x => x.AlbumType == AlbumTypeEnum.AllPhotos) == null &&
                albums.FirstOrDefault(x => x.Name.Equals(CommonStrings.folder_outbox)) == null)))
            {
                // Error case
                await App.Analytics.LogError("[SyncSettingsViewModel.Init] Problem with sync folders. SyncModeOn must be disabled.",
                    $"SyncModeOn={App.CurrentUserPrefs.SyncModeOn}, LastSyncErrorDate={App.CurrentUserPrefs.LastSyncErrorDate}, LastSyncDate={App.CurrentUserPrefs.LastSyncDate}, AlbumsCount={albums?.Count ?? 0}, SyncFoldersCount={syncfolders?.Count ?? 0}, OutboxExists={albums?.FirstOrDefault(x => x.Name.Equals(CommonStrings.folder_outbox)) != null}");

                App.SetSyncModeOn(false);
                App.CurrentUserPrefs.LastSyncDate = null;
                await App.Database.ClearSyncFolderTables();

                HasFolders = false;
                return;
            }

            bool isRepair = false;
            if (App.CurrentUserPrefs.SyncModeOn)
            {
                Album album = albums.FirstOrDefault(x => x.AlbumType == AlbumTypeEnum.AllPhotos);

                if (album == null) // Specific case
                {
                    await App.Database.ClearSyncFolderTables();
                    return;
                }

                SyncFolder syncFolder = syncfolders.FirstOrDefault(x => x.LocalId.Equals(album.Id));
                if (syncFolder == null)
                {
                    syncfolders.Add(album.ToSyncFolder());
                }
                else if (!syncFolder.Name.Equals(album.Name))
                {
                    syncFolder.Name = album.Name;
                    await App.Database.SaveSyncFolder(syncFolder);
                }
                if (string.IsNullOrEmpty(App.CurrentUserPrefs.FastSyncId) || string.IsNullOrEmpty(syncFolder?.FastSyncId))
                {
                    isRepair = true;
                }
            }

            HasFolders = true;
            SyncModeOn = App.CurrentUserPrefs.SyncModeOn && !App.CurrentUserPrefs.NetworkError; // We don't activate it if we've just used the network error feature
            AllowRepeated = !App.CurrentUserPrefs.AvoidRepeatedFiles;

            syncfolders = albums.Select(a => { var f = syncfolders.FirstOrDefault(s => s.LocalId == a.Id) ?? a.ToSyncFolder(); f.Count = a.Count; return f; }).ToList();
            SyncFolders = syncfolders;
            // All photos is already first in this list: the rule below (settings of the folders backed up one by one) applies here
            if (App.CurrentUserPrefs.SyncModeOn && isAllFoldersEnabled != null)
                syncfolders.ForEach(f => f.ShowSettings = !isAllFoldersEnabled.SyncOn && f.SyncOn);
#if IOS
            var albumOutbox = albums.FirstOrDefault(x => x.Name.Equals(CommonStrings.folder_outbox));
            var albumCameraRoll = albums.FirstOrDefault(x => x.SyncFolderType == SyncFolderType.CameraRoll);

            // Update Downloads sync folder process
            if (!syncfolders.Any(x => x.AlbumType == (int)SyncFolderType.Downloads))
            {
                var downloadFolder = new Album()
                {
                    Name = CommonStrings.public_downloads_album_name,
                    SyncFolderType = SyncFolderType.Downloads,
                    Content = new AlbumFolder(null, "")
                };
                var downloadSyncFolder = downloadFolder.ToSyncFolder();
                downloadSyncFolder.SyncOn = false;
                SyncFolders.Add(downloadSyncFolder);
            }

            if (albumCameraRoll != null && albumOutbox != null)
            {
                var cameraName = App.CameraService.GetDeviceAlbumName(albumOutbox.Name);
                var syncFolderCameraRoll = SyncFolders.Where(x => x.AlbumType == (int)SyncFolderType.CameraRoll).FirstOrDefault();

                // We must update the name and the path (which contains the name).
                if (albumCameraRoll.Name != cameraName)
                {
                    albumCameraRoll = (Album)albumCameraRoll.Clone(); // To hard reload the page when coming back in Local Folders
                    albumCameraRoll.Name = cameraName;
                    syncFolderCameraRoll.Name = cameraName;
                    var vplayNetwork = new PlayNetwork()
                    {
                        B = albumCameraRoll.Content.Availabilities.Never,
                    };
                    albumCameraRoll.Content = new AlbumFolder(null, cameraName, vplayNetwork: vplayNetwork);
                }
                else if (syncFolderCameraRoll.Name != cameraName)
                {
                    albumCameraRoll = (Album)albumCameraRoll.Clone(); // To hard reload the page when coming back in Local Folders
                    syncFolderCameraRoll.Name = cameraName;
                }
            }
#endif

            if (App.CurrentUserPrefs.SyncModeOn)
            {
                SyncFolder allPhotosFolder = SyncFolders[0];
                App.TransferManager.SetSyncData(SyncFolders);

                if (isAllFoldersEnabled != null && allPhotosFolder == null)
                {
                    SyncFolders.Insert(0, isAllFoldersEnabled);
                    foreach (var f in SyncFolders)
                    {
                        if (f != null)
                        {
                            f.ShowSettings = !isAllFoldersEnabled.SyncOn && f.SyncOn;
                        }
                    }
                }

                foreach (SyncFolder syncFolder in SyncFolders)
                {
                    if (syncFolder != null)
                    {
                        syncFolder.SyncOnChanged += SyncOnChanged;
                    }
                }
            }

            if (isRepair)
            {
                var message = new SyncMessage(SyncMessage.SyncAction.StartRepairFormat);
                WeakReferenceMessenger.Default.Send(message);
            }
        }

        public override bool OnBackButtonPressed()
        {
            try
            {
                CleanEvents();
            }
            catch (Exception e)
            {
                App.Analytics.LogException("SyncSettingsViewModel.OnBackButtonPressed", e);
            }
            return false;
        }

        private void CleanEvents()
        {
            if (SyncFolders != null)
            {
                foreach (SyncFolder syncFolder in SyncFolders)
                {
                    if (syncFolder != null)
                    {
                        syncFolder.SyncOnChanged -= SyncOnChanged;
                    }
                }
            }
        }

        private void SyncOnChanged(object sender, System.EventArgs e)
        {
            try
            {
                SyncFolder syncFolder = (SyncFolder)sender;

                if (syncFolder == SyncFolders[0]) // the All Photos folder
                {
                    syncFolder.ShowSettings = syncFolder.SyncOn;

                    for (int i = 1; i < SyncFolders.Count; i++)
                    {
                        if (SyncFolders[i] != null)
                        {
                            SyncFolders[i].SetSyncOnNoEvent(syncFolder.SyncOn);
                            SyncFolders[i].ShowSettings = false;
                        }
                    }
                }
                else if (syncFolder != SyncFolders[0])
                {
                    if (!syncFolder.SyncOn)
                    {
                        SyncFolders[0].SetSyncOnNoEvent(false);
                        SyncFolders[0].ShowSettings = false;
                    }

                    SyncFolders.ForEach(f =>
                    {
                        if (f != null && f != SyncFolders[0])
                        {
                            f.ShowSettings = !SyncFolders[0].SyncOn && f.SyncOn;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("SyncSettingsViewModel.SyncOnChanged", ex);
            }
        }

        private async Task OnAlbumTapped(SyncFolder album)
        {
            if (IsBusy || album == null)
            {
                return;
            }
            IsBusy = true;

            try
            {
                if (album.ShowSettings)
                {
                    var page = new Views.FolderSyncSettingsPage();
                    await (page.BindingContext as FolderSyncSettingsViewModel).Init(album);
                    await Navigation.PushAsync(page);
                }
            }
            catch (Exception e)
            {
                App.Analytics.LogException("SyncSettingsViewModel.OnAlbumTapped", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnRepeatedHelp()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                var helpPage = new HelpPage();
                (helpPage.BindingContext as HelpViewModel).Init(
                    "help_big_white.png",
                    "help_big.png",
                    CommonStrings.sync_settings_help_title,
                    CommonStrings.sync_settings_help_text);

                await Navigation.PushModalAsync(new NavigationPage(helpPage));

                App.Analytics.LogEvent("Help", new Dictionary<string, string>() { { "page", "SyncSettings" } });
            }
            catch (Exception e)
            {
                App.Analytics.LogException("SyncSettingsViewModel.OnRepeatedHelp", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnShowMoreOptions()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                var connectionSettingsPage = new ConnectionSettingsPage();
                await Navigation.PushAsync(connectionSettingsPage);
            }
            catch (Exception e)
            {
                App.Analytics.LogException("SyncSettingsViewModel.OnShowMoreOptions", e);
            }
            finally
            {
                IsBusy = false;
            }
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
                CleanEvents();
                await SaveSettings();

                if (IsModal)
                {
                    await Navigation.PopModalAsync();
                }
                else
                {
                    await Navigation.PopAsync();
                }
            }
            catch (Exception e)
            {
                App.Analytics.LogException("SyncSettingsViewModel.OnValidate", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task SaveSettings()
        {
            if (SyncFolders == null || SyncFolders.Count == 0 || App.CurrentUserPrefs == null)
            {
                return;
            }

            SyncFolder allPhotosFolder = SyncFolders[0];

            foreach (SyncFolder syncFolder in SyncFolders)
            {
                if (syncFolder != null)
                {
                    SyncFolder clone = syncFolder.Clone();
                    if (syncFolder != allPhotosFolder && allPhotosFolder.SyncOn)
                    {
                        clone.SyncOn = false;
                    }
                    await App.Database?.SaveSyncFolder(clone);
                }
            }

            if (SyncModeOn && !App.CurrentUserPrefs.SyncModeOn)
            {
                App.TransferManager.ResumeCurrentTransfer();
            }

            App.SetSyncModeOn(SyncModeOn);
            App.CurrentUserPrefs.AvoidRepeatedFiles = !AllowRepeated;
            if (SyncModeOn)
            {
                App.CurrentUserPrefs.LastSyncDate = System.DateTime.UtcNow;
            }
            App.SaveCurrentUserPrefs();
        }

        private async Task OnStartSync()
        {
            if (IsBusy || !HasFolders)
            {
                return;
            }
            IsBusy = true;

            try
            {
                SyncModeOn = true;
                CleanEvents();
                await SaveSettings();
                await Navigation.PopModalAsync();

                if ((SyncFolders?.Where(s => s != null && s.SyncOn)?.ToList()?.Count ?? 0) == 0)
                {
                    App.Services.GetService<IToaster>()?.ShowError(CommonStrings.no_folders_to_sync);
                }
                App.Analytics.LogEvent("StartSync", new Dictionary<string, string>() { { "FirstLaunch", FirstUse.ToString() } });
                WeakReferenceMessenger.Default.Send(new SyncMessage(SyncMessage.SyncAction.StartSyncFolders, false, true));

                this.StartedSync?.Invoke(this, null);
            }
            catch (Exception e)
            {
                App.Analytics.LogException("SyncSettingsViewModel.OnStartSync", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnSkip()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                CleanEvents();
                await Navigation.PopModalAsync();
                App.Analytics.LogEvent("SkipSync", new Dictionary<string, string>() { { "FirstLaunch", "true" } });
            }
            catch (Exception e)
            {
                App.Analytics.LogException("SyncSettingsViewModel.OnSkip", e);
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
                CleanEvents();
                if (IsModal)
                {
                    await Navigation.PopModalAsync();
                }
                else
                {
                    await Navigation.PopAsync();
                }
            }
            catch (Exception e)
            {
                App.Analytics.LogException("SyncSettingsViewModel.OnBack", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion Private methods
    }
}
