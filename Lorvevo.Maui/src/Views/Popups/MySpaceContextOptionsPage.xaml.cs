/*
 * Popup page code-behind; construction only loads its XAML-declared layout.
 */
using CommunityToolkit.Mvvm.Messaging;
using Mopups.Pages;

namespace Lorvevo.Views.Popups;

public partial class MySpaceContextOptionsPage : BasePopupPage
{
	public MySpaceContextOptionsPage()
	{
		// Generated method builds the controls declared in the paired XAML.
		InitializeComponent();
	}

}
