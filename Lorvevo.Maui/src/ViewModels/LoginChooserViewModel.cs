/*
 * Backs a screen that offers two sign-in routes, an existing account and an invitation, each
 * pushed onto the navigation stack. Its terms and privacy links open modally in a web page. The
 * constructor creates the commands and decides once, from the main display size, whether the
 * small-screen layout flag is set. Every handler ignores taps while IsBusy is set, clears IsBusy
 * in finally, and logs exceptions instead of throwing.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Lorvevo.Views;
using Lorvevo.Core.Resources;

namespace Lorvevo.ViewModels
{
    public class LoginChooserViewModel : BaseViewModel
    {
        #region Private vars and properties

        /// <summary>
        /// Computed once in the constructor; it is not updated if the display or orientation
        /// changes later.
        /// </summary>
        private bool _isSmallScreen;

        #endregion

        #region Commands

        public Command MyAccountCommand { get; private set; }
        public Command InvitationCommand { get; private set; }
        public Command ConditionsTappedCommand { get; private set; }
        public Command PrivacyTappedCommand { get; private set; }
        public Command BackCommand { get; private set; }

        #endregion

        #region Public properties

        public bool IsSmallScreen
        {
            get => _isSmallScreen;
            set => SetProperty(ref _isSmallScreen, value);
        }

        #endregion

        #region Constructor

        public LoginChooserViewModel()
        {
            MyAccountCommand = new Command(async () => await OnMyAccount());
            InvitationCommand = new Command(async () => await OnInvitation());
            ConditionsTappedCommand = new Command(async () => await OnConditionsTapped());
            PrivacyTappedCommand = new Command(async () => await OnPrivacyTapped());
            BackCommand = new Command(async () => await OnBack());

            // Height is in pixels, so dividing by density gives device-independent units: 2400 /
            // 3.0 = 800 is not small, while 1280 / 2.0 = 640 is below 650 and counts as small.
            // Height follows the current orientation, so in landscape the shorter side is tested.
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            var displayHeight = mainDisplayInfo.Height / mainDisplayInfo.Density;
            IsSmallScreen = displayHeight < 650;
        }

        #endregion

        #region Private methods

        private async Task OnBack()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                // Non-modal pop, matching the non-modal pushes used for the two sign-in routes.
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("LoginChooser.OnBack", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnMyAccount()
        {
            if (IsBusy)
            {
                return;
            }

            // IsBusy is set inside try here, unlike in OnBack, but the guard and the finally block
            // make the effect the same.
            try
            {
                IsBusy = true;
                await Navigation.PushAsync(new LoginMyAccountPage());
            }
            catch (Exception ex)
            {
                App.Analytics.LogException(nameof(LoginViewModel) + "." + nameof(OnMyAccount), ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnInvitation()
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                IsBusy = true;
                await Navigation.PushAsync(new LoginInvitationPage());
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("OnInvitation", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnConditionsTapped()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                // WebViewModel.Init receives the localized title, the link and a flag. This page
                // is pushed modally, unlike the sign-in pages.
                var destinationPage = new WebPage();
                ((WebViewModel)destinationPage.BindingContext).Init(CommonStrings.settings_page_terms, Links.terms, true);
                await Navigation.PushModalAsync(destinationPage);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("OnConditionsTapped", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnPrivacyTapped()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                // Same flow as OnConditionsTapped, with the privacy title and link.
                var destinationPage = new WebPage();
                ((WebViewModel)destinationPage.BindingContext).Init(CommonStrings.settings_page_privacy, Links.privacy, true);
                await Navigation.PushModalAsync(destinationPage);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("OnPrivacyTapped", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion
    }
}
