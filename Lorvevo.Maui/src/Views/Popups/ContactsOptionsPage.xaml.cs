/*
 * Code-behind for a popup page that only loads its XAML-defined layout when constructed.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Lorvevo.Views.Popups
{
    public partial class ContactsOptionsPage : BasePopupPage
    {
        public ContactsOptionsPage()
        {
            InitializeComponent();
        }
    }
}
