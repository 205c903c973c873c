/*
 * Builds the nav bar's visual content from its paired XAML markup when constructed.
 */
namespace Lorvevo.Views.NavBars
{
    public partial class GuestSpaceNavBar
    {
        public GuestSpaceNavBar()
        {
            InitializeComponent();
        }
    }
}
