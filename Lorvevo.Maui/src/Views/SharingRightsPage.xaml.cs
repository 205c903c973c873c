/*
 * Builds the page and, on iOS, swaps automatic safe-area layout for manual bottom padding.
 */
using Lorvevo.Views.Base;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;

namespace Lorvevo.Views;


public partial class SharingRightsPage : BaseContentPage
{
    public SharingRightsPage()
    {
        InitializeComponent();
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            this.Padding = new Thickness(0, 0, 0, UtilsMobile.SafeAreaInsets.Bottom);
        }
        // With safe area off, only the manual bottom padding keeps content inset.
        On<iOS>().SetUseSafeArea(false);
    }
}
