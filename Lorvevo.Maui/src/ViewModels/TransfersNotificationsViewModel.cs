/*
 * Backs a page with four on/off switches for transfer notifications, each mirroring one flag in
 * App.CurrentUserPrefs. The constructor wires the commands and calls Init, which copies the stored
 * flags into the view-model properties. Each switch handler flips its stored flag, saves the
 * preferences and notifies the binding. The handlers share the IsBusy guard, so only one toggle
 * runs at a time.
 */
using System;
using Lorvevo.Core.Resources;
using Microsoft.Maui.Controls;

namespace Lorvevo.ViewModels
{
    public partial class TransfersNotificationsViewModel : BaseViewModel
    {
        #region Public properties

        public Command BackCommand { get; set; }

        public Command SwitchTransfersStartCommand { get; set; }

        public Command SwitchTransfersErrorCommand { get; set; }

        public Command SwitchTransfersEndCommand { get; set; }

        public Command SwitchNetworkWaitingCommand { get; set; }

        /// <summary>
        /// These four properties have private setters that raise no change notification on their
        /// own, so every write here is followed by an explicit OnPropertyChanged for the bound
        /// switch to refresh.
        /// </summary>
        public bool TransfersStartEnabled { get; private set; }

        public bool TransfersEndEnabled { get; private set; }

        public bool TransfersErrorEnabled { get; private set; }

        public bool NetworkWaitingEnabled { get; private set; }

        #endregion Public properties

        #region Public variables

        public string Title => CommonStrings.notifications_page_title;

        #endregion

        #region Constructor

        public TransfersNotificationsViewModel()
        {
            this.BackCommand = new Command(OnBack);
            this.SwitchTransfersStartCommand = new Command(OnSwitchTransfersStart);
            this.SwitchTransfersErrorCommand = new Command(OnSwitchTransfersError);
            this.SwitchTransfersEndCommand = new Command(OnSwitchTransfersEnd);
            this.SwitchNetworkWaitingCommand = new Command(OnSwitchNetworkWaiting);

            // Init runs only here, so the properties reflect the preferences as they were when the
            // view model was built; nothing in this class reloads them afterwards.
            Init();
        }

        #endregion

        #region Private methods

        private void Init()
        {
            // If reading the preferences throws, the exception is only logged; any property not
            // yet assigned keeps its default of false, and no change notification is raised.
            try
            {
                this.TransfersStartEnabled = App.CurrentUserPrefs.NotifyTransfersStart;
                this.TransfersEndEnabled = App.CurrentUserPrefs.NotifyTransfersEnd;
                this.TransfersErrorEnabled = App.CurrentUserPrefs.NotifyTransfersError;
                this.NetworkWaitingEnabled = App.CurrentUserPrefs.NotifyNetworkWaiting;

                this.OnPropertyChanged(nameof(TransfersStartEnabled));
                this.OnPropertyChanged(nameof(TransfersEndEnabled));
                this.OnPropertyChanged(nameof(TransfersErrorEnabled));
                this.OnPropertyChanged(nameof(NetworkWaitingEnabled));
            }
            catch(Exception e)
            {
                App.Analytics.LogException("TransferNotificationsViewModel.Init", e);
            }
        }

        private void OnSwitchTransfersStart()
        {
            // A second tap while a toggle is still running returns without effect; the finally
            // block clears IsBusy even when saving throws.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {
                // The new value comes from the stored preference, not from the property, so the
                // preference stays the source of truth: with NotifyTransfersStart true, the
                // property becomes false, the preference is set to false, prefs are saved, then
                // the switch is notified.
                this.TransfersStartEnabled = !App.CurrentUserPrefs.NotifyTransfersStart;
                App.CurrentUserPrefs.NotifyTransfersStart = this.TransfersStartEnabled;
                App.SaveCurrentUserPrefs();

                OnPropertyChanged(nameof(TransfersStartEnabled));
            }
            catch(Exception e)
            {
                App.Analytics.LogException("TransferNotificationsViewModel.OnSwitchTransfersStart", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void OnSwitchTransfersEnd()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {
                // Same order as the start toggle: flip the stored flag, save it, then notify.
                this.TransfersEndEnabled = !App.CurrentUserPrefs.NotifyTransfersEnd;
                App.CurrentUserPrefs.NotifyTransfersEnd = this.TransfersEndEnabled;
                App.SaveCurrentUserPrefs();

                OnPropertyChanged(nameof(TransfersEndEnabled));
            }
            catch(Exception e)
            {
                App.Analytics.LogException("TransferNotificationsViewModel.OnSwitchTransfersEnd", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void OnSwitchTransfersError()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {
                // Flips NotifyTransfersError the same way; the property changes before the save,
                // so a failed save is logged but the switch still shows the new value.
                this.TransfersErrorEnabled = !App.CurrentUserPrefs.NotifyTransfersError;
                App.CurrentUserPrefs.NotifyTransfersError = this.TransfersErrorEnabled;
                App.SaveCurrentUserPrefs();

                OnPropertyChanged(nameof(TransfersErrorEnabled));
            }
            catch(Exception e)
            {
                App.Analytics.LogException("TransferNotificationsViewModel.OnSwitchTransfersError", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void OnSwitchNetworkWaiting()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {
                // Flips NotifyNetworkWaiting with the same flip-save-notify sequence.
                this.NetworkWaitingEnabled = !App.CurrentUserPrefs.NotifyNetworkWaiting;
                App.CurrentUserPrefs.NotifyNetworkWaiting = this.NetworkWaitingEnabled;
                App.SaveCurrentUserPrefs();

                OnPropertyChanged(nameof(NetworkWaitingEnabled));
            }
            catch(Exception e)
            {
                App.Analytics.LogException("TransferNotificationsViewModel.OnSwitchNetworkWaiting", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion Private methods
    }
}
