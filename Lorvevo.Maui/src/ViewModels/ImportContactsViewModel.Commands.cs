/*
 * Constructor of the contact import view model. It binds each button to its handler and routes the
 * three sort keys and two directions through OnSortBy and OnSortDirection with fixed arguments. It
 * also enables the options menu and starts Init, which keeps loading after the constructor
 * returns.
 */
using Lorvevo.Services;
using Microsoft.Maui.Controls;
using Contact = Lorvevo.Models.Rest.Contact;

namespace Lorvevo.ViewModels
{
    public partial class ImportContactsViewModel
    {
        public ImportContactsViewModel()
        {
            BackCommand = new Command(async () => await OnBack());
            CancelCommand = new Command(async () => await OnCancel());
            ValidateCommand = new Command(async () => await OnValidate());
            HelpCommand = new Command(async () => await OnShowHelp());
            SelectAllCommand = new Command(OnSelectAll);
            RefreshCommand = new Command(async () => await OnRefresh());
            ContactTappedCommand = new Command<Contact>(OnContactTapped);
            SortCommand = new Command(async () => await OnOpenSortOptions());
            SortByFirstNameCommand = new Command(async () => await OnSortBy(ContactSortingType.FirstName));
            SortByLastNameCommand = new Command(async () => await OnSortBy(ContactSortingType.LastName));
            SortByEmailCommand = new Command(async () => await OnSortBy(ContactSortingType.Email));
            SortByAscendingCommand = new Command(async () => await OnSortDirection(SortDirection.Ascending));
            SortByDescendingCommand = new Command(async () => await OnSortDirection(SortDirection.Descending));
            ShowOptionsCommand = new Command(async () => await OnShowOptions());
            HasOptionsMenu = true;

            // Init runs only after every command exists and is not awaited, so the constructor
            // does not catch its failures.
            _ = Init();
        }
    }
}
