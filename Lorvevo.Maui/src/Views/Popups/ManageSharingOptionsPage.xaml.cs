/*
 * Popup page whose code only loads its XAML layout.
 */
using Mopups.Pages;

namespace Lorvevo.Views.Popups;

public partial class ManageSharingOptionsPage : BasePopupPage
{
    #region Constructors

    public ManageSharingOptionsPage()
    {
        // Builds the XAML-declared elements; nothing else happens during construction.
        InitializeComponent();
    }
    #endregion
}
