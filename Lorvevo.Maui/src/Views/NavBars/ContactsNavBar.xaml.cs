/*
 * Code-behind for a XAML-defined Grid compiled at build time.
 */
using Microsoft.Maui.Controls.Xaml;

namespace Lorvevo.Views.NavBars;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ContactsNavBar : Grid
{
	public ContactsNavBar()
	{
		// Builds the child controls declared in the XAML.
		InitializeComponent();
	}
}
