/*
 * A Grid subclass whose content comes entirely from its paired XAML markup.
 */
namespace Lorvevo.Views.NavBars;

public partial class GoBackNavBar : Grid
{
    public GoBackNavBar()
    {
        // Builds the child elements declared in the XAML.
        InitializeComponent();
    }
}
