/*
 * Page variant that lets content reach under the iOS status bar by clearing padding on iOS and
 * disabling the safe area the base constructor enabled.
 */
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Microsoft.Maui.Devices;

namespace Lorvevo.Views.Base
{
	public class NoStatusBarPage : BaseContentPage
	{
		public NoStatusBarPage()
		{
			if (DeviceInfo.Platform == DevicePlatform.iOS)
      {
        this.Padding = new Microsoft.Maui.Thickness(0, 0, 0, 0);
			}

      On<iOS>().SetUseSafeArea(false);
    }
  }
}
