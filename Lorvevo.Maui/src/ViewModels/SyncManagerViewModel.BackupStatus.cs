/*
 * Refreshes the sync manager's backup status. The sync switch is re-read from the user's
 * preferences, then the status shows either the backed-up count or the deactivated text.
 */
using Lorvevo.Core.Resources;
using System;

namespace Lorvevo.ViewModels
{
    public partial class SyncManagerViewModel
    {
        // Etat de la sauvegarde : désactivée, ou le nombre de fichiers déjà sur Lorvevo
        protected async void UpdateBackupStatus()
        {
            try
            {
                if (App.CurrentUserPrefs != null)
                {
                    _isSyncOn = App.CurrentUserPrefs.SyncModeOn;
                    // The backing field is set directly, so the change is announced by hand.
                    OnPropertyChanged(nameof(IsSyncOn));
                }

                IsSynching = false;
                if (IsSyncOn)
                    await SetBackedUpCount();
                else
                    SyncStatus = CommonStrings.sync_deactivated;
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("SyncManagerViewModel.UpdateBackupStatus", ex);
            }
        }
    }
}
