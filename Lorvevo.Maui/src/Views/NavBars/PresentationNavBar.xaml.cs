/*
 * Grid subclass whose content comes entirely from its paired XAML markup.
 */
namespace Lorvevo.Views.NavBars;

public partial class PresentationNavBar : Grid
{
    public PresentationNavBar()
    {
        // Without this call, the grid stays empty.
        this.InitializeComponent();
    }
}
