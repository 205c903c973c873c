/*
 * Backs the About screen with an upper-cased localized title, a release line built from the app's
 * version and build strings, and a command that closes the modal page.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Lorvevo.Core.Resources;

namespace Lorvevo.ViewModels
{
	public class AboutViewModel : BaseViewModel
	{
    public Command BackCommand { get; private set; }

    /// <summary>
    /// Title.
    /// </summary>
    public string Title
    {
      get { return CommonStrings.about_lorvevo.ToUpper(); }
    }

    /// <summary>
    /// Text for version.
    /// </summary>
    public string VersionText
    {
      // Produces the localized release word followed by version and build in parentheses, for
      // example "release 2.1 (45)".
      get { return $"{CommonStrings.release} {AppInfo.VersionString} ({AppInfo.BuildString})"; }
    }

    public AboutViewModel() : base()
		{
			BackCommand = new Command(async () => await OnBack());
		}

    /// <summary>
    /// Go back to the previous page.
    /// </summary>
    private async Task OnBack()
		{
			// IsBusy stops re-entry, so a second tap while the pop is running does nothing;
			// finally clears it even after a logged failure.
			if (IsBusy)
			{
				return;
			}

			IsBusy = true;

			try
			{
        await Navigation.PopModalAsync();
			}
			catch (Exception ex)
			{
				App.Analytics.LogException("AboutViewModel.OnBack", ex);
			}
			finally
			{
				IsBusy = false;
			}
		}
	}
}
