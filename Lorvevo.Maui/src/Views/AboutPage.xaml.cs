/*
 * Code-behind of the about page; it only loads its XAML layout.
 */
using Lorvevo.Views.Base;

namespace Lorvevo.Views
{
    public partial class AboutPage : BaseContentPage
    {
        public AboutPage()
        {
            InitializeComponent();
        }
    }
}
