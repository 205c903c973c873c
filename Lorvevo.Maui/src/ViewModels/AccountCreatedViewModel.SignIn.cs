/*
 * Signs in with the email and password of the account just created. On success it loads that
 * account's preferences, asks for gallery access and replaces the main page.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Lorvevo.Core.Resources;
using Lorvevo.Models;
using Lorvevo.Services;
using Lorvevo.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace Lorvevo.ViewModels
{
	public partial class AccountCreatedViewModel
	{
		/// <summary>
		/// Connexion au compte qui vient d'être créé, puis page principale
		/// </summary>
		private async Task OnSignIn()
		{
			if (IsBusy)
			{
				return;
			}

			IsBusy = true;
			IsSigningIn = true;

			try
			{
				var ct = GetCancellationToken();
				ResponseResultGeneric<bool> loginRes = await App.RestClient.Login(Email, _password, null, ct);
				// A cancelled page token ends the attempt silently, while finally still clears
				// both busy flags.
				if (ct.IsCancellationRequested)
				{
					return;
				}

				if (loginRes.Result)
				{
					App.CurrentUserPrefs = await App.Database.GetUserPreferences(Email, App.PathSeparator, false);
					await UtilsMobile.CheckPermissions(true);
					var nm = App.NotificationManager;
					App.KillTransferManager();
					Application.Current.MainPage = new MainPage();
				}
				else if (loginRes.StatusCode == HttpStatusCode.Unauthorized)
				{
					// A 401 means wrong credentials, so it gets its own message instead of the
					// generic response error.
					App.Services.GetService<IToaster>()?.ShowError(CommonStrings.toast_error_wrong_user_pass);
				}
				else
				{
					UtilsMobile.ShowResponseError(loginRes);
				}
			}
			catch (Exception ex)
			{
				// Exceptions are only logged, and the user sees no toast.
				App.Analytics.LogException("AccountCreatedViewModel.OnSignIn", ex);
			}
			finally
			{
				IsSigningIn = false;
				IsBusy = false;
			}
		}
	}
}
