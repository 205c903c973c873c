using Lorvevo.ViewModels;

namespace Lorvevo.Views;

public partial class ImportContactsPage
{
    // Toucher une ligne : cocher ou décocher le contact
    private void ContactsList_ItemTapped(object sender, ItemTappedEventArgs e)
    {
        ((ImportContactsViewModel)BindingContext).ContactTappedCommand.Execute(e.Item);
    }
}
