/*
 * Popup page that reapplies side padding whenever it appears.
 */
namespace Lorvevo.Views.Popups;

public partial class InfoPopupPage : BasePopupPage
{
	public InfoPopupPage()
	{
		InitializeComponent();
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
		// Order is left, top, right, bottom.
		Padding = new(33, 0, 33, 0);
	}
}
