/*
 * Creates a page and loads its XAML-defined layout on construction.
 */
using Lorvevo.Views.Base;
using Lorvevo.Core.Resources;

namespace Lorvevo.Views;

public partial class LoginInvitationPage : BaseContentPage
{	
	public LoginInvitationPage()
	{
		// Named XAML elements stay null until this call runs.
		InitializeComponent();
	}
}
