/*
 * Popup page whose constructor only loads its XAML-defined layout via InitializeComponent.
 */
using Mopups.Pages;
using Lorvevo.Effects;
namespace Lorvevo.Views.Popups;

public partial class SortingContactsOptionsPage : BasePopupPage
{
    public SortingContactsOptionsPage()
    {
        InitializeComponent();
    }
}
