/*
 * Code-behind for a Grid-derived view whose constructor only loads its XAML-declared layout.
 */
using Lorvevo.Core.Resources;

namespace Lorvevo.Views.CustomViews
{
    public partial class CancelValidateBar : Grid
    {
        public CancelValidateBar()
        {
            InitializeComponent();
        }
    }
}
