/*
 * Grid subclass whose children and layout are built from its paired XAML markup.
 */
namespace Lorvevo.Views.CustomViews;

public partial class SyncModeBar : Microsoft.Maui.Controls.Grid
{
    public SyncModeBar()
    {
        InitializeComponent();
    }
}
