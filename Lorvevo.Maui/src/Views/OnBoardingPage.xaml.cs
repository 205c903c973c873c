#region Using Directives

using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.Messaging;
using Lorvevo.Maui.Messages;
using Lorvevo.ViewModels;
using Lorvevo.Views.Base;
using Microsoft.Maui.Controls.PlatformConfiguration;

#endregion

namespace Lorvevo.Views;

public partial class OnBoardingPage : BaseContentPage
{
    public OnBoardingPage()
    {
        NavigationPage.SetHasNavigationBar(this, false);
        InitializeComponent();

        // On iOS the padding is cleared so the page content can reach the screen edges.
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            Padding = new Thickness(0, 0, 0, 0);
        }

        // Turns off iOS safe-area insets for this page, so content can draw under the status bar
        // and home indicator.
        Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<iOS>(), false);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Asks any receiver of this message to make the status bar black while the page is shown.
        WeakReferenceMessenger.Default.Send(new SetStatusColorMessage(SetStatusColorMessage.StatusColor.Black));
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // White is requested only outside dark theme; in dark theme no message is sent, so the
        // previous color stays.
        if (Application.Current.RequestedTheme != AppTheme.Dark)
            WeakReferenceMessenger.Default.Send(new SetStatusColorMessage(SetStatusColorMessage.StatusColor.White));
    }
}
