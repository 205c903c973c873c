/*
 * Backs the screen shown after an account is created. Init is meant to be called before display
 * with the space name, email and password; the first two are bindable and the password is kept in
 * a private field. The constructor measures the main display once to flag small screens for the
 * layout. Back navigation pops the page from the regular navigation stack under an IsBusy guard
 * and logs failures instead of throwing.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Plugin.Maui.Audio;
using Lorvevo.Models;
using Lorvevo.Models.Database;
using System;
using System.Threading.Tasks;

namespace Lorvevo.ViewModels
{
	public partial class AccountCreatedViewModel : BaseViewModel
	{
		private bool _isSmallScreen = false, _isSigningIn = false;
		private string _spaceName, _email, _password;

		public Command BackCommand { get; private set; }

		public Command SignInCommand { get; private set; }

    public bool IsSmallScreen
    {
      get { return _isSmallScreen; }
			set { SetProperty(ref _isSmallScreen, value, nameof(IsSmallScreen)); }
		}

    public bool IsSigningIn
    {
      get { return _isSigningIn; }
			set { SetProperty(ref _isSigningIn, value, nameof(IsSigningIn)); }
		}

    public string SpaceName
    {
      get { return _spaceName; }
			set { SetProperty(ref _spaceName, value, nameof(SpaceName)); }
		}

    public string Email
    {
      get { return _email; }
			set { SetProperty(ref _email, value, nameof(Email)); }
		}

		public AccountCreatedViewModel() : base()
		{
      BackCommand = new Command(async () => await OnBack());
      SignInCommand = new Command(async () => await OnSignIn());

      DisplayInfo d = DeviceDisplay.MainDisplayInfo;
      // Dividing pixels by density gives device-independent height. For example, 1136 px at
      // density 2 is 568, which is below 650, so the screen counts as small; 1334 px at density 2
      // is 667, so it does not.
      var screenHeight = d.Height / d.Density;
			IsSmallScreen = screenHeight < 650;
		}

    public void Init(string spaceName, string email, string password)
    {
      SpaceName = spaceName;
      Email = email;
      _password = password;
    }

    /// <summary>
    /// Go back to the previous page.
    /// </summary>
    private async Task OnBack()
		{
			// Ignores the press while a previous back navigation is still in progress.
			if (IsBusy)
			{
				return;
			}

			IsBusy = true;

			try
			{
        await Navigation.PopAsync();
			}
			catch (Exception ex)
			{
				App.Analytics.LogException("AccountCreatedViewModel.OnBack", ex);
			}
			finally
			{
				IsBusy = false;
			}
		}
	}
}
