using System;
using Lorvevo.Views;
using Microsoft.Maui.Controls;

namespace Lorvevo.ViewModels
{
	public partial class OnBoardingViewModel
	{
		/// <summary>
		/// "Got it" : revoir la présentation la referme, sinon on passe à la connexion
		/// </summary>
		private async void OnGotIt()
		{
			if (IsBusy) return;
			IsBusy = true;
			try
			{
				// In presentation mode the modal is popped. Otherwise the login page becomes the
				// new root, which drops the whole onboarding stack.
				if (PresentationMode)
					await Navigation.PopModalAsync();
				else
					Application.Current.MainPage = new NavigationPage(new LoginPage());
			}
			catch (Exception ex)
			{
				App.Analytics.LogException("OnBoardingViewModel.OnGotIt", ex);
			}
			finally
			{
				IsBusy = false;
			}
		}
	}
}
