/*
 * Code-behind whose only work is loading the view's XAML markup.
 */
namespace Lorvevo.Views.NavBars;

public partial class MainNavBar
{
    #region CONSTRUCTOR

    /// <summary>
    /// Without this call, the XAML-declared child elements are never created.
    /// </summary>
    public MainNavBar() => InitializeComponent();

    #endregion
}
