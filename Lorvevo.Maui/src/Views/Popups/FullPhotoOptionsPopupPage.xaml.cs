/*
 * Popup page code-behind whose constructor only builds the XAML-declared layout.
 */
using Mopups.Pages;

namespace Lorvevo.Views.Popups
{
    public partial class FullPhotoOptionsPopupPage : BasePopupPage
    {
        public FullPhotoOptionsPopupPage()
        {
            InitializeComponent();
        }
    }
}
