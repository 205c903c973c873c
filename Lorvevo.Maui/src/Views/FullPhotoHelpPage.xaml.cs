/*
 * Full-photo help page laid out edge to edge, with no padding and, on iOS, no safe-area insets.
 */
using Lorvevo.ViewModels;
using Lorvevo.Views.Base;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;

namespace Lorvevo.Views;

public partial class FullPhotoHelpPage : BaseContentPage
{
	public FullPhotoHelpPage()
	{
		InitializeComponent();

		Padding = new Thickness(0);
		On<Microsoft.Maui.Controls.PlatformConfiguration.iOS>().SetUseSafeArea(false);
	}
}
