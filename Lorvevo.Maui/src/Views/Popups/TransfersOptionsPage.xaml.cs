
/*
 * Code-behind for a popup page whose constructor only loads its XAML.
 */
namespace Lorvevo.Views.Popups;

public partial class TransfersOptionsPage : BasePopupPage
{
    public TransfersOptionsPage()
	{
		// Builds the XAML-declared elements; named controls are null before this runs.
		InitializeComponent();
	}
}
