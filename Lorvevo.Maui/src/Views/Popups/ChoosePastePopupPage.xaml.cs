/*
 * Code-behind for a popup page that builds its XAML layout when constructed and sets side padding
 * each time the page appears.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.DependencyInjection;

namespace Lorvevo.Views.Popups
{
    public partial class ChoosePastePopupPage : BasePopupPage
    {
        public ChoosePastePopupPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance and sets 33 units of padding on the left and right, with
            // none on top or bottom.
            Padding = new Thickness(33, 0, 33, 0);
        }
    }
}
