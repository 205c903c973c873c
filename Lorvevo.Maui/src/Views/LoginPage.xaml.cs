/*
 * Code-behind for a login page whose layout is loaded from its XAML markup.
 */
using Lorvevo.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Runtime.CompilerServices;

namespace Lorvevo.Views;

public partial class LoginPage : Views.Base.BaseContentPage
{
	public LoginPage()
	{
		// Named XAML elements exist only after this call.
		InitializeComponent();
    }
}
