/*
 * A Frame subclass whose constructor builds its content from the accompanying XAML markup.
 */
using Microsoft.Maui.Controls;

namespace Lorvevo.Views.CustomViews;

public partial class ContactsHeaderView : Frame
{
	public ContactsHeaderView()
	{
		InitializeComponent();
	}
}
