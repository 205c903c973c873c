/*
 * Builds the help page so that, on iOS, only the bottom safe-area inset is applied, as manual
 * padding.
 */
using Lorvevo.Core.Resources;
using Lorvevo.ViewModels;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Microsoft.Maui.Devices;

namespace Lorvevo.Views;

using Base;

public partial class HelpPage : BaseContentPage
{
    public HelpPage()
    {
        InitializeComponent();

        if (DeviceInfo.Platform == DevicePlatform.iOS)
            Padding = new Thickness(0, 0, 0, UtilsMobile.SafeAreaInsets.Bottom);

        // Turning off the automatic safe area leaves the bottom padding set above as the page's
        // only inset.
        On<iOS>().SetUseSafeArea(false);
    }
}
