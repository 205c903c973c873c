/*
 * Page that loads its XAML-declared layout during construction.
 */
using Mopups.Pages;

namespace Lorvevo.Views.Popups;

public partial class SortingMediaOptionsPage : BasePopupPage
{
	public SortingMediaOptionsPage()
	{
		InitializeComponent();
	}
}
