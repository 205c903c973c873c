using Lorvevo.Models;
using Lorvevo.ViewModels;
using Lorvevo.Views.Base;

namespace Lorvevo.Views
{
    public partial class ContactsPage : BaseContentPage
    {
        public ContactsPage()
        {
            // Must precede the cast below: the ContactsViewModel comes from the XAML, and the cast
            // throws otherwise.
            InitializeComponent();
            ((ContactsViewModel)BindingContext).SetListView(ContactsList);
        }

        // Toucher une ligne : la sélectionner en mode partage, sinon ouvrir ses options (ou la création si elle est nouvelle)
        private void ContactsList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var vm = (ContactsViewModel)BindingContext;
            var contact = e.Item as ContactAccess;
            // Items that aren't ContactAccess are ignored.
            if (contact == null)
                return;
            if (vm.IsOnSelectMode)
                vm.ContactSelectCommand.Execute(contact);
            else if (contact.IsNew)
                vm.NewTappedCommand.Execute(contact);
            else
                vm.OptionsTappedCommand.Execute(contact);
        }
    }
}
