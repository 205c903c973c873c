/*
 * Builds the page from its XAML, then sets side-only padding whenever it appears.
 */
namespace Lorvevo.Views.Popups;


public partial class EditTagsPopupPage : BasePopupPage
{
	public EditTagsPopupPage()
	{
		InitializeComponent();
	}

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Left and right get 33 units each; top and bottom stay zero.
        Padding = new Thickness(33, 0, 33, 0);
    }

}
