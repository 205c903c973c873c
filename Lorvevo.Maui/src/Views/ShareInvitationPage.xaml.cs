/*
 * Builds the share-invitation page and, on iOS, pads its bottom by the device's safe-area inset
 * itself.
 */
using Lorvevo.Behaviors;
using Lorvevo.Core.Resources;
using Lorvevo.ViewModels;
using Lorvevo.Views.CustomViews;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Mopups.Pages;

namespace Lorvevo.Views;

public partial class ShareInvitationPage : Base.BaseContentPage
{
	public ShareInvitationPage()
	{
		this.InitializeComponent();
		if (DeviceInfo.Platform == DevicePlatform.iOS)
		{
			Padding = new Thickness(0, 0, 0, UtilsMobile.SafeAreaInsets.Bottom);
        }
        // With the iOS safe area turned off, the manual bottom padding set above is what keeps
        // content clear of that inset.
        On<iOS>().SetUseSafeArea(false);
    }
}
