/*
 * Popup page that, each time it appears, pads its content by the device safe-area insets plus a
 * fixed margin.
 */
using Microsoft.Maui.Controls.Xaml;
using System.Diagnostics.CodeAnalysis;

namespace Lorvevo.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenericPickerPopupPage : BasePopupPage
    {
        public GenericPickerPopupPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Set on each appearance from the current insets; for example, a top inset of 20 gives
            // top padding 52, while the sides get 16 beyond their insets.
            Padding = new Thickness(UtilsMobile.SafeAreaInsets.Left + 16,
                                    UtilsMobile.SafeAreaInsets.Top + 32,
                                    UtilsMobile.SafeAreaInsets.Right + 16,
                                    UtilsMobile.SafeAreaInsets.Bottom + 32);
        }
    }
}
