/*
 * Sets up the contacts import page so its content is padded by the device's bottom safe-area
 * inset, with iOS's own safe-area layout turned off.
 */
using Lorvevo.ViewModels;
using Lorvevo.Views.Base;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;

namespace Lorvevo.Views;

public partial class ImportContactsPage : BaseContentPage
{
    public ImportContactsPage()
    {
        InitializeComponent();
        // Only the bottom edge takes the inset; top and sides stay zero.
        Padding = new Thickness(0, 0, 0, UtilsMobile.SafeAreaInsets.Bottom);
#pragma warning disable CS0618 // Le type ou le membre est obsolète, maj requise voir la doc : https://github.com/dotnet/maui/wiki/SafeArea
        // With iOS safe-area handling off, the manual bottom padding above is what keeps content
        // clear of the bottom inset.
        On<iOS>().SetUseSafeArea(false);
#pragma warning restore CS0618 // Le type ou le membre est obsolète, maj requise voir la doc : https://github.com/dotnet/maui/wiki/SafeArea
    }
}
