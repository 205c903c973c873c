/*
 * Lays out a page that pads its bottom by the device's safe-area inset itself, with iOS's
 * automatic safe-area handling turned off.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Lorvevo.ViewModels;
using Lorvevo.Views.Base;

namespace Lorvevo.Mobile.Views
{
    public partial class DeleteAccountPage : BaseContentPage
    {
        public DeleteAccountPage()
        {
            InitializeComponent();
            // This bottom padding stands in for the iOS safe-area layout disabled below; removing
            // either line changes how close content sits to the bottom edge.
            Padding = new Thickness(0, 0, 0,
                UtilsMobile.SafeAreaInsets.Bottom);

            On<iOS>().SetUseSafeArea(false);
        }
    }
}
