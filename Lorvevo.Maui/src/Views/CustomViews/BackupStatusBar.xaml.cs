/*
 * Code-behind for a MAUI content view whose constructor only loads its paired XAML markup.
 */
namespace Lorvevo.Views.CustomViews;

public partial class BackupStatusBar : ContentView
{
	public BackupStatusBar()
	{
		InitializeComponent();
	}
}
