/*
 * Drives the sign-up form: the email, password, confirmation and terms setters each recompute
 * IsSignUpEnabled, and OnSignUp validates the input locally, maps the UI language to a supported
 * code, calls App.RestClient.RegisterUser and on success pushes AccountCreatedPage with the new
 * account details. The subscribe switch does not gate sign-up; its value is only passed to the
 * server. IsBusy blocks overlapping back and sign-up actions, and IsSigningUp marks the running
 * request for the view.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Lorvevo.Services;
using Lorvevo.Views;
using Lorvevo.Models;
using Lorvevo.Models.Auth;
using System.Net;

namespace Lorvevo.ViewModels
{
	public class RegisterViewModel : BaseViewModel
	{
		public Command BackCommand { get; private set; }
		public Command SignUpCommand { get; private set; }
		public Command SwitchAcceptTermsCommand { get; private set; }
		public Command SwitchSubscribeCommand { get; private set; }

		private bool _isSmallScreen;
		public bool IsSmallScreen
		{
			get => _isSmallScreen;
			set => SetProperty(ref _isSmallScreen, value);
		}

		private string _email;
		public string Email
		{
			get => _email;
			set
			{
				SetProperty(ref _email, value);
				CheckSignUpEnabled();
			}
		}

		private string _password;
		public string Password
		{
			get => _password;
			set
			{
				SetProperty(ref _password, value);
				CheckSignUpEnabled();
			}
		}

		private string _passwordConfirm;
		public string PasswordConfirm
		{
			get => _passwordConfirm;
			set
			{
				SetProperty(ref _passwordConfirm, value);
				CheckSignUpEnabled();
			}
		}

		private bool _subscribeEnabled;
		public bool SubscribeEnabled
		{
			get => _subscribeEnabled;
			set => SetProperty(ref _subscribeEnabled, value);
		}

		private bool _acceptTermsEnabled;
		public bool AcceptTermsEnabled
		{
			get => _acceptTermsEnabled;
			set
			{
				SetProperty(ref _acceptTermsEnabled, value);
				CheckSignUpEnabled();
			}
		}

		private bool _isSignUpEnabled;
		public bool IsSignUpEnabled
		{
			get => _isSignUpEnabled;
			set => SetProperty(ref _isSignUpEnabled, value);
		}

		private bool _isSigningUp;
		public bool IsSigningUp
		{
			get => _isSigningUp;
			set => SetProperty(ref _isSigningUp, value);
		}

		public RegisterViewModel()
		{
			BackCommand = new Command(async () => await OnBack());
			SignUpCommand = new Command(async () => await OnSignUp());
			SwitchAcceptTermsCommand = new Command(OnSwitchAcceptTerms);
			SwitchSubscribeCommand = new Command(OnSwitchSubscribe);

			var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
			// Pixels divided by density give device-independent height: 1334 px at density 2 is
			// 667, which is not small; 1136 px at density 2 is 568, below 650, so it counts as
			// small.
			var height = mainDisplayInfo.Height / mainDisplayInfo.Density;
			IsSmallScreen = height < 650;
		}

		async Task OnBack()
		{
			if (IsBusy) return;
			IsBusy = true;

			try
			{
				await Navigation.PopAsync();
			}
			catch (Exception exception)
			{
				App.Analytics.LogException($"{nameof(RegisterViewModel)}.{nameof(OnBack)}", exception);

			}
			finally
			{
				IsBusy = false;
			}
		}

		async Task OnSignUp()
		{
			if (IsBusy) return;
			IsBusy = true;
			IsSigningUp = true;
			try
			{
				// Each local check shows a toast and returns before any network call, and the
				// finally block still clears IsSigningUp and IsBusy. If no IToaster is registered,
				// the check fails silently.
				if (!Utils.IsValidEmail(Email))
				{
					IToaster? toaster = App.Services.GetService<IToaster>();
					if (toaster is null) return;
					toaster.ShowError(Core.Resources.Errors.error_82);
					return;
				}
				if (!Password.Equals(PasswordConfirm))
				{
					IToaster? toaster = App.Services.GetService<IToaster>();
					if (toaster is null) return;
					toaster.ShowError(Core.Resources.CommonStrings.register_password_mismatch);
					return;
				}
				if (Connectivity.NetworkAccess != NetworkAccess.Internet)
				{
					IToaster? toaster = App.Services.GetService<IToaster>();
					if (toaster is null) return;
					toaster.ShowError(Core.Resources.CommonStrings.toast_error_check_internet);
					return;
				}

				// Only Spanish, French, German and Italian pass through; any other language, for
				// example "pt", is sent as "en".
				string userCulture = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
				if (!userCulture.Equals("es")
					&& !userCulture.Equals("fr")
					&& !userCulture.Equals("de")
					&& !userCulture.Equals("it"))
				{
					userCulture = "en";
				}

				var ct = GetCancellationToken();
				ResponseResultGeneric<RegisterResponse> response = await App.RestClient.RegisterUser(Email, Password, SubscribeEnabled, userCulture, ct);
				// If the token was cancelled during the call, the result is dropped without
				// navigating or showing an error.
				if (ct.IsCancellationRequested) return;
				// Success needs both 201 Created and a result body; any other status, or a 201
				// without a body, goes to ShowResponseError.
				if (response.StatusCode == HttpStatusCode.Created && response.Result is not null)
				{
					// The new page's view model receives the space name from the response together
					// with the entered email and password.
					AccountCreatedPage page = new AccountCreatedPage();
					((AccountCreatedViewModel)page.BindingContext).Init(response.Result.SpaceName, Email, Password);
					await Navigation.PushAsync(page);
				}
				else
				{
					UtilsMobile.ShowResponseError<RegisterResponse>(response);
				}
			}
			catch (Exception exception)
			{
				App.Analytics.LogException($"{nameof(RegisterViewModel)}.{nameof(OnSignUp)}", exception);
			}
			finally
			{
				IsSigningUp = false;
				IsBusy = false;
			}
		}
		private void CheckSignUpEnabled()
		{
			// Enabled only when all three text fields are non-empty and the terms switch is on;
			// SubscribeEnabled plays no part.
			IsSignUpEnabled = !string.IsNullOrEmpty(Password) && !string.IsNullOrEmpty(PasswordConfirm) && !string.IsNullOrEmpty(Email) && AcceptTermsEnabled;
		}

		void OnSwitchAcceptTerms()
		{
			AcceptTermsEnabled = !AcceptTermsEnabled;
		}

		void OnSwitchSubscribe()
		{
			SubscribeEnabled = !SubscribeEnabled;
		}
	}
}
