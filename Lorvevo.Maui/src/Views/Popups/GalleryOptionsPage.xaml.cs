/*
 * Partial page class whose constructor only builds the XAML-declared interface.
 */
namespace Lorvevo.Views.Popups;

public partial class GalleryOptionsPage : BasePopupPage
{
    public GalleryOptionsPage()
    {
        InitializeComponent();
    }
}
