/*
 * A Grid subclass whose layout comes from its paired XAML markup, loaded when constructed.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml.Internals;
using System.Runtime.CompilerServices;
using Microsoft.Maui;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Text;

namespace Lorvevo.Views.CustomViews {
	public partial class SpaceHeader: Grid {
		/// <summary>
		/// InitializeComponent creates the XAML-declared children, so they exist only after
		/// construction.
		/// </summary>
		public SpaceHeader () => InitializeComponent ();
	}
}
