/*
 * Declares a Grid-based navigation bar that builds its layout on construction, plus a plain
 * ListView subclass.
 */
namespace Lorvevo.Views.NavBars
{
	public partial class TitleNavBar : global::Microsoft.Maui.Controls.Grid
	{
		public TitleNavBar()
		{
			this.InitializeComponent();
		}
	}
}
namespace Lorvevo.Views.CustomViews
{
	public class AlbumListView : global::Microsoft.Maui.Controls.ListView
	{
	}
}
