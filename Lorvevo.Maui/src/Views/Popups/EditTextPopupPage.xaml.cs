/*
 * Builds the page from XAML, then sets side padding whenever it appears.
 */
namespace Lorvevo.Views.Popups;

public partial class EditTextPopupPage : BasePopupPage
{
	public EditTextPopupPage()
	{
		InitializeComponent();
	}

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Left and right 33, top and bottom zero.
        Padding = new Thickness(33, 0, 33, 0);
    }
}
