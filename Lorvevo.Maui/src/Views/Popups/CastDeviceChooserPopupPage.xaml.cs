/*
 * Popup page that loads its compiled XAML layout and sets side padding every time it appears.
 */
using Lorvevo.Core.Resources;

using Mopups.Pages;


namespace Lorvevo.Views.Popups;

  [XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CastDeviceChooserPopupPage : BasePopupPage
{
  public CastDeviceChooserPopupPage()
  {
    InitializeComponent();
  }

  protected override void OnAppearing()
  {
    base.OnAppearing();
    // Thickness takes left, top, right, bottom, so only the left and right sides get 33.
    Padding = new Thickness(33, 0, 33, 0);
  }
}
