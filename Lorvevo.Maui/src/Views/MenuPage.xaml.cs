/*
 * Code-behind of the menu page; it only loads its XAML layout.
 */
using Lorvevo.Views.Base;

namespace Lorvevo.Views
{
    public partial class MenuPage : BaseContentPage
    {
        public MenuPage()
        {
            InitializeComponent();
        }
    }
}
