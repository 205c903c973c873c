/*
 * Code-behind for a Grid-based bar whose layout comes entirely from XAML.
 */
using Lorvevo.Core.Resources;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Lorvevo.Views.CustomViews
{
	public partial class YesNoBar : Grid
  {
		public YesNoBar()
		{
			InitializeComponent();
		}
	}
}
