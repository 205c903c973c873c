/*
 * Code-behind of the contact creation page; it only loads its XAML layout.
 */
using Lorvevo.Views.Base;

namespace Lorvevo.Views
{
    public partial class CreateContactPage : BaseContentPage
    {
        public CreateContactPage()
        {
            InitializeComponent();
        }
    }
}
