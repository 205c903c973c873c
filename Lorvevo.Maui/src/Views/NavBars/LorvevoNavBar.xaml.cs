/*
 * Grid subclass whose only code loads its XAML-defined layout.
 */
namespace Lorvevo.Views.NavBars;

public partial class LorvevoNavBar : Grid
{
    public LorvevoNavBar()
    {
        // Builds the children and properties declared in the companion XAML markup.
        InitializeComponent();
    }
}
