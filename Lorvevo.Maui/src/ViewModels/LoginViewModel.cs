/*
 * Drives the landing screen shown before sign-in: on each appearance it broadcasts a message
 * telling background sync to stop, and its commands push the login chooser or registration page,
 * open the privacy or terms page modally, or end the process. The IsBusy flag keeps most commands
 * from running twice while a navigation is pending, and the small-screen flag is computed once
 * from the display size.
 */
using System;
using System.Threading.Tasks;
using Lorvevo.Maui.Messages;
using Lorvevo.Views;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Controls;

using Lorvevo.Core.Resources;

using CommunityToolkit.Mvvm.Messaging;

namespace Lorvevo.ViewModels
{
    public partial class LoginViewModel : BaseViewModel
    {
        #region Private attributes

        private bool _isSmallScreen = false;

        #endregion

        #region Public attributes

        public Command LoginCommand { get; private set; }
        public Command RegisterCommand { get; private set; }
        public Command ConditionsTappedCommand { get; private set; }
        public Command PrivacyTappedCommand { get; private set; }
        public Command ValidateCommand { get; private set; }
        public Command CancelCommand { get; private set; }

        public bool IsSmallScreen 
        {
            get => _isSmallScreen;
            set => SetProperty(ref _isSmallScreen, value);
        }

        /// <summary>
        /// Read from the shared string resources on each get, not stored.
        /// </summary>
        public string ConfirmMessage => CommonStrings.confirm_exit;

        #endregion

        public LoginViewModel()
        {
            LoginCommand = new Command(async () => await OnLogin());
            RegisterCommand = new Command(async () => await OnRegister());
            ConditionsTappedCommand = new Command(async () => await OnConditionsTapped());
            PrivacyTappedCommand = new Command(async () => await OnPrivacyTapped());
            // Wraps the synchronous OnValidate directly; the other commands wrap async lambdas.
            ValidateCommand = new Command(OnValidate);
            CancelCommand = new Command(async () => await OnCancel());

            var displayInfo = DeviceDisplay.MainDisplayInfo;
            var height = displayInfo.Height / displayInfo.Density;
            // Screens under 650 device-independent units tall, e.g. 1280 px at density 2.0 giving
            // 640, count as small.
            IsSmallScreen = height < 650;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // Sent on every appearance, so returning to this screen from a later page stops
            // background sync again; recipients registered with the default messenger receive it.
            WeakReferenceMessenger.Default.Send(new BgSyncMessage(BgSyncMessage.BgSyncAction.Stop)); 
        }

        private async Task OnLogin()
        {           
            try
            {
                // Sets IsBusy for the duration of the push; the flag is cleared in finally whether
                // or not navigation succeeds.
                IsBusy = true;

                await Navigation.PushAsync(new LoginChooserPage());
            }
            catch (Exception ex)
            {
                App.Analytics.LogException($"{nameof(LoginViewModel)}.{nameof(OnLogin)}", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnRegister()
        {
            // A tap while another command holds IsBusy is dropped.
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                await Navigation.PushAsync(new RegisterPage());
            }
            catch (Exception ex)
            {
                App.Analytics.LogException($"{nameof(LoginViewModel)}.{nameof(OnRegister)}", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnPrivacyTapped()
        {
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                // Configures the web page's view model with the privacy title and link, then shows
                // it modally with animation.
                var page = new WebPage();
                ((WebViewModel)page.BindingContext).Init(CommonStrings.settings_page_privacy, Links.privacy);
                await Navigation.PushModalAsync(page, true);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException($"{nameof(OnPrivacyTapped)}", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnConditionsTapped()
        {
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                // Same steps as the privacy page, using the terms title and link.
                var page = new WebPage();
                ((WebViewModel)page.BindingContext).Init(CommonStrings.settings_page_terms, Links.terms);
                await Navigation.PushModalAsync(page, true);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException($"{nameof(OnConditionsTapped)}", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void OnValidate()
        {
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                // Ends the process with exit code 0; after a successful exit the finally block
                // below does not run.
                System.Environment.Exit(0);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException($"{nameof(LoginViewModel)}.{nameof(OnValidate)}", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
