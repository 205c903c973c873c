/*
 * Confirmation popup that swaps its cancel/validate bar for a yes/no bar when built with yesNo
 * true, and applies horizontal padding each time it appears.
 */
using CommunityToolkit.Mvvm.Input;
using Lorvevo.Core.Resources;
using Lorvevo.Views.CustomViews;

namespace Lorvevo.Views.Popups;
public partial class ConfirmPopupPage : BasePopupPage
{
    public ConfirmPopupPage(bool yesNo = false)
    {
        InitializeComponent();
        if (yesNo)
        {
            CancelValidateBar.IsVisible = false;
            YesNoBar.IsVisible = true;
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Runs after base.OnAppearing, so this 33-unit left and right inset is the last padding
        // set here.
        Padding = new Thickness(33, 0, 33, 0);
    }
}
