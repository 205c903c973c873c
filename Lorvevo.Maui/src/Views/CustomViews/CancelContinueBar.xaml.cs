/*
 * Code-behind for a Grid whose content comes from its XAML via InitializeComponent.
 */
using Microsoft.Maui.Controls;
using Lorvevo.Core.Resources;

namespace Lorvevo.Views.CustomViews
{
    public partial class CancelContinueBar : Grid
    {
        public CancelContinueBar()
        {
            InitializeComponent();
        }
    }
}
