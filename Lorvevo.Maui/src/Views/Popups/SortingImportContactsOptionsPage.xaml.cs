/*
 * Code-behind whose constructor only builds the controls declared in its XAML.
 */
using Mopups.Pages;
using Lorvevo.Core.Resources;

namespace Lorvevo.Views.Popups;

public partial class SortingImportContactsOptionsPage : BasePopupPage
{
	public SortingImportContactsOptionsPage()
	{
		InitializeComponent();
	}
}
