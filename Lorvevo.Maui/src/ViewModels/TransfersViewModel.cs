using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using Microsoft.Maui;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using FFImageLoading.Maui;
using Mopups.Services;

using Lorvevo.Models;
using Lorvevo.Models.Database;
using Lorvevo.Helpers;
using Lorvevo.Services;
using Lorvevo.Views;

#if ANDROID
using Android.Content;
using Java.IO;
using Lorvevo.Mobile.DB;
#endif

namespace Lorvevo.ViewModels
{
    public partial class TransfersViewModel : BaseViewModel
    {
        private enum TransfersConfirmation { CancelAll, Exit, NoSyncWarning };
        private TransfersConfirmation _confirmationKind = TransfersConfirmation.CancelAll;

        public Command CancelCurrentTransferCommand { get; private set; }
        public Command ResumeCurrentTransfer { get; private set; }
        public Command PauseCurrentTransfer { get; private set; }
        public Command SwitchShowUploadsCommand { get; private set; }
        public Command SwitchShowDownloadsCommand { get; private set; }
        public Command SwitchShowWaitingFilesCommand { get; private set; }
        public Command SwitchShowErrorFilesCommand { get; private set; }
        public Command SwitchShowCancelledFilesCommand { get; private set; }
        public Command SwitchShowFinishedFilesCommand { get; private set; }
        public Command CloseAllCommand { get; private set; }
        public Command HelpCommand { get; private set; }
        public Command CancelCommand { get; private set; }
        public Command ValidateCommand { get; private set; }
        public Command CurrentThumbTapCommand { get; private set; }
        public Command NoWifiCommand { get; private set; }

        private TaskCompletionSource<bool> _tcsRemoveSync;

        public string ConfirmMessage
        {
            get
            {
                if (_confirmationKind == TransfersConfirmation.CancelAll)
                    return Lorvevo.Core.Resources.CommonStrings.confirm_remove_transfers;
                if (_confirmationKind == TransfersConfirmation.Exit)
                    return Lorvevo.Core.Resources.CommonStrings.confirm_exit;
                if (_confirmationKind == TransfersConfirmation.NoSyncWarning)
                    return Lorvevo.Core.Resources.CommonStrings.no_sync_confirm;
                else
                    return "";
            }
        }
        public string Title
        {
            get { return Lorvevo.Core.Resources.CommonStrings.transfer_title; }
        }

        public TransfersViewModel()
        {
            CancelCurrentTransferCommand = new Command(OnCancelCurrentTransfer);
            ResumeCurrentTransfer = new Command(OnResumeCurrentTransfer);
            PauseCurrentTransfer = new Command(OnPauseCurrentTransfer);
            ShowOptionsCommand = new Command(async () => await OnShowOptions());
            CloseAllCommand = new Command(async () => await OnCloseAll());
            HelpCommand = new Command(async () => await OnShowHelp());
            CancelCommand = new Command(async () => await OnCancel());
            ValidateCommand = new Command(async () => await OnValidate());
            CurrentThumbTapCommand = new Command(() => { 
                if (TransferManager.CurrentTransfer != null) 
                {
                    var isUpload = TransferManager.CurrentTransfer.TransferType == Lorvevo.Models.Database.TransferType.Upload;
                    if (isUpload)
                    { 
                    }
                }
            });
            NoWifiCommand = new Command(async () => await OnNoWifiTapped());

            HasOptionsMenu = true;
            InitSections();
        }

        protected override async Task OnCancel()
        {
            try
            {
                if (_confirmationKind == TransfersConfirmation.NoSyncWarning)
                {
                    _tcsRemoveSync?.SetResult(false);
                }

                if (MopupService.Instance.PopupStack.Count > 0)
                    await MopupService.Instance.PopAsync(false);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("TransferViewModel.OnCancel", ex);
            }
        }

        async Task OnNoWifiTapped()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                if (MopupService.Instance.PopupStack.Count > 0)
                    await MopupService.Instance.PopAsync(false);

                if (Microsoft.Maui.Controls.Application.Current.MainPage is TabbedPage tabs)
                {
                    tabs.CurrentPage = tabs.Children.FirstOrDefault(x => x is NavigationPage navPage && navPage.RootPage is MenuPage);

                    var navPage = tabs.CurrentPage as NavigationPage;
                    var subNavPage = new NavigationPage(new AppSettingsPage());
                    await subNavPage.PushAsync(new ConnectionSettingsPage(), false);
                    await navPage.Navigation.PushModalAsync(subNavPage, true);
                }
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("TransferViewModel.OnNoWifiTapped", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task OnShowHelp()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                if (MopupService.Instance.PopupStack.Count > 0)
                    await MopupService.Instance.PopAsync(false);

                var helpPage = new HelpPage();
                (helpPage.BindingContext as HelpViewModel).Init("upload_big_white.png", "upload_big.png", Lorvevo.Core.Resources.CommonStrings.help_title_transfers, Lorvevo.Core.Resources.CommonStrings.help_text_transfers);
                await Navigation.PushModalAsync(new NavigationPage(helpPage));

                App.Analytics.LogEvent("Help", new System.Collections.Generic.Dictionary<string, string>
                {
                    { "page", "Transfers" }
                });
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("TransferViewModel.OnShowHelp", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task OnShowOptions()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                await ShowMenu(new Lorvevo.Views.Popups.TransfersOptionsPage());
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("TransferViewModel.OnShowOptions", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task OnCloseAll()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                _confirmationKind = TransfersConfirmation.CancelAll;
                var page = new Lorvevo.Views.Popups.ConfirmPopupPage(false);
                page.BindingContext = this;
                await MopupService.Instance.PushAsync(page, true);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("TransferViewModel.OnCloseAll", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task<bool> AskRemoveSyncWarning()
        {
            if (IsBusy)
                return false;
            if (IsGuestSession)
                return false;
            IsBusy = true;
            try
            {
                _tcsRemoveSync = new TaskCompletionSource<bool>();

                _confirmationKind = TransfersConfirmation.NoSyncWarning;
                var page = new Lorvevo.Views.Popups.ConfirmPopupPage(true);
                page.BindingContext = this;
                page.Unloaded += ConfirmPage_Unloaded;
                await MopupService.Instance.PushAsync(page, true);

                return await _tcsRemoveSync.Task;
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("TransferViewModel.AskRemoveSyncWarning", ex);
                return false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void ConfirmPage_Unloaded(object sender, EventArgs e)
        {
            ((Lorvevo.Views.Popups.ConfirmPopupPage)sender).Unloaded -= ConfirmPage_Unloaded;

            if (_tcsRemoveSync != null && !_tcsRemoveSync.Task.IsCompleted)
            {
                _tcsRemoveSync.SetResult(false);
            }
        }

        private void OnPauseCurrentTransfer()
        {
            App.TransferManager.PauseCurrentTransfer();
        }

        private void OnResumeCurrentTransfer()
        {
            App.TransferManager.ResumeCurrentTransfer();
        }

        public TransferManager TransferManager
        {
            get { return App.TransferManager; }
        }
    }
}
