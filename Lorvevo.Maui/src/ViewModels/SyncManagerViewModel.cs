/*
 * Shows a sync/backup status line and offers a command that opens the sync settings page. Only an
 * instance constructed with active=true sets the initial status, creates ManageSyncCommand and
 * listens for transfer-manager messages. While the page is visible, it also listens for sync
 * events and turns them into progress text. SyncStatus and IsSynching are both filtered through
 * IsSyncOn, which is loaded from user preferences in OnAppearing or set by Settings_StartedSync.
 * _isShowing gates queue-driven refreshes and CheckIfHaveSomethingToSync.
 */
using CommunityToolkit.Mvvm.Messaging;

using Lorvevo.Core.Resources;
using Lorvevo.Maui.Messages;
using Lorvevo.Services;
using Lorvevo.Views;

using Microsoft.Extensions.DependencyInjection;

using System;
using System.Linq;
using System.Threading.Tasks;

using Command = Microsoft.Maui.Controls.Command;

namespace Lorvevo.ViewModels
{
    public partial class SyncManagerViewModel : BaseViewModel
    {
        #region Protected variables

        /// <summary>
        /// True between OnAppearing and OnDisappearing.
        /// </summary>
        protected bool _isShowing;

        #endregion

        #region Private variables

        private bool _isActive;
        private string _syncStatus;
        private bool _isSynching;
        private bool _isSyncOn;

        #endregion

        #region Public functions

        /// <summary>
        /// With active false, ManageSyncCommand stays null, no message is registered, and
        /// OnAppearing does no sync work.
        /// </summary>
        public SyncManagerViewModel(bool active = false)
        {
            _isActive = active;
            if (_isActive)
                Init();
        }

#pragma warning disable 1998
        private void Init()
        {
            SyncStatus = CommonStrings.gallery_analysing;
            ManageSyncCommand = new Command(async () => await OnGotoSyncSettings());
            // Registered once for the instance's lifetime and never unregistered in
            // OnDisappearing, so the handler relies on _isShowing to ignore messages while hidden.
            WeakReferenceMessenger.Default.Register<TransferManagerMessage>(this, (r, m) => OnTransferManagerMessage(m.Value));
        }
#pragma warning restore 1998

        protected virtual void OnTransferManagerMessage(TransferManagerMessage.TransferManagerEvent messageEvent)
        {
            if (messageEvent == TransferManagerMessage.TransferManagerEvent.QueueUpdate && _isShowing)
                UpdateBackupStatus();
        }

        #endregion

        #region Public properties

        public Command ManageSyncCommand { get; private set; }

        public string SyncStatus
        {
            get => _syncStatus;
            set
            {
                // When sync is off, any assigned text is replaced. For example, Init sets the
                // analysing text before _isSyncOn is loaded, so the stored value becomes the
                // deactivated text.
                if (!IsSyncOn)
                    value = CommonStrings.sync_deactivated;

                SetProperty(ref _syncStatus, value);
            }
        }

        public bool IsSynching
        {
            get => _isSynching;
            set
            {
                // Stored as false whenever sync is off, even if true is assigned.
                SetProperty(ref _isSynching, value && IsSyncOn);
            }
        }

        public bool IsSyncOn => _isSyncOn;

        #endregion

        #region Public Methods

        public async override void OnAppearing()
        {
            base.OnAppearing();
            _isShowing = true;
            if (_isActive)
            {
                // Registered on each appearance and unregistered in OnDisappearing, so
                // registrations stay paired.
                WeakReferenceMessenger.Default.Register<SyncEventMessage>(this, (r, m) =>
                {
                    switch (m.Value)
                    {
                        case SyncEventMessage.SyncEvent.Started:
                            // Values[0] is the total. For example, Values {"120"} gives "analysing
                            // 0/120 files". If Values is null, the count is blank.
                            SyncStatus = $"{CommonStrings.gallery_analysing} 0/{m.Values?[0]} {CommonStrings.gallery_analysis_files}";
                            IsSynching = true;
                            break;
                        case SyncEventMessage.SyncEvent.Stopped:
                            UpdateBackupStatus();
                            break;
                        case SyncEventMessage.SyncEvent.Progress:
                            // For example, Values {"15","120"} gives "analysing 15/120 files".
                            SyncStatus = $"{CommonStrings.gallery_analysing} {m.Values?[0]}/{m.Values?[1]} {CommonStrings.gallery_analysis_files}";
                            IsSynching = true;
                            break;
                        case SyncEventMessage.SyncEvent.WaitingNetwork:
                            SyncStatus = CommonStrings.gallery_waiting ?? "";
                            IsSynching = true;
                            break;
                        case SyncEventMessage.SyncEvent.SyncFoldersStateChanged:
                            UpdateBackupStatus();
                            break;
                    }
                });

                // Falls back to the database using the stored email. An empty email logs out and
                // returns before _isSyncOn is set.
                var preferences = App.CurrentUserPrefs;
                if (preferences == null)
                {
                    var email = App.AppSettings.Get("user_email", "");
                    if (string.IsNullOrEmpty(email))
                    {
                        App.Logout();
                        return;
                    }

                    preferences = await App.Database.GetUserPreferences(email, App.PathSeparator);
                }

                // Set only now, so status text assigned earlier was filtered with the previous
                // flag.
                _isSyncOn = preferences.SyncModeOn;

                if (App.SyncService.IsSynching)
                {
                    // Progress text that already starts with the analysing prefix is kept; any
                    // other non-empty text is reset. An empty status is left as it is.
                    if (!string.IsNullOrEmpty(SyncStatus) && !SyncStatus.StartsWith(CommonStrings.gallery_analysing))
                        SyncStatus = CommonStrings.gallery_analysing;

                    IsSynching = true;
                }
                else
                {
                    UpdateBackupStatus();
                }
            }
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            _isShowing = false;
            WeakReferenceMessenger.Default.Unregister<SyncEventMessage>(this);
        }

        /// <summary>
        /// With checkCurrentTransfers true, the check runs only when no transfers are pending. It
        /// shows an error if no sync folder has SyncOn.
        /// </summary>
        protected async Task CheckIfHaveSomethingToSync(bool checkCurrentTransfers)
        {
            if (!_isShowing)
                return;

            if (!checkCurrentTransfers || App.TransferManager.PendingCount == 0)
            {
                //Check if any folder selected for sync
                var syncFolders = await App.Database.GetSyncFolders(App.CurrentUserPrefs.UserEmail);
                if (syncFolders.Where(s => s.SyncOn).ToList().Count == 0)
                {
                    App.Services.GetService<IToaster>()?.ShowError(CommonStrings.no_folders_to_sync);
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Groups finished uploads by LocalId so repeated uploads of one item count once. For
        /// example, LocalIds a, a, b give 2.
        /// </summary>
        async Task SetBackedUpCount()
        {
            var uploads = await App.Database.GetFinishedUploads(App.CurrentUserPrefs.UserEmail);
            var distinctfinishedUploads = uploads.GroupBy(x => x.LocalId);
            var nbFiles = distinctfinishedUploads.Count();
            SyncStatus = $"{nbFiles} {CommonStrings.gallery_analysis_found_lorvevo}";
        }

        /// <summary>
        /// A one-shot handler: it unsubscribes itself and marks sync as on. The sender must be a
        /// SyncSettingsViewModel.
        /// </summary>
        protected void Settings_StartedSync(object sender, EventArgs e)
        {
            ((SyncSettingsViewModel)sender).StartedSync -= Settings_StartedSync;
            _isSyncOn = true;
        }

        #endregion

        #region Commands

        private async Task OnGotoSyncSettings()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // Stop popup
                if (Mopups.Services.MopupService.Instance.PopupStack.Count > 0)
                {
                    await Mopups.Services.MopupService.Instance.PopAsync(false);
                }

                SyncSettingsPage syncPage = new SyncSettingsPage();

                ((SyncSettingsViewModel)syncPage.BindingContext).IsModal = true;

                await Navigation.PushModalAsync(new Microsoft.Maui.Controls.NavigationPage(syncPage));
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("OnGotoSyncSettings", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion
    }
}
