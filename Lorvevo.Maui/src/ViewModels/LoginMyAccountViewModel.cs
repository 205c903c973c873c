/*
 * Backs an email-and-password sign-in form: the setters keep a login-enabled flag in step with
 * both fields, and each appearance of the page pre-fills the email from stored settings. Login
 * goes through the REST client with no space name; success loads preferences for that email,
 * checks permissions, stops the transfer manager and installs a new main page, while a 401 shows a
 * wrong-credentials toast and other failures a response error. The remaining commands open the
 * forgot-password link, pop the page or show the privacy or terms page modally, each skipping the
 * tap when IsBusy is already set.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Lorvevo.Models;
using Lorvevo.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Devices;
using Lorvevo.Services;
using Microsoft.Maui.Controls;

using Lorvevo.Core.Resources;

namespace Lorvevo.ViewModels
{
    public class LoginMyAccountViewModel : BaseViewModel
    {
        #region Private attributes

        private string _email = null;
        private string _password = null;
        /// <summary>
        /// True only when both email and password are non-empty; kept current by their setters.
        /// </summary>
        private bool _isLoginEnabled = false;
        private bool _isTryingToLogin = false;
        private bool _isSmallScreen = false;

        #endregion

        #region Public attributes

        public Command BackCommand { get; private set; }
        public Command LoginCommand { get; private set; }
        public Command ForgotCommand { get; private set; }
        public Command ConditionsTappedCommand { get; private set; }
        public Command PrivacyTappedCommand { get; private set; }

        public string Email
        {
            get => _email;
            set
            {
                SetProperty(ref _email, value);
                // Evaluated after the value is stored, so it reads the new email; null or empty in
                // either field disables login.
                IsLoginEnabled = !string.IsNullOrEmpty(Password) && !string.IsNullOrEmpty(Email);
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                SetProperty(ref _password, value);
                IsLoginEnabled = !string.IsNullOrEmpty(Password) && !string.IsNullOrEmpty(Email);
            }
        }

        public bool IsLoginEnabled 
        {
            get => _isLoginEnabled;
            set => SetProperty(ref _isLoginEnabled, value);
        }

        public bool IsTryingToLogin 
        {
            get => _isTryingToLogin;
            set => SetProperty(ref _isTryingToLogin, value);
        }

        public bool IsSmallScreen 
        {
            get => _isSmallScreen;
            set => SetProperty(ref _isSmallScreen, value);
        }

        #endregion

        public LoginMyAccountViewModel()
        {
            LoginCommand = new Command(async () => await OnLogin());
            ForgotCommand = new Command(async () => await OnForgot());
            BackCommand = new Command(async () => await OnBack());
            ConditionsTappedCommand = new Command(async () => await OnConditionsTapped());
            PrivacyTappedCommand = new Command(async () => await OnPrivacyTapped());
            
            var displayInfo = DeviceDisplay.MainDisplayInfo;
            var height = displayInfo.Height / displayInfo.Density;
            // The threshold is in device-independent units (height / density); e.g. 1334 px at
            // density 2 gives 667, which is not small.
            IsSmallScreen = height < 650;
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on each appearance and replaces whatever is in the email field with the saved
            // value, or an empty string when none is stored, which also refreshes IsLoginEnabled
            // through the setter.
            Email = App.AppSettings.Get("user_email", "");
        }

        private async Task OnLogin()
        {
            // Checked again here independently of IsLoginEnabled; the method returns before
            // touching any flags.
            if (string.IsNullOrEmpty(Email) || string.IsNullOrEmpty(Password))
                return;
               
            try
            {
                IsBusy = true;
                IsTryingToLogin = true;

                var ct = GetCancellationToken();

                // A null third argument means no space name is sent with this login.
                ResponseResultGeneric<bool> loginRes = await App.RestClient.Login(Email, Password, null, ct);

                // STOPPED
                if (ct.IsCancellationRequested)
                    return;
               
                if (loginRes.Result)
                {
                    // Preferences are keyed by the email used for login.
                    App.CurrentUserPrefs = await App.Database.GetUserPreferences(Email, App.PathSeparator, false);

                    await UtilsMobile.CheckPermissions(true);

                    var nm = App.NotificationManager;

                    App.KillTransferManager();
                    
                    // Setting a new root page drops the login pages from navigation.
                    Microsoft.Maui.Controls.Application.Current.MainPage = new MainPage();
                }
                else if (loginRes.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var toaster = App.Services.GetService<IToaster>();

                    // A return here still goes through finally, so the busy flags reset.
                    if (toaster == null)
                        return;

                    toaster.ShowError(CommonStrings.toast_error_wrong_user_pass);
                }
                else
                {
                    // Any failed result whose status is not 401 is reported through the shared
                    // response-error helper.
                    UtilsMobile.ShowResponseError(loginRes);
                }
            }
            catch (Exception ex)
            {
                App.Analytics.LogException($"{nameof(LoginMyAccountViewModel)}.{nameof(OnLogin)}", ex);
            }
            finally
            {
                // Cleared on every exit path, including the cancellation return.
                IsTryingToLogin = false;
                IsBusy = false;
            }
        }

        private async Task OnForgot()
        {
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                 // Opens the forgot-password link outside the app through the platform launcher; a
                 // failure to launch is only logged.
                 await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(Links.forgot_pass);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException($"{nameof(LoginViewModel)}.{nameof(OnForgot)}", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnBack()
        {
            // Ignores the tap while another command holds IsBusy, so a quick double tap cannot pop
            // twice.
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("LoginMyAccount.OnBack", ex);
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
                // Binds the new page's view model to the privacy title and link before pushing it
                // modally with animation.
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
                // Identical to the privacy flow except for the terms title and link.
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
    }
}
