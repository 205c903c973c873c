/*
 * Popup page code-behind whose constructor only builds its XAML-declared layout.
 */
using Mopups.Pages;

namespace Lorvevo.Views.Popups
{
    public partial class SortingContactGroupsOptionsPage : BasePopupPage
    {
        public SortingContactGroupsOptionsPage()
        {
            // Creates the XAML-declared controls; without this call the popup has no content.
            InitializeComponent();
        }
    }
}
