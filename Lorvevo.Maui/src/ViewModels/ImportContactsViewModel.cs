/*
 * Builds a list of device contacts that can be imported and creates the checked ones on the
 * server. Loading reads the saved sort preferences, then keeps each valid phone email that no
 * existing user contact has. Contacts holds the loaded list and ContactsFiltered holds a sorted
 * copy sharing the same Contact objects, so a Checked flag set through either shows in both and in
 * ListHeaderText. The sort commands change the field or direction, re-sort the list, save the
 * choice and close popups. Nearly every handler returns early while IsBusy is set and logs
 * exceptions instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Lorvevo.Models.Rest;
using Lorvevo.Services;
using Lorvevo.Views;
using Lorvevo.Views.Popups;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Controls;
using Mopups.Services;
using Lorvevo.Core.Resources;

using Contact = Lorvevo.Models.Rest.Contact;

namespace Lorvevo.ViewModels
{
    public partial class ImportContactsViewModel : BaseViewModel
    {
        #region Events

        /// <summary>
        /// Raised by OnValidate only when at least one contact was created on the server, before
        /// the page is closed.
        /// </summary>
        public event EventHandler ContactsAdded;
        /// <summary>
        /// Raised after the modal page has been popped, both on back and after validation; it is
        /// not raised if popping throws.
        /// </summary>
        public event EventHandler PageClosed;

        #endregion

        #region Private vars and properties

        /// <summary>
        /// Backing list for Contacts; assigning through the property setter always rebuilds
        /// ContactsFiltered.
        /// </summary>
        private List<Contact> _contacts;
        /// <summary>
        /// Sort field and direction, read from preferences in Init and changed by the sort
        /// commands; SetContactsFiltered combines them to pick an ordering.
        /// </summary>
        private ContactSortingType _currentContactSorting;
        private SortDirection _sortingDirection;
        
        private bool _hasPermission;

        #endregion

        #region Commands

        public Command BackCommand { get; private set; }
        public Command CancelCommand { get; private set; }
        public Command ValidateCommand { get; private set; }
        public Command HelpCommand { get; private set; }
        public Command SelectAllCommand { get; private set; }
        public Command RefreshCommand { get; private set; }
        public Command<Contact> ContactTappedCommand { get; private set; }
        public Command SortCommand { get; private set; }
        public Command SortByFirstNameCommand { get; private set; }
        public Command SortByLastNameCommand { get; private set; }
        public Command SortByEmailCommand { get; private set; }
        public Command SortByAscendingCommand { get; private set; }
        public Command SortByDescendingCommand { get; private set; }

        #endregion

        #region Public properties

        public string Title => CommonStrings.import_contacts_title;

        public List<Contact> Contacts
        {
            get => _contacts;
            set
            {
                SetProperty(ref _contacts, value);
                // This runs even when SetProperty sees the same list, so reassigning a list still
                // re-sorts it and refreshes the header.
                SetContactsFiltered();
            }
        }

        public ContactSortingType CurrentContactSorting
        {
            get => _currentContactSorting;
            set => SetProperty(ref _currentContactSorting, value);
        }

        public SortDirection SortingDirection
        {
            get => _sortingDirection;
            set => SetProperty(ref _sortingDirection, value);
        }
        

        /// <summary>
        /// Counts checked entries over the sorted list; with 2 of 5 checked it shows the selected
        /// label followed by (2/5), and before any load it shows (0/0).
        /// </summary>
        public string ListHeaderText => $"{CommonStrings.contacts_list_selected} ({ContactsFiltered?.Count(x => x.Checked) ?? 0}/{ContactsFiltered?.Count ?? 0})";

        public bool HasPermission
        {
            get => _hasPermission;
            set => SetProperty(ref _hasPermission, value);
        }

        /// <summary>
        /// Sorted copy of Contacts, set only by SetContactsFiltered, which raises the change
        /// notification itself because this auto-property does not.
        /// </summary>
        public List<Contact> ContactsFiltered { get; set; }

        #endregion

        #region Private methods

        private void SetContactsFiltered()
        {
            // Starts from a new list holding the same Contact objects as Contacts; a null Contacts
            // gives an empty list.
            var contactsFiltered = new List<Contact>();

            if (_contacts != null)
            {
                contactsFiltered.AddRange(_contacts);
            }

            // Only the six field and direction pairs below are handled; any other combination
            // keeps Contacts' own order, which after LoadContacts is by email ascending. OrderBy
            // is stable, so entries with equal keys keep that email order.
            if (CurrentContactSorting == ContactSortingType.FirstName && SortingDirection == SortDirection.Ascending)
            {
                contactsFiltered = contactsFiltered.OrderBy(x => x.Firstname).ToList();
            }
            else if (CurrentContactSorting == ContactSortingType.FirstName && SortingDirection == SortDirection.Descending)
            {
                contactsFiltered = contactsFiltered.OrderByDescending(x => x.Firstname).ToList();
            }
            else if (CurrentContactSorting == ContactSortingType.LastName && SortingDirection == SortDirection.Ascending)
            {
                contactsFiltered = contactsFiltered.OrderBy(x => x.Lastname).ToList();
            }
            else if (CurrentContactSorting == ContactSortingType.LastName && SortingDirection == SortDirection.Descending)
            {
                contactsFiltered = contactsFiltered.OrderByDescending(x => x.Lastname).ToList();
            }
            else if (CurrentContactSorting == ContactSortingType.Email && SortingDirection == SortDirection.Ascending)
            {
                contactsFiltered = contactsFiltered.OrderBy(x => x.Email).ToList();
            }
            else if (CurrentContactSorting == ContactSortingType.Email && SortingDirection == SortDirection.Descending)
            {
                contactsFiltered = contactsFiltered.OrderByDescending(x => x.Email).ToList();
            }

            // ListHeaderText is computed from ContactsFiltered, so both are notified together.
            ContactsFiltered = contactsFiltered;
            OnPropertyChanged(nameof(ContactsFiltered));
            OnPropertyChanged(nameof(ListHeaderText));
        }

        private async Task Init()
        {
            int preferencesIntValue = await App.Preferences.GetImportContactsSortBy();
            // The stored integers are cast straight to the enums; the sort is set before the first
            // load, so the loaded list comes out in the saved order.
            CurrentContactSorting = (ContactSortingType)preferencesIntValue;
            preferencesIntValue = await App.Preferences.GetImportContactsSortOrder();
            SortingDirection = (SortDirection)preferencesIntValue;

            await LoadContacts(false);
        }

        private async Task LoadContacts(bool forceRefresh)
        {
            try
            {
                IsBusy = true;
                // IsRefreshing is cleared later than IsBusy, in the finally block below.
                IsRefreshing = true;

                // Stays empty when permission is denied, so the page then shows an empty list with
                // header (0/0).
                List<Contact> contacts = new List<Contact>();

                HasPermission = await UtilsMobile.CheckContactsPermissions(true);

                if (HasPermission)
                {
                    // 1 - Récupère les contacts Lorvevo
                    var lorvevoContacts = await App.GetUserContacts(forceRefresh);
                    // Only user contacts that have an email can match a device address, so the
                    // rest are dropped before the comparison.
                    lorvevoContacts = lorvevoContacts.Where(x => !string.IsNullOrEmpty(x.Email)).ToList();

                    // The scan over all device contacts and their emails runs on a thread-pool
                    // thread; contacts is written only inside it and read after it is awaited.
                    await Task.Run(async () =>
                    {
                        // 2 - Récupère les contacts du mobile
                        var deviceContacts = await App.GetDeviceContacts(forceRefresh);
                        foreach (Microsoft.Maui.ApplicationModel.Communication.Contact deviceContact in deviceContacts)
                        {
                            // Each valid address that no user contact holds becomes its own entry,
                            // so a device contact with two new addresses gives two rows. The match
                            // uses case-sensitive string equality, and the same address found on
                            // two device contacts is added twice.
                            foreach (var email in deviceContact.Emails)
                            {
                                // 3 - Test si le contact n'existe pas déjà (== par rapport à l'adresse mail)
                                if (Utils.IsValidEmail(email.EmailAddress) && lorvevoContacts.FirstOrDefault(c => c.Email?.Equals(email.EmailAddress) ?? false) == null)
                                {
                                    // Ajoute le contact à la liste des contacts non connus sur Lorvevo 
                                    Contact contact = new()
                                    {
                                        Email = email.EmailAddress,
                                        Firstname = deviceContact.GivenName,
                                        Lastname = deviceContact.FamilyName,
                                        IsFromDevice = true
                                    };

                                    contacts.Add(contact);
                                }
                            }
                        }
                    });
                }

                // 4 - Création de la liste de contacts
                Contacts = contacts.OrderBy(y => y.Email).ToList();
            }
            catch (Exception ex)
            {
                // On failure Contacts is not reassigned, so the previously shown list stays.
                App.Analytics.LogException(nameof(ImportContactsViewModel) + "." + nameof(LoadContacts), ex);
            }
            finally
            {
                // IsBusy is cleared at once so that other commands work again, while IsRefreshing
                // is cleared on the main thread 100 ms later.
                IsBusy = false;
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // HACK Android/iOS: Lors du 1er chargement de la page, l'animation du RefreshView se remet à 0 (alors qu'elle doit continuer)
                    await Task.Delay(100);
                    IsRefreshing = false; 
                });
            }
        }

        private async Task OnRefresh()
        {
            if (IsBusy)
            {
                return;
            }

            // A refresh while busy is a no-op; LoadContacts sets IsBusy itself and passes
            // forceRefresh true to both contact sources.
            await LoadContacts(true);
        }

        private void OnContactTapped(Contact contact)
        {
            if (IsBusy)
            {
                return;
            }

            // Flips only the tapped entry; because ContactsFiltered shares this object, only the
            // header count needs refreshing here.
            contact.Checked = !contact.Checked;
            OnPropertyChanged(nameof(ListHeaderText));
        }

        private void OnSelectAll()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                // If any entry is unchecked, all become checked; otherwise all become unchecked.
                // With 3 of 5 checked all 5 become checked, with 5 of 5 all are cleared, and an
                // empty list changes nothing.
                bool check = Contacts.Count(x => x.Checked) < Contacts.Count ? true : false;

                Contacts.ForEach(c => c.Checked = check);
                OnPropertyChanged(nameof(ListHeaderText));
            }
            catch (Exception ex)
            {
                App.Analytics.LogException(nameof(ImportContactsViewModel) + "." + nameof(OnSelectAll), ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnShowOptions()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                await ShowMenu(new OnlyHelpOptionsPage());
            }
            catch (Exception ex)
            {
                App.Analytics.LogException(nameof(ImportContactsViewModel) + "." + nameof(OnShowOptions), ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnBack()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                await Navigation.PopModalAsync();
                // The event fires only after the pop has completed.
                PageClosed?.Invoke(this, null);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException(nameof(ImportContactsViewModel) + "." + nameof(OnBack), ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnOpenSortOptions()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                var popup = new SortingImportContactsOptionsPage();
                // The popup binds to this view model, so its sort commands and current sort values
                // come from here.
                popup.BindingContext = this;
                await MopupService.Instance.PushAsync(popup, true);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException(nameof(ImportContactsViewModel) + "." + nameof(OnOpenSortOptions), ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnValidate()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            IsRefreshing = true;

            try
            {
                // This count only decides the no-selection error; the early return still runs the
                // finally block and leaves the page open. Creation below walks ContactsFiltered,
                // which holds the same checked objects.
                int count = Contacts.Count(x => x.Checked);

                if (count == 0)
                {
                    App.Services.GetService<IToaster>()?.ShowError(CommonStrings.import_contacts_no_selection);
                    return;
                }

                int countOks = 0;
                
                foreach (Contact contact in ContactsFiltered)
                {
                    if (contact.Checked)
                    {
                        // Contacts are created one after another; each counts only on HTTP 201
                        // with a non-null result, and other responses are not counted.
                        var result = await App.RestClient.CreateContact(contact, GetCancellationToken(), false);
                        if (result.StatusCode == HttpStatusCode.Created && result.Result != null)
                        {
                            countOks++;
                        }
                    }
                }

                // The message is chosen by the count: 3 checked with 2 created shows the plural
                // success text prefixed with 2, 1 created uses the singular text, and 0 shows an
                // error.
                if (countOks == 0)
                {
                    App.Services.GetService<IToaster>()?.ShowError(CommonStrings.import_contacts_error);
                }
                else
                {
                    if (countOks == 1)
                    {
                        App.Services.GetService<IToaster>()?.ShowSuccess(CommonStrings.import_contact_success, false);
                    }
                    else
                    {
                        App.Services.GetService<IToaster>()?.ShowSuccess($"{countOks} {CommonStrings.import_contacts_success}", false);
                    }
                }

                // The event is logged with the created count, even when that count is 0.
                App.Analytics.LogEvent("ImportContacts", new Dictionary<string, string> { { "Count", countOks.ToString() } });

                if (countOks > 0)
                {
                    ContactsAdded?.Invoke(this, null);
                }

                // The page closes whether or not anything was created.
                await Navigation.PopModalAsync();
                PageClosed?.Invoke(this, null);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException(nameof(ImportContactsViewModel) + "." + nameof(OnValidate), ex);
            }
            finally
            {
                IsBusy = false;
                IsRefreshing = false;
            }
        }

        private async Task OnShowHelp()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                // Any open popup is closed first, without animation, so it does not stay on screen
                // when help opens.
                if (MopupService.Instance.PopupStack.Count > 0)
                {
                    await MopupService.Instance.PopAsync(false);
                }

                // Per HelpViewModel.Init, the first icon is shown on the dark theme and the second
                // on others. Wrapping the page in a NavigationPage gives it its own navigation
                // stack inside the modal, where HelpViewModel's contact-us PushAsync can land.
                var helpPage = new HelpPage();
                ((HelpViewModel)helpPage.BindingContext).Init("share_big_white.png", "share_big.png", CommonStrings.help_title_import_contacts, CommonStrings.help_text_import_contacts);
                await Navigation.PushModalAsync(new NavigationPage(helpPage));
                App.Analytics.LogEvent("Help", new Dictionary<string, string> { { "page", "ImportContacts" } });
            }
            catch (Exception ex)
            {
                App.Analytics.LogException(nameof(ImportContactsViewModel) + "." + nameof(OnShowHelp), ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnSortBy(ContactSortingType sortingType)
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                // The list is re-sorted before the choice is saved; if saving throws, the new
                // order still shows but the popups stay open.
                CurrentContactSorting = sortingType;
                SetContactsFiltered();

                await App.Preferences.SetImportContactsSortBy(sortingType);

                await MopupService.Instance.PopAllAsync();
            }
            catch (Exception ex)
            {
                App.Analytics.LogException(nameof(ImportContactsViewModel) + "." + nameof(OnSortBy), ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnSortDirection(SortDirection direction)
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                // Same order as OnSortBy: re-sort, save the direction, then close every open
                // popup.
                SortingDirection = direction;
                SetContactsFiltered();

                await App.Preferences.SetImportContactsSortOrder(direction);

                await MopupService.Instance.PopAllAsync();
            }
            catch (Exception ex)
            {
                App.Analytics.LogException(nameof(ImportContactsViewModel) + "." + nameof(OnSortDirection), ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        #endregion
    }
}
