/*
 * Page whose constructor only builds the layout declared in its XAML markup.
 */
namespace Lorvevo.Views.Popups
{
    public partial class MySpaceOptionsPage : Lorvevo.Views.Popups.BasePopupPage
    {
        public MySpaceOptionsPage()
        {
            InitializeComponent();
        }
    }
}
