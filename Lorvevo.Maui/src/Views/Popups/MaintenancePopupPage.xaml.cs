/*
 * Popup page that loads its XAML content on construction and pads its sides whenever it appears.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Lorvevo.Views.Popups;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MaintenancePopupPage : BasePopupPage
{
    #region Constructors
        
    public MaintenancePopupPage()
    {
        InitializeComponent();
    }

    #endregion

    #region Delegates

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Left and right get 33 units each; top and bottom are zero.
        this.Padding = new Thickness(33, 0, 33, 0);
    }

    #endregion
}
