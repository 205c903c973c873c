/*
 * Code-behind of the contact page; it only loads its XAML layout.
 */
using Lorvevo.Views.Base;

namespace Lorvevo.Views
{
    public partial class ContactUsPage : BaseContentPage
    {
        public ContactUsPage()
        {
            InitializeComponent();
        }
    }
}
