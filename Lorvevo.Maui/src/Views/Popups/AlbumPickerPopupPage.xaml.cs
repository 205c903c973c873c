namespace Lorvevo.Views.Popups
{
    public partial class AlbumPickerPopupPage : BasePopupPage
    {
        public AlbumPickerPopupPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Recomputed on every appearance from the current safe-area insets, plus 16 on the
            // sides and 32 at top and bottom.
            Padding = new Thickness(UtilsMobile.SafeAreaInsets.Left + 16,
                                    UtilsMobile.SafeAreaInsets.Top + 32,
                                    UtilsMobile.SafeAreaInsets.Right + 16,
                                    UtilsMobile.SafeAreaInsets.Bottom + 32);
        }
    }
}
