/*
 * Drives a contacts screen that merges contact groups, the user's contacts from
 * App.GetUserContacts, device address-book contacts and network accesses into one list of
 * ContactAccess entries. LoadContacts fetches all four sources in parallel and replaces Contacts.
 * The Contacts and SearchText setters both call SetContactsFiltered, which builds ContactsFiltered
 * from the search text, the display flags and the sort settings. The filter, sort and direction
 * commands change a setting, refilter, save the setting as a preference and close any open popups.
 * Edits, imports and deletions go through popups or other pages whose events are subscribed here
 * and lead back to LoadContacts. Most handlers share one IsBusy guard, so a tap is ignored while
 * another handler is running.
 */
using CommunityToolkit.Maui.Core.Extensions;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Lorvevo.Core.Resources;
using Lorvevo.Models;
using Lorvevo.Models.Rest;
using Contact = Lorvevo.Models.Rest.Contact;
using Lorvevo.Services;
using Lorvevo.Views;
using Lorvevo.Views.Popups;
using System;
using System.Linq;

namespace Lorvevo.ViewModels
{
    public partial class ContactsViewModel : BaseViewModel
    {
        /// <summary>
        /// Each command below is created the first time it is read and then cached in its backing
        /// field, so repeated binding reads get the same Command instance.
        /// </summary>
        private Command _helpCommand;
        public Command HelpCommand => _helpCommand ?? (_helpCommand = new Command(async () => await OnShowHelp()));
        private Command _cancelCommand;
        /// <summary>
        /// CancelCommand and BackCommand both run OnBack: the first call closes the top popup if
        /// one is open, and otherwise leaves the page.
        /// </summary>
        public Command CancelCommand => _cancelCommand ?? (_cancelCommand = new Command(async () => await OnBack()));
        private Command _continueCommand;
        public Command ContinueCommand => _continueCommand ?? (_continueCommand = new Command(async () => await OnContinue()));

        /// <summary>
        /// Set by OnDeleteContactTapped just before the confirmation popup opens, and read by
        /// ConfirmMessage and OnValidate. Until then it holds Exit, the enum's zero member, so a
        /// confirmation shown at that point is treated as an exit confirmation.
        /// </summary>
        private ContactsConfirmation _confirmationKind;

        private Command _validateCommand;
        public Command ValidateCommand => _validateCommand ?? (_validateCommand = new Command(async () => await OnValidate()));
        private Command _refreshCommand;
        /// <summary>
        /// Passes true so the device address book is read again instead of relying on any cached
        /// device contacts.
        /// </summary>
        public Command RefreshCommand => _refreshCommand ?? (_refreshCommand = new Command(async () => await LoadContacts(true)));
        private Command<ContactAccess> _contactOptionsTappedCommand;
        /// <summary>
        /// Opens the options popup for the tapped entry and makes that entry the SelectedContact
        /// that the edit, delete and message commands act on.
        /// </summary>
        public Command<ContactAccess> OptionsTappedCommand => _contactOptionsTappedCommand ?? (_contactOptionsTappedCommand = new Command<ContactAccess>(async contact => await OnContactOptionsTapped(contact)));
        private Command<ContactAccess> _contactViewTappedCommand;
        /// <summary>
        /// Opens the tapped entry's space as a guest; OnContactViewTapped reads contact.Access, so
        /// the entry needs a network access.
        /// </summary>
        public Command<ContactAccess> ViewTappedCommand => _contactViewTappedCommand ?? (_contactViewTappedCommand = new Command<ContactAccess>(async contact => await OnContactViewTapped(contact)));
        private Command<ContactAccess> _contactNewTappedCommand;
        /// <summary>
        /// Like OptionsTappedCommand, this sends the tapped entry to OnContactOptionsTapped.
        /// </summary>
        public Command<ContactAccess> NewTappedCommand => _contactNewTappedCommand ?? (_contactNewTappedCommand = new Command<ContactAccess>(async contact => await OnContactOptionsTapped(contact)));
        private Command<ContactAccess> _contactSelectCommand;
        /// <summary>
        /// Runs synchronously: it toggles the entry's Checked flag that select mode uses to choose
        /// what to share.
        /// </summary>
        public Command<ContactAccess> ContactSelectCommand => _contactSelectCommand ?? (_contactSelectCommand = new Command<ContactAccess>(OnContactSelect));
        private Command _searchCommand;
        public Command SearchCommand => _searchCommand ?? (_searchCommand = new Command(async () => await OnSearchTapped()));
        private Command _sortCommand;
        public Command SortCommand => _sortCommand ?? (_sortCommand = new Command(async () => await OnOpenSortOptions()));
        private Command<string> _filterByCommand;
        /// <summary>
        /// The command parameter is a filter key: "ALL", "DEVICE", "CONTACT", "GROUP" or "NETWORK".
        /// Any other string leaves the current flags unchanged but still refilters and saves them.
        /// </summary>
        public Command<string> FilterByCommand => _filterByCommand ?? (_filterByCommand = new Command<string>(async filter => await OnFilter(filter)));
        private Command<string> _sortByCommand;
        /// <summary>
        /// "NAME" maps to sorting by first name and "EMAIL" to sorting by email. The sort direction
        /// is left as it is.
        /// </summary>
        public Command<string> SortByCommand => _sortByCommand ?? (_sortByCommand = new Command<string>(async sorting => await OnSort(sorting)));

        private Command _sortByAscendingCommand;
        /// <summary>
        /// The two direction commands share OnSortDirection and differ only in the SortDirection
        /// they pass.
        /// </summary>
        public Command SortByAscendingCommand => _sortByAscendingCommand ?? (_sortByAscendingCommand = new Command(async () => await OnSortDirection(SortDirection.Ascending)));

        private Command _sortByDescendingCommand;
        public Command SortByDescendingCommand => _sortByDescendingCommand ?? (_sortByDescendingCommand = new Command(async () => await OnSortDirection(SortDirection.Descending)));

        private Command _editContactCommand;
        public Command EditContactCommand => _editContactCommand ?? (_editContactCommand = new Command(async () => await OnEditContactTapped()));
        private Command _deleteContactCommand;
        public Command DeleteContactCommand => _deleteContactCommand ?? (_deleteContactCommand = new Command(async () => await OnDeleteContactTapped()));
        private Command _messageContactCommand;
        public Command MessageContactCommand => _messageContactCommand ?? (_messageContactCommand = new Command(async () => await OnMessageContactTapped()));
        private Command _importContactCommand;
        public Command ImportContactCommand => _importContactCommand ?? (_importContactCommand = new Command(async () => await OnImportContactTapped()));
        private Command _importContactsCommand;
        public Command ImportContactsCommand => _importContactsCommand ?? (_importContactsCommand = new Command(async () => await OnImportContactsTapped()));
        private Command _backCommand;
        public Command BackCommand => _backCommand ?? (_backCommand = new Command(async () => await OnBack()));
        private Command _clearSearchCommand;
        /// <summary>
        /// Setting null goes through the SearchText setter, so the full unsearched list is rebuilt
        /// at once.
        /// </summary>
        public Command ClearSearchCommand => _clearSearchCommand ?? (_clearSearchCommand = new Command(() => { SearchText = null; }));

        /// <summary>
        /// Supplied by the page through SetListView and used only to scroll to a newly created
        /// group or contact. It may be null, which the ?. calls allow for.
        /// </summary>
        private ListView _listView;
        /// <summary>
        /// Text for the ConfirmPopupPage, which binds to this view model. It follows
        /// _confirmationKind and falls back to an empty string for any value outside the three
        /// known kinds.
        /// </summary>
        public string ConfirmMessage
        {
            get
            {
                if (_confirmationKind == ContactsConfirmation.Exit)
                    return CommonStrings.confirm_exit;
                if (_confirmationKind == ContactsConfirmation.DeleteContact)
                    return CommonStrings.confirm_delete_lorvevo_contact;
                if (_confirmationKind == ContactsConfirmation.DeleteGroup)
                    return CommonStrings.confirm_delete_lorvevo_contact_group;
                return "";
            }
        }
        /// <summary>
        /// IsOnSelectMode raises a change for Title itself, because this computed property has no
        /// setter of its own to do so.
        /// </summary>
        public string Title => IsOnSelectMode ? CommonStrings.share_contacts_title : CommonStrings.contacts_title;

        /// <summary>
        /// Blocks OnBack from starting a second navigation while one is in progress. It is reset in
        /// OnBack's finally block.
        /// </summary>
        private bool _isGoingBack;
        private bool _contactsInitialized;
        /// <summary>
        /// Sharing context stored by SetSharingData; OnContinue passes _albumColumn and _folder to
        /// SharingRightsViewModel along with the checked entries.
        /// </summary>
        private AlbumColumn _albumColumn;
        private NavigationFolder _folder;
        private List<ContactItem> _contactsAlreadyShared;
        private List<ContactAccess> _contacts;

        /// <summary>
        /// Holds the full merged list before any search or flag filtering. Each assignment
        /// recomputes ContactsFiltered and raises HasPhoneContacts, even if SetProperty reports no
        /// change.
        /// </summary>
        public List<ContactAccess> Contacts
        {
            get => _contacts;
            set
            {
                SetProperty(ref _contacts, value);
                SetContactsFiltered();
                OnPropertyChanged("HasPhoneContacts");
            }
        }
        private string _searchText;
        /// <summary>
        /// An empty string is stored as null, so clearing the box and ClearSearchCommand leave the
        /// same state. Each set refilters and raises HasFilter.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                if (string.IsNullOrEmpty(value))
                    value = null;
                SetProperty(ref _searchText, value);
                SetContactsFiltered();
                OnPropertyChanged("HasFilter");
            }
        }
        /// <summary>
        /// True once the search text is non-empty; whitespace-only text still counts, even though
        /// SetContactsFiltered trims it before matching.
        /// </summary>
        public bool HasFilter => !string.IsNullOrEmpty(_searchText);

        private DisplayContactTypes _displayContactFlags;

        /// <summary>
        /// A bit-flag set of the entry kinds to show. Setting it does not refilter; the callers run
        /// SetContactsFiltered after changing it, and that call also raises ListHeaderText, which
        /// depends on these flags.
        /// </summary>
        public DisplayContactTypes DisplayContactFlags
        {
            get => _displayContactFlags;
            set => SetProperty(ref _displayContactFlags, value);
        }
        private ContactSortingType _currentContactSorting;

        /// <summary>
        /// Like the flags, setting the sort field or the direction does not reorder the list;
        /// OnSort, OnSortDirection and Init rely on a later SetContactsFiltered or Contacts
        /// assignment to apply it.
        /// </summary>
        public ContactSortingType CurrentContactSorting
        {
            get => _currentContactSorting;
            set => SetProperty(ref _currentContactSorting, value);
        }

        private SortDirection _sortingDirection;

        public SortDirection SortingDirection
        {
            get => _sortingDirection;
            set => SetProperty(ref _sortingDirection, value);
        }

        private bool _isSearching;

        public bool IsSearching
        {
            get => _isSearching;
            set => SetProperty(ref _isSearching, value);
        }
        private bool _isOnSelectMode;

        /// <summary>
        /// Turned on by SetSharingData. It switches the title, and it switches the header from a
        /// plain count to a checked/total count.
        /// </summary>
        public bool IsOnSelectMode
        {
            get => _isOnSelectMode;
            set
            {
                SetProperty(ref _isOnSelectMode, value);
                OnPropertyChanged("Title");
                OnPropertyChanged("ListHeaderText");
            }
        }
        /// <summary>
        /// A plain auto-property that raises no change itself; SetContactsFiltered raises
        /// ContactsFiltered by hand after assigning it.
        /// </summary>
        public List<ContactAccess> ContactsFiltered { get; set; } 
        private ContactAccess _selectedContact;

        /// <summary>
        /// The edit, delete and message texts are derived from this property but are not raised
        /// here. OnContactOptionsTapped sets it before pushing the options popup that binds to
        /// those texts.
        /// </summary>
        public ContactAccess SelectedContact
        {
            get => _selectedContact;
            set => SetProperty(ref _selectedContact, value);
        }
        /// <summary>
        /// Only exact flag combinations get a specific label; any other mix keeps the "all" text.
        /// For example, DeviceContact | LorvevoGroup matches none of the branches and shows the
        /// "all" header.
        /// </summary>
        public string ListHeaderText
        {
            get
            {
                var headerText = CommonStrings.contacts_header_all_text;
                if (DisplayContactFlags == DisplayContactTypes.DeviceContact)
                {
                    headerText = CommonStrings.contacts_header_device_text;
                }
                else if (DisplayContactFlags == (DisplayContactTypes.LorvevoContact | DisplayContactTypes.NetworkAccess))
                {
                    headerText = CommonStrings.contacts_header_contacts_text;
                }
                else if (DisplayContactFlags == DisplayContactTypes.NetworkAccess)
                {
                    headerText = CommonStrings.contacts_header_network_text;
                }
                else if (DisplayContactFlags == DisplayContactTypes.LorvevoGroup)
                {
                    headerText = CommonStrings.contacts_header_groups_text;
                }

                // In select mode the header shows checked entries over visible ones. For example,
                // 3 checked out of 10 filtered entries gives "header (3/10)". A null
                // ContactsFiltered shows 0/0.
                if (IsOnSelectMode)
                {
                    return $"{headerText} ({ContactsFiltered?.Count(x => x.Checked) ?? 0}/{ContactsFiltered?.Count ?? 0})";
                }
                else
                {
                    return $"{headerText} ({ContactsFiltered?.Count ?? 0})";
                }
            }
        }
        public string EditContactText
        {
            get
            {
                // An entry without a group, including a null SelectedContact, gets the contact
                // wording; only group entries get the group wording. The two properties below use
                // the same rule.
                if (SelectedContact?.Group == null)
                    return CommonStrings.contact_option_edit;
                return CommonStrings.contact_group_option_edit;
            }
        }
        public string DeleteContactText
        {
            get
            {
                if (SelectedContact?.Group == null)
                    return CommonStrings.contact_option_delete;
                return CommonStrings.contact_group_option_delete;
            }
        }
        public string MessageContactText
        {
            get
            {
                if (SelectedContact?.Group == null)
                    return CommonStrings.contact_option_send_message;
                return CommonStrings.contact_group_option_send_message;
            }
        }
        /// <summary>
        /// True when any merged entry came from the device address book, whatever the current
        /// filter or search hides.
        /// </summary>
        public bool HasPhoneContacts => Contacts?.FirstOrDefault(c => c.Contact?.IsFromDevice == true) != null;

        /// <summary>
        /// Guest users return before any preference is read, so the flags and sort settings keep
        /// their defaults and no contacts are loaded.
        /// </summary>
        private async Task Init()
        {
            if (App.IsGuest())
                return;
            var flags = (DisplayContactTypes)await App.Preferences.GetContactsAndGroupsDisplay();
            // A stored value of 0 means nothing is saved yet, so all four kinds are shown. Any
            // non-zero value is used as is, even a single kind.
            DisplayContactFlags = flags != 0 ? flags : DisplayContactTypes.LorvevoContact | DisplayContactTypes.LorvevoGroup | DisplayContactTypes.NetworkAccess | DisplayContactTypes.DeviceContact;
            var sortBy = await App.Preferences.GetContactsSortBy();
            // The stored sort field and direction are cast straight to their enums. They take
            // effect when LoadContacts assigns Contacts, whose setter runs the filter.
            CurrentContactSorting = (ContactSortingType)sortBy;
            var sortOrder = await App.Preferences.GetContactsSortOrder();
            SortingDirection = (SortDirection)sortOrder;
            // With the contacts permission granted the screen loads its list; otherwise only
            // App.InitContacts runs and Contacts stays unset.
            if (await UtilsMobile.CheckContactsPermissions(false))
            {
                await LoadContacts(false);
            }
            else
                await App.InitContacts();
        }
        public void SetListView(ListView lv)
        {
            _listView = lv;
        }
        /// <summary>
        /// Prepares the screen for choosing share targets: it keeps the album and folder for
        /// OnContinue and turns on select mode, which changes the title and the header count.
        /// </summary>
        public void SetSharingData(AlbumColumn albumColumn, NavigationFolder folder, List<ContactItem> contactsAlreadyShared)
        {
            _albumColumn = albumColumn;
            _folder = folder;
            _contactsAlreadyShared = contactsAlreadyShared;
            IsOnSelectMode = true;
        }
        /// <summary>
        /// Fetches four sources in parallel and merges them in a fixed order: groups, then the
        /// user's contacts, then device contacts not already present by email, then network
        /// accesses, which attach to a matching contact or become their own entry. Only a complete
        /// success replaces Contacts; a cancelled, failed or throwing load keeps the previous list.
        /// </summary>
        private async Task LoadContacts(bool forceRefreshDevice)
        {
            try
            {
                // A call made while another handler holds IsBusy is dropped. OnImportContactTapped
                // and OnValidate clear IsBusy before calling this so that their reload is not
                // dropped.
                if (IsBusy)
                    return;
                IsBusy = true;
                IsRefreshing = true;
                var contacts = new List<ContactAccess>();
                var ct = GetCancellationToken();
                var jommeoContactsTask = App.GetUserContacts(true);
                var groupsTask = App.RestClient.GetContactGroups(ct);
                var deviceContactsTask = UtilsMobile.GetDeviceContacts(forceRefreshDevice, ct);
                var networksTask = App.RestClient.GetNetworks(ct);
                // If any of the four tasks throws, this await throws into the catch block. The
                // exception is logged and Contacts is left as it was.
                await Task.WhenAll(jommeoContactsTask, groupsTask, deviceContactsTask, networksTask);
                if (ct.IsCancellationRequested)
                    return;
                // Network accesses are required: a missing list or any status other than 200 shows
                // the error and stops the load, even if the other sources succeeded.
                if (networksTask?.Result?.Result?.List == null || networksTask?.Result?.StatusCode != HttpStatusCode.OK)
                {
                    UtilsMobile.ShowResponseError(networksTask?.Result);
                    return;
                }
                // Groups are required as well. Each group becomes an entry with only Group set,
                // and these are added first, so they are the first candidates in every later
                // lookup.
                if (groupsTask?.Result?.Result?.List != null && groupsTask.Result.StatusCode == HttpStatusCode.OK)
                {
                    contacts.AddRange(groupsTask.Result.Result.List.Select(x => new ContactAccess(null, group: x)));
                }
                else
                {
                    UtilsMobile.ShowResponseError(groupsTask?.Result);
                    return;
                }
                var jommeoContacts = jommeoContactsTask?.Result;
                if (jommeoContacts != null)
                {
                    // Each contact from App.GetUserContacts becomes an entry with only Contact
                    // set.
                    contacts.AddRange(jommeoContacts.Select(y => new ContactAccess(contact: y)));
                }
                var deviceContacts = deviceContactsTask?.Result;
                // Each device contact adds one entry per valid email address that no earlier
                // entry's contact already uses. Equals here is an ordinal, case-sensitive string
                // comparison.
                if (deviceContacts != null && deviceContacts.Count > 0)
                {
                    foreach (var deviceContact in deviceContacts)
                    {
                        if (deviceContact.Emails != null && deviceContact.Emails.Count > 0)
                        {
                            foreach (var email in deviceContact.Emails)
                            {
                                // Example: a device contact with a@x and b@x, when an existing
                                // contact already has a@x, adds only b@x. If b@x appears twice on
                                // the same device contact, the second copy is skipped, because the
                                // first has just been added to contacts.
                                if (Utils.IsValidEmail(email.EmailAddress) && contacts.FirstOrDefault(c => c.Contact != null && (c.Contact.Email?.Equals(email.EmailAddress) ?? false)) == null)
                                {
                                    var contact = new Contact()
                                    {
                                        Email = email.EmailAddress,
                                        Firstname = deviceContact.GivenName,
                                        Lastname = deviceContact.FamilyName,
                                        IsFromDevice = true
                                    };
                                    contacts.Add(new ContactAccess(contact: contact));
                                }
                            }
                        }
                    }
                }
                // Each network access attaches to the first entry whose contact email equals the
                // access email, so one entry can carry both Contact and Access. An access with no
                // matching email, or with a null email, becomes an entry with only Access set.
                foreach (var access in networksTask.Result.Result.List)
                {
                    var spaceAccess = new SpaceAccess(access.Avatars?.Default, access.SpaceName, access.Email, access.privateURL, access.FirstName, access.LastName, access.Stats?.Albums ?? 0, access.Contact.Contactid);
                    var contactItem = contacts.FirstOrDefault(x => x.Contact?.Email != null && access.Email != null && x.Contact.Email.Equals(access.Email));
                    if (contactItem != null)
                    {
                        contactItem.Access = spaceAccess;
                    }
                    else
                    {
                        contacts.Add(new ContactAccess(access: spaceAccess));
                    }
                }
                // Assigning through the property runs SetContactsFiltered and raises
                // HasPhoneContacts.
                Contacts = contacts;
                _contactsInitialized = true;
            }
            catch (Exception ex) 
            {
                App.Analytics.LogException("ContactsViewModel.LoadContacts", ex); 
            }
            finally
            {
                IsBusy = false;
                IsRefreshing = false;
            }
        }
        /// <summary>
        /// Rebuilds ContactsFiltered from scratch in four steps: search removal, placeholder
        /// creation when nothing matches, removal by kind according to the display flags, and
        /// sorting. The entries are shared by reference with Contacts, so Checked flags survive
        /// each rebuild, while placeholders are new objects every time.
        /// </summary>
        private void SetContactsFiltered()
        {
            try
            {
                if (_contacts == null)
                {
                    ContactsFiltered = null;
                    return;
                }
                List<ContactAccess> filtered = new List<ContactAccess>();
                filtered.AddRange(_contacts);
                // Matching uses the trimmed text in lower case. The trimmed text keeps its
                // original case when it is used as the email, login or label of a placeholder.
                var searchText = _searchText?.Trim();
                var lowerSearchText = searchText?.ToLower();
                if (filtered.Count > 0 && !string.IsNullOrEmpty(searchText))
                {
                    // The loop walks backwards so that RemoveAt does not shift entries that have
                    // not been checked yet.
                    for (int i = filtered.Count - 1; i >= 0; i--)
                    {
                        // Every part an entry has must match: the contact on full name, email or
                        // login, the access on space name or email, and the group on label. Parts
                        // that are null count as matching. Example: searching "ann" against a
                        // contact "Ann Lee" that also carries an access named "studio" with no
                        // email removes the entry, because the access part fails.
                        if ((filtered[i].Contact == null || ((filtered[i].Contact.FullName?.ToLower() ?? "").Contains(lowerSearchText) || (filtered[i].Contact.Email?.ToLower() ?? "").Contains(lowerSearchText) || (filtered[i].Contact.Login?.ToLower() ?? "").Contains(lowerSearchText))) && ((filtered[i].Access == null || filtered[i].Access.SpaceName.ToLower().Contains(lowerSearchText) || (filtered[i].Access.Email?.ToLower() ?? "").Contains(lowerSearchText)) && (filtered[i].Group == null || filtered[i].Group.Label.ToLower().Contains(lowerSearchText))))
                        {
                            continue;
                        }
                        //we remove contacts that don't contain search text
                        filtered.RemoveAt(i);
                    }
                }
                // When a search matches nothing and the text is a valid email, a single
                // placeholder new contact with that email is offered, provided contacts are shown.
                if (filtered.Count == 0 && !string.IsNullOrEmpty(searchText) && Utils.IsValidEmail(searchText) && DisplayContactFlags.HasFlag(DisplayContactTypes.LorvevoContact))
                {
                    var newContact = new ContactAccess(contact: new Contact() { Email = searchText, NewContact = true });
                    filtered.Add(newContact);
                }
                else if (filtered.Count == 0 && !string.IsNullOrEmpty(searchText))
                {
                    if (DisplayContactFlags.HasFlag(DisplayContactTypes.LorvevoGroup))
                    {
                        var newGroup = new ContactAccess(group: new ContactGroup() { Label = searchText, NewGroup = true });
                        filtered.Add(newGroup);
                    }
                    if (DisplayContactFlags.HasFlag(DisplayContactTypes.LorvevoContact))
                    {
                        var newContact = new ContactAccess(contact: new Contact() { Login = searchText, NewContact = true });
                        filtered.Add(newContact);
                    }
                }
                //filter device contacts
                if (!DisplayContactFlags.HasFlag(DisplayContactTypes.DeviceContact))
                    filtered = filtered.Where(x => x.Contact == null || !x.Contact.IsFromDevice).ToList();
                //filter lorvevo contacts
                if (!DisplayContactFlags.HasFlag(DisplayContactTypes.LorvevoContact))
                    filtered = filtered.Where(x => x.Contact == null || x.Contact.IsFromDevice || x.Access != null).ToList();
                //filter lorvevo group
                if (!DisplayContactFlags.HasFlag(DisplayContactTypes.LorvevoGroup))
                    filtered = filtered.Where(x => x.Group == null).ToList();
                //filter network access
                if (!DisplayContactFlags.HasFlag(DisplayContactTypes.NetworkAccess))
                    filtered = filtered.Where(x => x.Access == null).ToList();
                // The sort key is the first name, last name or email for entries with a contact,
                // the label for groups, and the space name for access-only entries. Strings are
                // compared with the default comparer, so null keys come first when ascending. Any
                // other combination of field and direction keeps the merge order.
                if (CurrentContactSorting == ContactSortingType.FirstName && SortingDirection == SortDirection.Ascending)
                {
                    filtered = filtered.OrderBy(x => x.Contact != null ? x.Contact.Firstname : x.Group != null ? x.Group.Label : x.Access.SpaceName).ToList();
                }
                else if (CurrentContactSorting == ContactSortingType.FirstName && SortingDirection == SortDirection.Descending)
                {
                    filtered = filtered.OrderByDescending(x => x.Contact != null ? x.Contact.Firstname : x.Group != null ? x.Group.Label : x.Access.SpaceName).ToList();
                }
                else if (CurrentContactSorting == ContactSortingType.LastName && SortingDirection == SortDirection.Ascending)
                {
                    filtered = filtered.OrderBy(x => x.Contact != null ? x.Contact.Lastname : x.Group != null ? x.Group.Label : x.Access.SpaceName).ToList();
                }
                else if (CurrentContactSorting == ContactSortingType.LastName && SortingDirection == SortDirection.Descending)
                {
                    filtered = filtered.OrderByDescending(x => x.Contact != null ? x.Contact.Lastname : x.Group != null ? x.Group.Label : x.Access.SpaceName).ToList();
                }
                else if (CurrentContactSorting == ContactSortingType.Email && SortingDirection == SortDirection.Ascending)
                {
                    filtered = filtered.OrderBy(x => x.Contact != null ? x.Contact.Email : x.Group != null ? x.Group.Label : x.Access.SpaceName).ToList();
                }
                else if (CurrentContactSorting == ContactSortingType.Email && SortingDirection == SortDirection.Descending)
                {
                    filtered = filtered.OrderByDescending(x => x.Contact != null ? x.Contact.Email : x.Group != null ? x.Group.Label : x.Access.SpaceName).ToList();
                }
                // ContactsFiltered raises nothing itself, so both notifications are sent here; the
                // header count depends on the new list.
                ContactsFiltered = filtered;
                OnPropertyChanged("ContactsFiltered");
                OnPropertyChanged("ListHeaderText");
            }
            catch (Exception e)
            {
                App.Analytics.LogException("ContactsVM.SetContactsFiltered", e);
            }
        }
        /// <summary>
        /// The sort options popup binds to this view model, so its buttons call the filter, sort
        /// and direction commands directly.
        /// </summary>
        private async Task OnOpenSortOptions()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                var page = new SortingContactsAndGroupsOptionsPage { BindingContext = this };
                await Mopups.Services.MopupService.Instance.PushAsync(page);
            }
            catch (Exception e)
            {
                App.Analytics.LogException("ContactsViewModel.OnOpenSortOptions", e);
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// After the flags change, the list is refiltered first, then the flags are saved for Init
        /// to restore next time, and then every open popup is closed, including the sort options
        /// popup.
        /// </summary>
        private async Task OnFilter(string filter)
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                switch (filter)
                {
                    case "ALL":
                        DisplayContactFlags = DisplayContactTypes.LorvevoContact | DisplayContactTypes.LorvevoGroup | DisplayContactTypes.NetworkAccess | DisplayContactTypes.DeviceContact;
                        break;
                    case "DEVICE":
                        DisplayContactFlags = DisplayContactTypes.DeviceContact;
                        break;
                    case "CONTACT":
                        DisplayContactFlags = DisplayContactTypes.LorvevoContact | DisplayContactTypes.NetworkAccess;
                        break;
                    case "GROUP":
                        DisplayContactFlags = DisplayContactTypes.LorvevoGroup;
                        break;
                    case "NETWORK":
                        DisplayContactFlags = DisplayContactTypes.NetworkAccess;
                        break;
                }
                SetContactsFiltered();
                await App.Preferences.SetContactsAndGroupsDisplay(DisplayContactFlags);
                await Mopups.Services.MopupService.Instance.PopAllAsync(true);
            }
            catch (Exception ex) 
            {
                App.Analytics.LogException("ContactsViewModel.OnFilter", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// The same order applies as in OnFilter: reorder, save the sort field, then close all
        /// popups.
        /// </summary>
        private async Task OnSort(string sorting)
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                switch (sorting)
                {
                    case "NAME":
                        CurrentContactSorting = ContactSortingType.FirstName;
                        break;
                    case "EMAIL":
                        CurrentContactSorting = ContactSortingType.Email;
                        break;
                }
                SetContactsFiltered();
                await App.Preferences.SetContactsSortBy(CurrentContactSorting);
                await Mopups.Services.MopupService.Instance.PopAllAsync(true);
            }
            catch (Exception ex) 
            {
                App.Analytics.LogException("ContactsViewModel.OnSort", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Saves only the direction; the sort field is unchanged.
        /// </summary>
        private async Task OnSortDirection(SortDirection sortDirection)
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                SortingDirection = sortDirection;
                SetContactsFiltered();
                await App.Preferences.SetContactsSortOrder(sortDirection);
                await Mopups.Services.MopupService.Instance.PopAllAsync(true);
            }
            catch (Exception e)
            {
                App.Analytics.LogException("ContactsViewModel.OnSort", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// When any popup is open, only the top one is closed and the page stays. Otherwise any
        /// pending requests are cancelled through CancelCancellationToken before the page is popped
        /// from the navigation stack.
        /// </summary>
        private async Task OnBack()
        {
            try
            {
                if (Mopups.Services.MopupService.Instance.PopupStack.Count > 0)
                {
                    await Mopups.Services.MopupService.Instance.PopAsync(false);
                    return;
                }
                if (!_isGoingBack)
                {
                    _isGoingBack = true;
                    CancelCancellationToken();
                    if (Mopups.Services.MopupService.Instance.PopupStack.Count > 0)
                    {
                        await Mopups.Services.MopupService.Instance.PopAsync(false);
                    }
                    else
                    {
                        await Navigation.PopAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("ContactsViewModel.OnBack", ex);
            }
            finally
            {
                _isGoingBack = false;
            }
        }
        /// <summary>
        /// The options popup binds to this view model, so its edit, delete and message commands act
        /// on the SelectedContact stored here.
        /// </summary>
        private async Task OnContactOptionsTapped(ContactAccess contact)
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                SelectedContact = contact;
                var page = new ContactOptionsPage { BindingContext = this };
                await Mopups.Services.MopupService.Instance.PushAsync(page);
            }
            catch (Exception ex) 
            {
                App.Analytics.LogException("ContactsViewModel.OnContactOptionsTapped", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// The popup is closed before opening the editor. Group entries go to the group editor and
        /// entries with a contact go to the contact editor; access-only entries open nothing.
        /// </summary>
        private async Task OnEditContactTapped()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                if (Mopups.Services.MopupService.Instance.PopupStack.Count > 0)
                {
                    await Mopups.Services.MopupService.Instance.PopAsync(false);
                }
                if (SelectedContact.Group != null)
                    await AddOrUpdateGroup(SelectedContact.Group);
                else if (SelectedContact.Contact != null)
                    await AddOrUpdateContact(SelectedContact);
            }
            catch (Exception ex) 
            {
                App.Analytics.LogException("ContactsViewModel.OnEditContactTapped", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Records whether a group or a contact is being deleted, then shows a confirmation popup
        /// bound to this view model. ConfirmMessage gives its text and ValidateCommand carries out
        /// the deletion.
        /// </summary>
        private async Task OnDeleteContactTapped()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                if (Mopups.Services.MopupService.Instance.PopupStack.Count > 0)
                {
                    await Mopups.Services.MopupService.Instance.PopAsync(false);
                }
                _confirmationKind = SelectedContact.IsGroup ? ContactsConfirmation.DeleteGroup : ContactsConfirmation.DeleteContact;
                ConfirmPopupPage confirmPage = new ConfirmPopupPage(false);
                confirmPage.BindingContext = this;
                await Mopups.Services.MopupService.Instance.PushAsync(confirmPage);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("ContactsViewModel.OnDeleteContact", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Creates the selected contact, such as a device contact, on the server. Success requires
        /// status 201 and a non-null result; IsBusy is cleared first so that the following
        /// LoadContacts is not dropped by its own busy guard.
        /// </summary>
        private async Task OnImportContactTapped()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                if (Mopups.Services.MopupService.Instance.PopupStack.Count > 0)
                {
                    await Mopups.Services.MopupService.Instance.PopAsync(false);
                }
                var response = await App.RestClient.CreateContact(SelectedContact.Contact, GetCancellationToken(), false);
                IsBusy = false;
                if (response.StatusCode == HttpStatusCode.Created && response.Result != null)
                {
                    App.Services.GetService<IToaster>()?.ShowSuccess(CommonStrings.import_contact_success, false);
                    await LoadContacts(false);
                }
                else
                {
                    App.Services.GetService<IToaster>()?.ShowError(CommonStrings.import_contacts_error);
                }
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("ContactsViewModel.OnImportContactTapped", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Opens the import page modally inside a NavigationPage and subscribes to its view model's
        /// events. The PageClosed handler removes both subscriptions, and ContactsAdded reloads the
        /// list.
        /// </summary>
        private async Task OnImportContactsTapped()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                if (Mopups.Services.MopupService.Instance.PopupStack.Count > 0)
                {
                    await Mopups.Services.MopupService.Instance.PopAsync(false);
                }
                var page = new ImportContactsPage();
                (page.BindingContext as ImportContactsViewModel).ContactsAdded += ContactsViewModel_ContactsAdded;
                (page.BindingContext as ImportContactsViewModel).PageClosed += ContactsViewModel_ImportPageClosed;
                await Navigation.PushModalAsync(new NavigationPage(page));
            }
            catch (Exception ex) { App.Analytics.LogException("ContactsViewModel.OnImportContacts", ex); }
            finally
            {
                IsBusy = false;
            }
        }
        private void ContactsViewModel_ImportPageClosed(object sender, EventArgs e)
        {
            ((ImportContactsViewModel)sender).ContactsAdded -= ContactsViewModel_ContactsAdded;
            ((ImportContactsViewModel)sender).PageClosed -= ContactsViewModel_ImportPageClosed;
        }
        /// <summary>
        /// An async void event handler. LoadContacts catches and logs its own exceptions, so
        /// nothing escapes here.
        /// </summary>
        private async void ContactsViewModel_ContactsAdded(object sender, EventArgs e)
        {
            await LoadContacts(false);
        }
        /// <summary>
        /// Toggles the Checked flag of a single entry and refreshes the header's checked/total
        /// count; the list itself is not rebuilt.
        /// </summary>
        private void OnContactSelect(ContactAccess contact)
        {
            if (IsBusy)
                return;
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                contact.Checked = !contact.Checked;
                OnPropertyChanged("ListHeaderText");
            }
            catch (Exception ex) 
            {
                App.Analytics.LogException("ContactsViewModel.OnContactSelect", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// The contact editor is initialised with both the contact and any network access of the
        /// entry. Its created, changed and closed events are handled here until
        /// ContactsViewModel_PageClosed removes them.
        /// </summary>
        private async Task AddOrUpdateContact(ContactAccess contact)
        {
            var page = new CreateContactPage();
            (page.BindingContext as CreateContactViewModel).Init(contact.Contact, contact.Access);
            (page.BindingContext as CreateContactViewModel).ContactCreated += ContactsViewModel_ContactCreated;
            (page.BindingContext as CreateContactViewModel).ContactChanged += ContactsViewModel_ContactChanged;
            (page.BindingContext as CreateContactViewModel).PageClosed += ContactsViewModel_PageClosed;
            await Navigation.PushModalAsync(page);
        }
        /// <summary>
        /// This handler is shared by the group and contact editors, so it checks the sender's type
        /// to decide which event set to remove, and ignores senders of any other type.
        /// </summary>
        private void ContactsViewModel_PageClosed(object sender, EventArgs e)
        {
            var viewModel = sender as CreateContactGroupViewModel;
            if (viewModel != null)
            {
                viewModel.GroupCreated -= ContactsViewModel_GroupCreated;
                viewModel.GroupChanged -= ContactsViewModel_GroupChanged;
                viewModel.PageClosed -= ContactsViewModel_PageClosed;
            }
            else
            {
                var viewModel2 = sender as CreateContactViewModel;
                if (viewModel2 != null)
                {
                    viewModel2.ContactCreated -= ContactsViewModel_ContactCreated;
                    viewModel2.ContactChanged -= ContactsViewModel_ContactChanged;
                    viewModel2.PageClosed -= ContactsViewModel_PageClosed;
                }
            }
        }
        /// <summary>
        /// Reloads and then finds the new group by GroupId in the full list to scroll it to the
        /// centre. The header is raised again after the reload.
        /// </summary>
        private async void ContactsViewModel_GroupCreated(object sender, ContactGroup group)
        {
            await LoadContacts(false);
            var contactAccess = Contacts?.FirstOrDefault(x => x.Group?.GroupId != null && x.Group.GroupId.Equals(group.GroupId));
            if (contactAccess != null)
            {
                _listView?.ScrollTo(contactAccess, ScrollToPosition.Center, false);
            }
            OnPropertyChanged("ListHeaderText");
        }
        /// <summary>
        /// Same as the group case, but the new contact is found by Contactid.
        /// </summary>
        private async void ContactsViewModel_ContactCreated(object sender, Contact contact)
        {
            await LoadContacts(false);
            var contactAccess = Contacts?.FirstOrDefault(x => x.Contact?.Contactid != null && x.Contact.Contactid.Equals(contact.Contactid));
            if (contactAccess != null)
            {
                _listView?.ScrollTo(contactAccess, ScrollToPosition.Center, false);
            }
            OnPropertyChanged("ListHeaderText");
        }
        /// <summary>
        /// Toggles the search bar and empties the search text, which the SearchText setter stores
        /// as null and then refilters.
        /// </summary>
        private async Task OnSearchTapped()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                if (Mopups.Services.MopupService.Instance.PopupStack.Count > 0)
                    await Mopups.Services.MopupService.Instance.PopAsync(false);
                IsSearching = !IsSearching;
                SearchText = string.Empty;
            }
            catch (Exception ex) 
            {
                App.Analytics.LogException("ContactsViewModel.OnSearchTapped", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Acts on the kind stored by the last confirmation: Exit ends the process, DeleteContact
        /// removes the contact and/or its network access, and DeleteGroup removes the group. The
        /// confirmation popup is closed first.
        /// </summary>
        private async Task OnValidate()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                if (Mopups.Services.MopupService.Instance.PopupStack.Count > 0)
                {
                    await Mopups.Services.MopupService.Instance.PopAsync(false);
                }
                if (_confirmationKind == ContactsConfirmation.Exit)
                {
                    Environment.Exit(0);
                }
                else if (_confirmationKind == ContactsConfirmation.DeleteContact)
                {
                    var ct = GetCancellationToken();
                    IsRefreshing = true;
                    // An entry may carry a contact, an access or both. The contact is deleted
                    // first and must return 204, and then the access is turned off through
                    // UpdateNetwork and must return 200. Any failure stops before the success
                    // toast and the reload.
                    if (SelectedContact.Contact != null)
                    {
                        var response = await App.RestClient.DeleteContact(SelectedContact.Contact.Contactid, ct);
                        if (response.StatusCode != HttpStatusCode.NoContent)
                        {
                            UtilsMobile.ShowResponseError(response, CommonStrings.contact_delete_error);
                            return;
                        }
                    }
                    if (SelectedContact.Access != null)
                    {
                        var response = await App.RestClient.UpdateNetwork(SelectedContact.Access.ContactId, SelectedContact.Access.SpaceName, false, ct);
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            App.Services.GetService<IToaster>()?.ShowError(CommonStrings.contact_delete_error);
                            return;
                        }
                    }
                    App.Services.GetService<IToaster>()?.ShowSuccess(CommonStrings.contact_delete_success, false);
                    // Cleared before the reload so that LoadContacts' busy guard does not drop the
                    // call.
                    IsBusy = false;
                    await LoadContacts(false);
                }
                else if (_confirmationKind == ContactsConfirmation.DeleteGroup)
                {
                    var ct = GetCancellationToken();
                    IsRefreshing = true;
                    // Success is status 204 only; any other status shows an error through
                    // ShowResponseError and the list is not reloaded.
                    var response = await App.RestClient.DeleteContactGroup(SelectedContact.Group.GroupId, ct);
                    if (response.StatusCode == HttpStatusCode.NoContent)
                    {
                        App.Services.GetService<IToaster>()?.ShowSuccess(CommonStrings.contact_group_delete_success, false);
                        IsBusy = false;
                        await LoadContacts(false);
                        return;
                    }
                    UtilsMobile.ShowResponseError(response, CommonStrings.contact_group_delete_error);
                }
            }
            catch (Exception ex) 
            {
                App.Analytics.LogException("ContactsViewModel.OnValidate", ex);
            }
            finally 
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Any open popup is closed first, then the help page opens modally with this screen's
        /// title and text, and a Help event is logged with the page name.
        /// </summary>
        private async Task OnShowHelp()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                if (Mopups.Services.MopupService.Instance.PopupStack.Count > 0)
                {
                    await Mopups.Services.MopupService.Instance.PopAsync(false);
                }
                var page = new HelpPage();
                (page.BindingContext as HelpViewModel).Init("group_big_white.png", "group_big.png", CommonStrings.help_title_contacts, CommonStrings.help_text_contacts);
                await Navigation.PushModalAsync(new NavigationPage(page));
                App.Analytics.LogEvent("Help", new Dictionary<string, string> { { "page", "Contacts" } });
            }
            catch (Exception ex) 
            { 
                App.Analytics.LogException("ContactsViewModel.OnShowHelp", ex); 
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Shows the contacts options menu through ShowMenu, under the same busy guard as the other
        /// handlers.
        /// </summary>
        private async Task OnShowOptions()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                await ShowMenu(new ContactsOptionsPage());
            }
            catch (Exception ex) 
            {
                App.Analytics.LogException("ContactsViewModel.OnShowOptions", ex); 
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Opening a space takes two requests: a bookmark session, which must return 201 with a
        /// result, and then that session's info, which must return 200. The session is handed to
        /// MySpacePage in guest mode. If the info request fails, no page opens, but the tap is
        /// still logged.
        /// </summary>
        private async Task OnContactViewTapped(ContactAccess contact)
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                var spaceName = contact.Access.SpaceName;
                var contactId = contact.Access.ContactId;
                var ct = GetCancellationToken();
                var response = await App.RestClient.GetBookmarkSession(spaceName, contactId, ct);
                // Cancellation is checked only after the first request; a cancelled token also
                // reaches GetSessionInfo through ct.
                if (ct.IsCancellationRequested)
                    return;
                if (response.StatusCode != HttpStatusCode.Created || response.Result == null)
                {
                    UtilsMobile.ShowResponseError(response);
                    return;
                }
                var sessionResponse = await App.RestClient.GetSessionInfo(response.Result.SessionId, ct);
                if (sessionResponse.StatusCode == HttpStatusCode.OK && sessionResponse.Result != null)
                {
                    var session = sessionResponse.Result;
                    var page = new MySpacePage();
                    ((MySpaceViewModel)page.BindingContext).SetGuestMode(session);
                    await Navigation.PushModalAsync(new NavigationPage(page));
                }
                App.Analytics.LogEvent("TapBookmarkAccess", null);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException(nameof(OnContactViewTapped), ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Only checked entries that are still visible are shared. For example, with 5 entries
        /// checked and 2 of them hidden by the search, 3 entries go to the sharing rights page. An
        /// empty or null filtered list returns before any message is shown.
        /// </summary>
        private async Task OnContinue()
        {
            if (IsBusy || ContactsFiltered == null || ContactsFiltered.Count == 0)
                return;
            IsBusy = true;
            try
            {
                var selected = ContactsFiltered.Where(x => x.Checked).ToList();
                if (selected.Count == 0)
                {
                    App.Services.GetService<IToaster>()?.ShowError(CommonStrings.share_contacts_no_selection);
                    return;
                }
                var page = new SharingRightsPage();
                (page.BindingContext as SharingRightsViewModel).Init(_albumColumn, _folder, selected);
                await Navigation.PushAsync(page);
            }
            catch (Exception e)
            {
                App.Analytics.LogException("ShareContactsViewModel.OnContinue", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The three kinds of confirmation popup that ConfirmMessage and OnValidate tell apart;
        /// Exit is the zero member and so is the default.
        /// </summary>
        private enum ContactsConfirmation
        {
            Exit = 0,
            DeleteContact = 1,
            DeleteGroup = 2
        }
    }
}
