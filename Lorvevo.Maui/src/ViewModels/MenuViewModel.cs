/*
 * Backs the side menu: it loads the signed-in user's email, name, cover and avatar images, and
 * storage figures. It also handles taps that open account and subscription web pages, push the
 * contact, about and settings pages, log out, or end the process. OnAppearing drives Init, which
 * reads stored settings, starts the user-info, subscription and storage requests together, and
 * fills the bound properties. Init sets Initialized only when every step succeeds or the session
 * is a guest one. Tap handlers share the inherited IsBusy flag, so a tap made while another
 * handler runs is ignored. Derived properties are re-announced from the setters of the values they
 * read.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lorvevo.Core.Resources;
using Lorvevo.Models;
using Lorvevo.Models.Rest;
using Lorvevo.Services;
using Lorvevo.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Page = Microsoft.Maui.Controls.Page;

namespace Lorvevo.ViewModels
{
    public partial class MenuViewModel : BaseViewModel
    {
        /// <summary>
        /// Guards against overlapping Init runs: it is set when Init starts and cleared in its
        /// finally, and OnAppearing also checks it before calling Init.
        /// </summary>
        private bool _initializing;
        /// <summary>
        /// Holds the subscription disk space divided by 1024, and zero marks the account unlimited
        /// in Init. It is a plain field with no change notification, so SpaceUsedText and
        /// PercentageUsed only pick up a new value when SpaceUsed is set afterwards, which is the
        /// order Init follows.
        /// </summary>
        private double _totalSpace;
        private string _fullName;
        private string _email;
        private string _spaceName;
        private ImageSource _coverSource;
        private ImageSource _avatarSource;
        private double _spaceUsed;
        private bool _initialized;
        private bool _showGetMore;
        private bool _unlimitedAccount;

        public Command MyAccountCommand { get; set; }
        public Command MySubscriptionsCommand { get; set; }
        public Command SettingsCommand { get; set; }
        public Command LogoutCommand { get; set; }
        public Command ValidateCommand { get; private set; }
        public Command CancelCommand { get; private set; }
        public Command AboutCommand { get; private set; }
        public Command GetMoreCommand { get; private set; }
        public Command ContactUsCommand { get; private set; }

        /// <summary>
        /// Reads Initialized, so the Initialized setter raises the change for this property.
        /// </summary>
        public bool ShowStorageInfo => Initialized && !IsGuestSession;

        /// <summary>
        /// Does not depend on Initialized, but it is still re-announced from that setter.
        /// </summary>
        public bool ShowSubscription => !IsGuestSession && DeviceInfo.Platform == DevicePlatform.Android;

        public string FullName
        {
            get => _fullName;
            set => SetProperty(ref _fullName, value);
        }

        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        public string SpaceName
        {
            get => _spaceName;
            set => SetProperty(ref _spaceName, value);
        }

        public ImageSource CoverSource
        {
            get => _coverSource;
            set
            {
                // A new URI source is skipped when its AbsolutePath matches the current one, so a
                // repeated Init with the same image raises no PropertyChanged. AbsolutePath
                // excludes the query string, so URIs that differ only after '?' also count as
                // equal.
                if (_coverSource is UriImageSource u1 && value is UriImageSource u2 &&
                    u1.Uri.AbsolutePath.Equals(u2.Uri.AbsolutePath))
                {
                    return;
                }

                SetProperty(ref _coverSource, value);
            }
        }

        public ImageSource AvatarSource
		{
            get => _avatarSource;
        set
        {
                // Uses the same path-only comparison as CoverSource, which ignores the
                // "?default=2" query that Init appends.
                if (_avatarSource is UriImageSource u1 && value is UriImageSource u2 &&
                    u1.Uri.AbsolutePath.Equals(u2.Uri.AbsolutePath))
            {
                return;
                }

                SetProperty(ref _avatarSource, value);
            }
        }

        public double SpaceUsed
        {
            get => _spaceUsed;
            set
        {
                // Both text and ratio are computed from SpaceUsed, so they are re-announced on
                // every set, even when the value is unchanged.
                SetProperty(ref _spaceUsed, value);
                OnPropertyChanged(nameof(SpaceUsedText));
                OnPropertyChanged(nameof(PercentageUsed));
            }
        }

        public bool Initialized
        {
            get => _initialized;
            set
            {
                // Raises the two visibility flags as well, because bindings on them would not
                // otherwise re-read after Init finishes.
                SetProperty(ref _initialized, value);
                OnPropertyChanged(nameof(ShowStorageInfo));
                OnPropertyChanged(nameof(ShowSubscription));
        }
    }

        public bool ShowGetMore
        {
            get => _showGetMore;
            set => SetProperty(ref _showGetMore, value);
        }

        public bool UnlimitedAccount
        {
            get => _unlimitedAccount;
            set => SetProperty(ref _unlimitedAccount, value);
        }

        public string SpaceUsedText
        {
            get
            {
                // Builds the used figure, the gigabytes label and the "of" word. For example, with
                // SpaceUsed 12 and a limited total of 100, the "0.#" format yields "12", the
                // gigabytes label, " ", the "of" word and " 100" followed by the gigabytes label.
                string s = SpaceUsed.ToString("0.#")
                           + CommonStrings.gigabytes
                           + " " + CommonStrings.of;

                if (UnlimitedAccount)
                {
                    s += " " + CommonStrings.media_unlimited_storage;
                }
                else
                {
                    s += " " + _totalSpace.ToString("0.#") + CommonStrings.gigabytes;
                }

                return s;
            }
        }

        /// <summary>
        /// Gives a fraction rather than a percent: 25 used of 100 gives 0.25.
        /// </summary>
        public double PercentageUsed => SpaceUsed / _totalSpace;

        public string ConfirmMessage => CommonStrings.confirm_exit;

        /// <summary>
        /// Runs as async void, so every failure must be caught here. Init is skipped while an
        /// earlier run is still in progress.
        /// </summary>
        public override async void OnAppearing()
    {
            base.OnAppearing();

            try
            {
                if (!_initializing)
                {
                    await Init();

                    // Init leaves Initialized false whenever it returned early or threw. Once a
                    // run has succeeded the flag stays true, so later failed refreshes show no
                    // toast.
                    if (!Initialized)
                    {
                        // The toast is only shown when an IToaster is registered in the service
                        // provider; otherwise the method returns silently.
                        var toaster = App.Services.GetService<IToaster>();

                        if (toaster is null)
                        {
                            return;
                        }

                        toaster.ShowError(CommonStrings.toast_error_something_wrong);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("MenuViewModel.OnAppearing", ex);
            }
        }

        private async Task OnMyAccountTapped()
        {
            // Every tap handler follows this pattern: it ignores the tap while busy, sets IsBusy,
            // logs any exception and clears IsBusy in finally.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {
                // The stored session id, or an empty string if none is stored, is appended to the
                // query string, and the page opens outside the app through Launcher.
                string sessionId = App.AppSettings.Get("session_id", "");

                string url = "https://account.photoshare.example/v2/profile?sessionid=" + sessionId;

                await Launcher.OpenAsync(url);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("OnMyAccountTapped", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnContactUsTapped()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {
                // The page's BindingContext is cast to ContactUsViewModel, and a different type
                // throws InvalidCastException, which is caught below. IsModal is false because the
                // page is pushed onto the current stack rather than shown modally.
                ContactUsPage contactUsPage = new();
                ((ContactUsViewModel)contactUsPage.BindingContext).HelpContext = "Menu";
                ((ContactUsViewModel)contactUsPage.BindingContext).IsModal = false;
                await Navigation.PushAsync(contactUsPage);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("OnContactUsTapped", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnMySubscriptionsTapped()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {
                string sessionId = App.AppSettings.Get("session_id", "");

                string url = "https://www.photoshare.example/user-subscription.php?sessionid=" + sessionId;

                await Launcher.OpenAsync(url);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("OnMySubscriptionsTapped", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnAboutTapped()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {
                var aboutPage = new AboutPage();
                // The about page is wrapped in a NavigationPage, so the modal gets its own
                // navigation stack and bar.
                await Navigation.PushModalAsync(new NavigationPage(aboutPage));
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("OnAboutTapped", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnSettingsTapped()
    {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {
                var settingsPage = new AppSettingsPage();
                // The settings page is shown modally with its own NavigationPage, the same way as
                // the about page.
                await Navigation.PushModalAsync(new NavigationPage(settingsPage));
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("OnSettingsTapped", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void OnLogoutTapped()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {
                // This call is synchronous, so IsBusy is cleared as soon as App.Logout returns.
                App.Logout();
            }
            catch (Exception e)
            {
                App.Analytics.LogException("MenuViewModel.OnLogoutTapped", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task Init()
        {
            if (_initializing)
            {
                return;
            }

            _initializing = true;

            try
            {
                // The token comes from the base class and is checked only once, after all three
                // requests have completed.
                CancellationToken ct = GetCancellationToken();

                // Email is filled for guest sessions too; guests skip the remote calls and go
                // straight to Initialized.
                Email = App.AppSettings.Get("user_email", "");

                if (!IsGuestSession)
                {
                    SpaceName = CommonStrings.menu_page_space + " " + App.AppSettings.Get("space_name", "");

                    // All three requests start before any await, so they run concurrently. If an
                    // awaited task throws, Init stops at the catch and the remaining results are
                    // discarded.
                    Task<UserInfoResponse> taskUserInfo = App.GetUserInfo(ct);
                    Task<ResponseResultGeneric<SubscriptionResponse>> taskSubscription = App.RestClient.GetSubscription(ct);
                    Task<ResponseResultGeneric<StorageResponse>> taskStorage = App.RestClient.GetStorage(ct);

                    UserInfoResponse userInfo = await taskUserInfo;
                    ResponseResultGeneric<SubscriptionResponse> subscriptionResponse = await taskSubscription;
                    ResponseResultGeneric<StorageResponse> storageResponse = await taskStorage;

                    if (ct.IsCancellationRequested)
                    {
                        return;
                    }

                    if (userInfo is not null)
                    {
                        string name = string.Empty;

                        if (!string.IsNullOrEmpty(userInfo.FirstName))
                        {
                            name = userInfo.FirstName.Trim() + " ";
                        }

                        if (!string.IsNullOrEmpty(userInfo.LastName))
                        {
                            name += userInfo.LastName.Trim();
                        }

                        FullName = name.Trim();
                        // Covers and Covers.Medium are used without checks, so a missing or
                        // malformed cover URL throws here and ends Init through the catch.
                        CoverSource = ImageSource.FromUri(new Uri(userInfo.Covers.Medium));

                        if (!string.IsNullOrEmpty(userInfo.Avatars?.Default))
                        {
                            AvatarSource = ImageSource.FromUri(new Uri(userInfo.Avatars.Default + "?default=2"));
                        }
                        else
                        {
                            AvatarSource = null;
                        }
                    }
                    else
                    {
                        return;
                    }

                    // Each failed response returns early, which leaves Initialized false and the
                    // earlier fields already updated.
                    if (subscriptionResponse?.Result is not null && subscriptionResponse.StatusCode == HttpStatusCode.OK)
                    {
                        // For example, a DiskSpace of 102400 gives 100. A total of 0, like an
                        // Unlimited storage type, makes the account unlimited, and "Get more"
                        // appears only on Android for limited accounts.
                        _totalSpace = (double)subscriptionResponse.Result.DiskSpace / 1024;
                        UnlimitedAccount = subscriptionResponse.Result.StorageType ==
                                           StorageType.Unlimited || _totalSpace == 0;
                        ShowGetMore = DeviceInfo.Platform == DevicePlatform.Android && !UnlimitedAccount;
                    }
                    else
                    {
                        return;
                    }

                    if (storageResponse?.Result is not null && storageResponse.StatusCode == HttpStatusCode.OK)
                    {
                        // Divides three times by 1024, so 5368709120 gives 5. It is set after
                        // _totalSpace so that the text and ratio notifications use the new total.
                        SpaceUsed = (double)storageResponse.Result.TotalSpaceUsed / 1024 / 1024 / 1024;
                    }
                    else
                    {
                        return;
                    }
                }

                // Reached only when every remote step succeeded, or directly for a guest session.
                Initialized = true;
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("MenuViewModel.Init", ex);
            }
            finally
            {
                // Cleared in finally so that a thrown or early-returning run still allows a later
                // OnAppearing to retry.
                _initializing = false;
            }
        }

        private void OnValidate()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            try
            {
                // Ends the process with exit code 0.
                Environment.Exit(0);
            }
            catch (Exception e)
            {
                App.Analytics.LogException("MenuViewModel.OnValidate", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Does nothing beyond delegating to OnValidate, so the busy check and the exit logic live
        /// in one place.
        /// </summary>
        private void OnValidateRequested()
        {
            OnValidate();
        }
    }
}
