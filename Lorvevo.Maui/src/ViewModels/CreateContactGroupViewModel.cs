/*
 * Drives the page that creates a contact group or edits an existing one. It merges the user's
 * server contacts, the device address book and network spaces into one list of ContactAccess rows,
 * and lets the user search, filter by source, sort and tick rows. On validation it creates or
 * renames the group on the server and syncs its membership. Init must run first: it loads the
 * display and sort preferences, chooses between create and edit mode, calls LoadContacts and
 * builds SelectedItems from the rows it ticked. Every change to Contacts, SearchText, the source
 * flags or the sort order reruns SetContactsFiltered, which rebuilds ContactsFiltered from the
 * full list. SelectedItems feeds a BoxesLayout of removable chips, and most command handlers share
 * IsBusy as a guard so one action runs at a time.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel.Communication;
using System.Collections.Generic;
using System.Net;
using Lorvevo.Models;
using Lorvevo.Models.Rest;
using Lorvevo.Services;
using Lorvevo.Views.Popups;
using Mopups.Services;
using Lorvevo.Views;
using Lorvevo.Views.CustomViews;
using Microsoft.Maui.Controls;
using Lorvevo.Core.Resources;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;
using System.Runtime.CompilerServices;
using Contact = Lorvevo.Models.Rest.Contact;

namespace Lorvevo.ViewModels
{
    public partial class CreateContactGroupViewModel : BaseViewModel
    {
        /// <summary>
        /// Visible heights of the selected-chips area. 88 is the collapsed height and 350 caps the
        /// expanded height, both in the units returned by BoxesLayout.GetContentHeight.
        /// </summary>
        private const int MINIMUM_BOXES_HEIGHT = 88;
        private const int MAXIMUM_BOXES_HEIGHT = 350;

        /// <summary>
        /// Holds the group being edited. It stays null in create mode until OnValidate gets the
        /// created group back from the server, and Title and the edit branch of OnValidate both key
        /// off it.
        /// </summary>
        private ContactGroup _group;
        /// <summary>
        /// Members of the edited group as the server returned them in LoadContacts. OnValidate
        /// removes from it every member that is still ticked, so what remains afterwards is the set
        /// of members to take out of the group.
        /// </summary>
        private List<Contact> _groupContacts;
        private BoxesLayout _boxesLayout;
        private ListView _listView;
        /// <summary>
        /// Remembers whether the user chose to show more, so later size changes in
        /// OnBoxesSizeChanged keep the chips area expanded instead of collapsing it again.
        /// </summary>
        private bool _isExpanded;
        private string _searchText;
        private string _groupName;
        private ContactSortingType _currentContactSorting;
        private SortDirection _sortingDirection;
        private List<ContactAccess> _contacts;
        private DisplayContactTypes _displayContactFlags;
        private string _confirmMessage;
        private int _maxBoxesHeight;
        private List<GenericObject> _selectedItems;
        private bool _canCollapse;
        private bool _canExpand;

        /// <summary>
        /// Raised with the created group after the server creates it. GroupChanged is raised after
        /// a rename, and PageClosed is raised whenever this page itself is popped.
        /// </summary>
        public event EventHandler<ContactGroup> GroupCreated;
        public event EventHandler GroupChanged;
        public event EventHandler PageClosed;

        public Command BackCommand { get; private set; }
        public Command RefreshCommand { get; private set; }
        public Command CancelCommand { get; private set; }
        public Command ValidateCommand { get; private set; }
        public Command<ContactAccess> OptionsTappedCommand { get; private set; }
        public Command<ContactAccess> ViewTappedCommand { get; private set; }
        public Command<ContactAccess> NewTappedCommand { get; private set; }
        public Command<ContactAccess> ContactSelectCommand { get; private set; }
        public Command<BoxesLayout> BoxesSizeChanged { get; private set; }
        public Command<GenericObject> ItemRemoveTappedCommand { get; private set; }
        public Command ImportContactsCommand { get; private set; }
        public Command HelpCommand { get; private set; }
        public Command SortCommand { get; private set; }
        public Command SelectAllCommand { get; private set; }
        public Command<string> FilterByCommand { get; private set; }
        public Command<string> SortByCommand { get; private set; }
        public Command SortByAscendingCommand { get; private set; }
        public Command SortByDescendingCommand { get; private set; }
        public Command ShowLessCommand { get; private set; }
        public Command ShowMoreCommand { get; private set; }
        public Command ClearSearchCommand { get; private set; }

        public string Title
        {
            get
            {
                if (_group != null)
                {
                    return CommonStrings.create_group_edit_title;
                }

                return CommonStrings.create_group_title;
            }
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                // Empty text is stored as null, so clearing the box and ClearSearchCommand leave
                // the same state.
                if (string.IsNullOrEmpty(value))
                {
                    value = null;
                }
                SetProperty(ref _searchText, value);
                // The filtered list is rebuilt on every change from the full Contacts list, not
                // from the previous result, so deleting characters widens the results again.
                SetContactsFiltered();
                OnPropertyChanged(nameof(HasFilter));
            }
        }

        public bool HasFilter
        {
            get
            {
                return !string.IsNullOrEmpty(_searchText);
            }
        }

        public string GroupName
        {
            get => _groupName;
            set => SetProperty(ref _groupName, value);
        }

        public string ListHeaderText
        {
            get
            {
                // Counts ticked rows among the currently visible rows only. For example, 3 ticked
                // out of 10 shown gives "(3/10)"; with no list yet both counts fall back to 0.
                return $"{CommonStrings.contacts_list_selected} ({ContactsFiltered?.Count(x => x.Checked) ?? 0}/{ContactsFiltered?.Count ?? 0})";
            }
        }

        public ContactSortingType CurrentContactSorting
        {
            get => _currentContactSorting;
            set
            {
                SetProperty(ref _currentContactSorting, value);
            }
        }
        
        public SortDirection SortingDirection
        {
            get => _sortingDirection;
            set
            {
                SetProperty(ref _sortingDirection, value);
            }
        }

        public List<ContactAccess> Contacts
        {
            get => _contacts;
            set
            {
                // Assigning Contacts always refilters and re-evaluates HasPhoneContacts, which is
                // why the rest of the class replaces this list wholesale instead of editing it in
                // place.
                SetProperty(ref _contacts, value);
                SetContactsFiltered();
                OnPropertyChanged(nameof(HasPhoneContacts));
            }
        }

        public DisplayContactTypes DisplayContactFlags
        {
            get => _displayContactFlags;
            set
            {
                SetProperty(ref _displayContactFlags, value);
            }
        }

        public string ConfirmMessage
        {
            get => _confirmMessage;
            set => SetProperty(ref _confirmMessage, value);
        }

        public int MaxBoxesHeight
        {
            get => _maxBoxesHeight;
            set
            {
                SetProperty(ref _maxBoxesHeight, value);
                OnPropertyChanged(nameof(MaxBoxesHeight));
            }
        }

        public List<GenericObject> SelectedItems
        {
            get => _selectedItems;
            set
            {
                SetProperty(ref _selectedItems, value);
                OnPropertyChanged(nameof(MaxBoxesHeight));
            }
        }

        public bool CanCollapse
        {
            get => _canCollapse;
            set => SetProperty(ref _canCollapse, value);
        }

        public bool CanExpand
        {
            get => _canExpand;
            set => SetProperty(ref _canExpand, value);
        }

        public bool HasPhoneContacts
        {
            get
            {
                // True when at least one row came from the device address book, as built in
                // LoadContacts.
                return Contacts?.FirstOrDefault(c => c.Contact?.IsFromDevice == true) != null;
            }
        }

        /// <summary>
        /// Filled by SetContactsFiltered, which also raises its change notification; it is null
        /// while Contacts is null.
        /// </summary>
        public List<ContactAccess> ContactsFiltered { get; set; }

        public CreateContactGroupViewModel()
        {
            BackCommand = new Command(async () => await OnBack());
            ShowOptionsCommand = new Command(async () => await OnShowOptions());
            RefreshCommand = new Command(async () => await OnRefresh());
            CancelCommand = new Command(async () => await OnBack());
            ValidateCommand = new Command(async () => await OnValidate());
            ContactSelectCommand = new Command<ContactAccess>(OnContactSelected);
            // Creates the row's Contact on the server through AddNewContact. SetContactsFiltered
            // builds such a row, flagged NewContact, when the search text is an unmatched valid
            // email.
            NewTappedCommand = new Command<ContactAccess>(async (c) => await AddNewContact(c.Contact));
            ImportContactsCommand = new Command(async () => await OnImportContacts());
            HelpCommand = new Command(async () => await OnShowHelp());
            SortCommand = new Command(async () => await OnOpenSortOptions());
            SelectAllCommand = new Command(OnSelectAll);
            FilterByCommand = new Command<string>(async (f) => await OnFilter(f));
            SortByCommand = new Command<string>(async (s) => await OnSort(s));
            SortByAscendingCommand = new Command(async () => await OnSortDirection(SortDirection.Ascending));
            SortByDescendingCommand = new Command(async () => await OnSortDirection(SortDirection.Descending));
            ItemRemoveTappedCommand = new Command<GenericObject>(OnRemoveItem);
            BoxesSizeChanged = new Command<BoxesLayout>(OnBoxesSizeChanged);
            ShowLessCommand = new Command(OnShowLess);
            ShowMoreCommand = new Command(OnShowMore);
            // Goes through the SearchText setter, so clearing also refilters and updates
            // HasFilter.
            ClearSearchCommand = new Command(() => SearchText = null);

            HasOptionsMenu = true;
            BackIsClose = true;
        }

        public async Task Init(ContactGroup group)
        {
            var display = (DisplayContactTypes)await App.Preferences.GetContactsAndGroupsDisplay();
            // A stored value of 0, or of LorvevoGroup alone, would make SetContactsFiltered drop
            // every row because LoadContacts never builds group rows. Both cases therefore fall
            // back to showing all sources.
            DisplayContactFlags = display != 0 && display != DisplayContactTypes.LorvevoGroup ? display : DisplayContactTypes.LorvevoContact | DisplayContactTypes.DeviceContact | DisplayContactTypes.LorvevoGroup | DisplayContactTypes.NetworkAccess;

            var sortType = await App.Preferences.GetContactsSortBy();
            // The stored integers are cast straight to the enums. An unknown value matches none of
            // the sort branches in SetContactsFiltered, and the rows keep the order they were
            // built in.
            CurrentContactSorting = (ContactSortingType)sortType;

            var sortDir = await App.Preferences.GetContactsSortOrder();
            SortingDirection = (SortDirection)sortDir;

            // Only a group with a server id switches to edit mode. A group without one just seeds
            // the name field for a new group.
            if (!string.IsNullOrEmpty(group.GroupId)) //EDIT
            {
                _group = group;
            }
            GroupName = group.Label;

            // Title depends on _group, which has no setter of its own, so the change is raised by
            // hand.
            OnPropertyChanged(nameof(Title));

            // On a first Init SelectedItems is still null, so LoadContacts ticks the rows of
            // existing group members. The loop below turns those ticks into chips.
            await LoadContacts(true, false);
            List<GenericObject> selectedItems = new List<GenericObject>();
            foreach (var item in _contacts ?? new List<ContactAccess>())
            {
                string name = item.Name;
                // Rows without a name are labelled with their email, the same rule OnSelectAll
                // uses.
                if (string.IsNullOrEmpty(name))
                {
                    name = item.Email;
                }
                if (item.Checked)
                    selectedItems.Add(new GenericObject(item.Id, name, true));
            }
            SelectedItems = selectedItems;
        }

        /// <summary>
        /// Kept so AddNewContact can scroll to a newly created row; without it the scroll is
        /// skipped.
        /// </summary>
        public void SetListView(ListView lv)
        {
            _listView = lv;
        }

        /// <summary>
        /// Rebuilds ContactsFiltered from the full contact list in three passes: text search, then
        /// source flags, then sort. It works on a copy, so _contacts itself is never reordered or
        /// shortened. Any exception is logged and leaves the previous ContactsFiltered in place,
        /// because the assignment is the last step.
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

                List<ContactAccess> subList = new List<ContactAccess>();
                subList.AddRange(_contacts);
                var filter = _searchText?.Trim();
                if (subList.Count > 0 && !string.IsNullOrEmpty(filter))
                {
                    // Matching is case-insensitive because both sides are lowered. The filter was
                    // trimmed above, so leading or trailing spaces do not break a match.
                    var lowerFilter = filter.ToLower();
                    // Walks backwards so RemoveAt does not shift the indexes still to be visited.
                    for (int i = subList.Count - 1; i >= 0; i--)
                    {
                        // Every part a row has must match. A row with both a Contact and an Access
                        // stays only if the filter appears in the contact's name, email or login,
                        // and also in the space name or access email. For example, filter "ann"
                        // keeps Contact "Ann Lee" with no Access, but drops it once a space
                        // "travel" with a non-matching email is attached.
                        var keep = true;
                        if (subList[i].Contact != null)
                        {
                            var contactStrToCompare = subList[i].Contact.FullName?.ToLower() ?? "";
                            var contactEmailStrToCompare = subList[i].Contact.Email?.ToLower() ?? "";
                            var contactLoginStrToCompare = subList[i].Contact.Login?.ToLower() ?? "";

                            keep = contactStrToCompare.Contains(lowerFilter) || contactEmailStrToCompare.Contains(lowerFilter) || contactLoginStrToCompare.Contains(lowerFilter);
                        }

                        if (keep && subList[i].Access != null)
                        {
                            keep = subList[i].Access.SpaceName.ToLower().Contains(lowerFilter) || (subList[i].Access.Email?.ToLower() ?? "").Contains(lowerFilter);
                        }

                        if (keep && subList[i].Group != null)
                        {
                            keep = subList[i].Group.Label.ToLower().Contains(lowerFilter);
                        }

                        if (!keep)
                        {
                            subList.RemoveAt(i);
                        }
                    }
                }

                // When nothing matches and the text is a valid email, one placeholder row flagged
                // NewContact is offered so the user can create that contact from the list.
                if (subList.Count == 0 && !string.IsNullOrEmpty(filter) && Utils.IsValidEmail(filter))
                {
                    var newItem = new ContactAccess(new Contact {Email = filter, NewContact = true}, null, null);
                    subList.Add(newItem);
                }

                // Source filters run after the placeholder is added, so it can still be dropped.
                // With LorvevoContact switched off it is removed, because it has a non-device
                // Contact and no Access.
                if ((DisplayContactFlags & DisplayContactTypes.DeviceContact) == 0)
                {
                    subList = subList.Where(x => x.Contact == null || !x.Contact.IsFromDevice).ToList();
                }
                if ((DisplayContactFlags & DisplayContactTypes.LorvevoContact) == 0)
                {
                    // Here a Lorvevo contact is a row whose Contact is not from the device and has
                    // no Access. Rows merged with a network space survive this filter and are
                    // governed by NetworkAccess instead.
                    subList = subList.Where(x => x.Contact == null || x.Contact.IsFromDevice || x.Access != null).ToList();
                }
                if ((DisplayContactFlags & DisplayContactTypes.NetworkAccess) == 0)
                {
                    // Removes every row carrying an Access, including contacts that were merged
                    // with a network space.
                    subList = subList.Where(x => x.Access == null).ToList();
                }

                // Rows without a Contact sort by their space name. Each sort type is paired with a
                // direction, and any other combination leaves the rows in the order LoadContacts
                // built them.
                if (CurrentContactSorting == ContactSortingType.FirstName && SortingDirection == SortDirection.Ascending)
                {
                    subList = subList.OrderBy(x => x.Contact != null ? x.Contact.Firstname : x.Access.SpaceName).ToList();
                }
                else if (CurrentContactSorting == ContactSortingType.FirstName && SortingDirection == SortDirection.Descending)
                {
                    subList = subList.OrderByDescending(x => x.Contact != null ? x.Contact.Firstname : x.Access.SpaceName).ToList();
                }
                else if (CurrentContactSorting == ContactSortingType.LastName && SortingDirection == SortDirection.Ascending)
                {
                    subList = subList.OrderBy(x => x.Contact != null ? x.Contact.Lastname : x.Access.SpaceName).ToList();
                }
                else if (CurrentContactSorting == ContactSortingType.LastName && SortingDirection == SortDirection.Descending)
                {
                    subList = subList.OrderByDescending(x => x.Contact != null ? x.Contact.Lastname : x.Access.SpaceName).ToList();
                }
                else if (CurrentContactSorting == ContactSortingType.Email && SortingDirection == SortDirection.Ascending)
                {
                    subList = subList.OrderBy(x => x.Contact != null ? x.Contact.Email : x.Access.SpaceName).ToList();
                }
                else if (CurrentContactSorting == ContactSortingType.Email && SortingDirection == SortDirection.Descending)
                {
                    subList = subList.OrderByDescending(x => x.Contact != null ? x.Contact.Email : x.Access.SpaceName).ToList();
                }

                ContactsFiltered = subList;

                OnPropertyChanged(nameof(ContactsFiltered));
                // The header counts depend on the filtered list, so they are refreshed with it.
                OnPropertyChanged(nameof(ListHeaderText));
            }
            catch (Exception e)
            {
                App.Analytics.LogException("CreateContactGroupVM.SetContactsFiltered", e);
            }
        }

        /// <summary>
        /// Builds the full row list from three sources and publishes it through Contacts. The two
        /// flags are passed on to the server-contact and device-contact loaders. Any failure is
        /// logged, and an early return leaves the previous Contacts untouched, while the finally
        /// block clears IsBusy and IsRefreshing in every case.
        /// </summary>
        private async Task LoadContacts(bool forceRefreshLorvevo, bool forceRefreshDevice)
        {
            try
            {
                IsBusy = true;
                IsRefreshing = true;

                List<ContactAccess> contacts = new List<ContactAccess>();
                // One token covers the three requests and the member fetch. Its cancellation is
                // checked after they complete, so a cancelled load publishes nothing.
                var ct = GetCancellationToken();
                
                // All three requests are started before any await so they run concurrently; the
                // awaits below only collect the results.
                var talreraContactsTask = App.GetUserContacts(forceRefreshLorvevo);
                var deviceContactsTask = UtilsMobile.GetDeviceContacts(forceRefreshDevice, ct);
                var networksTask = App.RestClient.GetNetworks(ct);
                var talreraContacts = await talreraContactsTask;
                var deviceContacts = await deviceContactsTask;
                var networks = await networksTask;

                if (ct.IsCancellationRequested)
                    return;

                // Without a valid network list the whole load is abandoned, even if both contact
                // sources succeeded.
                if (networks?.Result?.List == null || networks.StatusCode != HttpStatusCode.OK)
                {
                    UtilsMobile.ShowResponseError(networks);
                    return;
                }

                if (talreraContacts != null)
                {
                    // Server contacts without an email are left out, since OnValidate matches and
                    // adds rows by email.
                    contacts.AddRange(talreraContacts.Where(x => !string.IsNullOrEmpty(x.Email)).Select(y => new ContactAccess(y, null, null)));
                }
                
                // Each valid email of a device entry becomes its own row, unless a row with
                // exactly that email already exists. The comparison is case-sensitive, and a
                // device entry with two new addresses yields two rows with the same names.
                foreach (var device in deviceContacts)
                {
                    foreach (ContactEmail email in device.Emails)
                    {
                        if (Utils.IsValidEmail(email.EmailAddress))
                        {
                            var existingContact = contacts.FirstOrDefault(c => c.Email?.Equals(email.EmailAddress) ?? false);
                            if (existingContact == null)
                            {
                                // on créé nous même le contact (pour simplfier un peu son utilisation et rejoindre les autres fonctions de récupération des contacts)
                                var restContact = new Contact { Email = email.EmailAddress, Firstname = device.GivenName, Lastname = device.FamilyName, IsFromDevice = true };

                                contacts.Add(new ContactAccess(restContact, null, null));
                            }
                        }
                    }
                }

                foreach (var network in networks.Result.List)
                {
                    // A network space is merged by exact email into an existing row, which then
                    // carries both a Contact and an Access. A space with no matching email becomes
                    // a row with only an Access.
                    var sa = new SpaceAccess(network.Avatars?.Default, network.SpaceName, network.Email, network.privateURL, network.FirstName, network.LastName, network.Stats?.Albums ?? 0, network.Contact.Contactid);
                    var existingContact = contacts.FirstOrDefault(x => x.Contact?.Email != null && network.Email != null && x.Contact.Email.Equals(network.Email));

                    if (existingContact != null)
                    {
                        existingContact.Access = sa;
                    }
                    else
                    {
                        contacts.Add(new ContactAccess(null, null, sa));
                    }
                }

                //Set toutes les checkbox sur false par defaut
                contacts.ForEach(c =>
                {
                    // Ticks are restored from SelectedItems by Id, so a refresh keeps the user's
                    // choices. Before SelectedItems exists, every row starts unticked.
                    c.Checked = SelectedItems?.Any(s => s.Id == c.Id) == true;
                });

                // Group membership is fetched only in edit mode.
                if (_group != null)
                {
                    var result = await App.RestClient.GetContactsForGroup(_group.GroupId, ct);

                    if (ct.IsCancellationRequested)
                        return;

                    // A failed member fetch is reported, but the load continues and _groupContacts
                    // keeps its previous value.
                    if (result.StatusCode != HttpStatusCode.OK || result.Result == null)
                    {
                        UtilsMobile.ShowResponseError(result);
                    }
                    else
                    {
                        _groupContacts = result.Result.List;

                        foreach (Contact c in _groupContacts)
                        {
                            foreach (var ca in contacts)
                            {
                                if (ca.Contact != null)
                                {
                                    if (ca.Contact.Email?.Equals(c.Email) ?? false)
                                    {
                                        // Members are ticked only while SelectedItems is null,
                                        // that is on the load from Init. Later loads rely on
                                        // SelectedItems, so chips the user removed stay unticked.
                                        // The break stops at the first row with that email.
                                        if (SelectedItems == null)
                                            ca.Checked = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // Assigning through the property triggers SetContactsFiltered and refreshes
                // HasPhoneContacts.
                Contacts = contacts;
            }
            catch (Exception e)
            {
                App.Analytics.LogException("CreateContactGroupViewModel.LoadContacts", e);
            }
            finally
            {
                IsBusy = false;
                IsRefreshing = false;
            }
        }
        /// <summary>
        /// Receives the chips layout whenever its size changes and keeps it for OnShowMore and
        /// OnRemoveItem. It then sets the visible height and decides which of the two toggle
        /// buttons to show.
        /// </summary>
        private void OnBoxesSizeChanged(BoxesLayout bl)
        {
            try
            {
                _boxesLayout = bl;
                // Examples: content of 200 while collapsed gives 88 with CanExpand. The same
                // content while expanded gives 200 with CanCollapse. Content of 500 while expanded
                // is capped at 350, and 60 shows at 60 with neither button.
                MaxBoxesHeight = Math.Min(bl.GetContentHeight(), MAXIMUM_BOXES_HEIGHT);
                if(MaxBoxesHeight > MINIMUM_BOXES_HEIGHT && !_isExpanded)
                {
                    CanExpand = true;
                    CanCollapse = false;
                    MaxBoxesHeight = MINIMUM_BOXES_HEIGHT;
                }
                else if (MaxBoxesHeight > MINIMUM_BOXES_HEIGHT && _isExpanded)
                {
                    CanCollapse = true;
                    CanExpand = false;
                }
                else if (MaxBoxesHeight <= MINIMUM_BOXES_HEIGHT)
                {
                    CanCollapse = false;
                    CanExpand = false;
                }
            }
            catch (Exception e)
            {
                App.Analytics.LogException("CreateContactGroupViewModel.OnContactsSizeChanged", e);
            }
        }
        private void OnRemoveItem(GenericObject obj)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // A new list is assigned instead of removing from the current one, so the
                // SelectedItems setter runs and raises its notifications. This relies on
                // SelectedItems having been set, which Init does.
                List<GenericObject> so = new List<GenericObject>(SelectedItems);
                so.Remove(obj);
                SelectedItems = so;
                // Hides the expand button once the remaining chips fit in the collapsed height.
                if(_boxesLayout != null && CanExpand && _boxesLayout.GetContentHeight() < MINIMUM_BOXES_HEIGHT)
                {
                    CanExpand = false;
                }
                // Searches the full Contacts list, so a row hidden by the current filter is
                // unticked too.
                var contact = Contacts.FirstOrDefault(x => x.Id.Equals(obj.Id));
                if(contact != null)
                {
                    contact.Checked = false;
                }
            }
            catch (Exception e)
            {
                App.Analytics.LogException("CreateContactGroupViewModel.OnRemoveItem", e);
            }
            finally
            {
                IsBusy = false;
            }
        }
        private void OnShowMore()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                _isExpanded = true;
                CanExpand = false;
                CanCollapse = true;
                // Uses the layout kept by OnBoxesSizeChanged, so that command must have run at
                // least once. Otherwise the exception is logged and only the flags set just above
                // change.
                MaxBoxesHeight = Math.Min(_boxesLayout.GetContentHeight(), MAXIMUM_BOXES_HEIGHT);
                OnPropertyChanged(nameof(MaxBoxesHeight));
            }
            catch (Exception e)
            {
                App.Analytics.LogException("CreateContactGroupViewModel.OnShowMore", e);
            }
            finally
            {
                IsBusy = false;
            }
        }
        private void OnShowLess()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // Clearing _isExpanded makes later size changes keep the collapsed height.
                _isExpanded = false;
                CanExpand = true;
                CanCollapse = false;
                MaxBoxesHeight = MINIMUM_BOXES_HEIGHT;
                OnPropertyChanged(nameof(MaxBoxesHeight));
            }
            catch (Exception e)
            {
                App.Analytics.LogException("CreateContactGroupViewModel.OnShowLess", e);
            }
            finally
            {
                IsBusy = false;
            }
        }
        private async Task OnRefresh()
        {
            if (IsBusy)
                return;

            // Forces both server and device contacts to reload. LoadContacts sets and clears the
            // busy flags itself.
            await LoadContacts( true, true);
        }
        private async Task OnShowOptions()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                await ShowMenu(new ShareContactsOptionsPage());
            }
            catch (Exception e)
            {
                App.Analytics.LogException("CreateContactGroupViewModel.OnShowOptions", e);
            }
            finally
            {
                IsBusy = false;
            }
        }
        private async Task OnOpenSortOptions()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // The popup gets this view model as its binding context, so it can bind to the
                // filter, sort and direction commands declared here. Groups are not offered
                // because this list never contains group rows.
                var optionsPage = new SortingContactsAndGroupsOptionsPage { BindingContext = this, GroupsAllowed = false};
                await MopupService.Instance.PushAsync(optionsPage);
            }
            catch (Exception e)
            {
                App.Analytics.LogException("CreateContactGroupViewModel.OnOpenSortOptions", e);
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Unsubscribes itself from the popup that raised the event, so the handler runs at most
        /// once per subscription.
        /// </summary>
        private void ConfirmPage_Disappearing(object sender, EventArgs e)
        {
            ((ConfirmPopupPage)sender).Disappearing -= ConfirmPage_Disappearing;
        }
        /// <summary>
        /// Toggles the visible rows only. When every visible row is ticked they are all unticked;
        /// otherwise they are all ticked. For example, 3 of 5 ticked ticks all five, and 5 of 5
        /// unticks all five.
        /// </summary>
        private void OnSelectAll()
        {
            if (IsBusy || ContactsFiltered == null)
                return;

            var total = ContactsFiltered.Count(x => x.Checked);
            foreach (var a in ContactsFiltered)
            {
                a.Checked = total < ContactsFiltered.Count;
            }
            // Chips are rebuilt from the full list, so ticked rows hidden by the filter keep their
            // chips.
            SelectedItems = (_contacts ?? new List<ContactAccess>()).Where(x => x.Checked).Select(x => new GenericObject(x.Id, string.IsNullOrEmpty(x.Name) ? x.Email : x.Name, true)).ToList();

            OnPropertyChanged(nameof(ListHeaderText));
        }
        private async Task OnBack()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // An open popup is closed first, so Back dismisses a menu before it closes the
                // page. PageClosed is raised only when the page itself is popped.
                if (MopupService.Instance.PopupStack.Count > 0)
                {
                    await MopupService.Instance.PopAsync(false);
                }
                else
                {
                    await Navigation.PopModalAsync();
                    PageClosed?.Invoke(this, null);
                }
            }
            catch (Exception e)
            {
                App.Analytics.LogException("CreateContactGroupViewModel.OnBack", e);
            }
            finally
            {
                IsBusy = false;
            }
        }
        private async Task OnImportContacts()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // Any open menu popup is closed before the import page is pushed.
                if (MopupService.Instance.PopupStack.Count > 0)
                {
                    await MopupService.Instance.PopAsync(false);
                }

                // Subscribes to the import view model's events before showing the page.
                // CreateContactGroupViewModel_PageClosed later detaches both handlers, so the
                // import view model stops holding a reference to this one.
                var page = new ImportContactsPage();
                ((ImportContactsViewModel)page.BindingContext).ContactsAdded += CreateContactGroupViewModel_ContactsAdded;
                ((ImportContactsViewModel)page.BindingContext).PageClosed += CreateContactGroupViewModel_PageClosed;
                await Navigation.PushModalAsync(new NavigationPage(page));
            }
            catch (Exception e)
            {
                App.Analytics.LogException("CreateContactGroupViewModel.OnImportContacts", e);
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Runs when the import page closes and removes both subscriptions made in
        /// OnImportContacts.
        /// </summary>
        private void CreateContactGroupViewModel_PageClosed(object sender, EventArgs e)
        {
            ((ImportContactsViewModel)sender).ContactsAdded -= CreateContactGroupViewModel_ContactsAdded;
            ((ImportContactsViewModel)sender).PageClosed -= CreateContactGroupViewModel_PageClosed;
        }
        private async Task OnShowHelp()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // Any open menu popup is closed before the help page is pushed.
                if (MopupService.Instance.PopupStack.Count > 0)
                {
                    await MopupService.Instance.PopAsync(false);
                }
                var helpPage = new HelpPage();
                ((HelpViewModel)helpPage.BindingContext).Init("group_add_big_white.png", "group_big.png", CommonStrings.help_title_create_contact_group, CommonStrings.help_text_create_contact_group);

                await Navigation.PushModalAsync(new NavigationPage(helpPage));
                // Logs which page the help was opened from.
                App.Analytics.LogEvent("Help", new Dictionary<string, string>
                        {
                            { "page", "CreateContactGroup" }
                        });
            }
            catch (Exception e)
            {
                App.Analytics.LogException("CreateContactGroupViewModel.OnShowHelp", e);
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Saves the group and its membership, then closes the page and shows one summary toast. It
        /// creates the group or renames it if needed, adds ticked rows that are not yet members,
        /// and then removes members that are no longer ticked. A failure to create or rename the
        /// group stops before any membership change, while individual contact failures are only
        /// counted.
        /// </summary>
        private async Task OnValidate()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            IsRefreshing = true;
            try
            {
                var isEdit = _group != null;
                // An empty name stops here; the finally block still clears the busy flags.
                if (string.IsNullOrEmpty(GroupName))
                {
                    App.Services.GetService<IToaster>()?.ShowError(CommonStrings.create_group_no_name);
                    return;
                }

                var ct = GetCancellationToken();

                if (!isEdit)
                {
                    var group = new ContactGroup { Label = GroupName };
                    var groupResult = await App.RestClient.CreateContactGroup(group, ct);

                    if (ct.IsCancellationRequested)
                        return;

                    // Creation must answer 201 Created. The returned group, with its server id,
                    // replaces the local one and is used for all membership requests below.
                    if (groupResult.StatusCode != HttpStatusCode.Created || groupResult.Result == null)
                    {
                        UtilsMobile.ShowResponseError(groupResult, CommonStrings.create_group_error);
                        return;
                    }

                    _group = groupResult.Result;
                    GroupCreated?.Invoke(this, _group);
                }
                else if(!GroupName.Equals(_group.Label))
                {
                    _group.Label = GroupName;
                    var groupResult = await App.RestClient.UpdateContactGroup(_group, ct);

                    if (ct.IsCancellationRequested)
                        return;

                    if (groupResult.StatusCode != HttpStatusCode.OK || groupResult.Result == null)
                    {
                        UtilsMobile.ShowResponseError(groupResult, CommonStrings.edit_group_error);
                        return;
                    }

                    _group = groupResult.Result;
                    GroupChanged?.Invoke(this, null);
                }

                var anyError = false;
                var anySuccess = false;
                // Only ticked rows with an email take part, since membership is matched by email.
                foreach (ContactAccess contact in _contacts.Where(x => x != null && x.Checked && !string.IsNullOrEmpty(x.Email)))
                {
                    var contactToShare = contact;
                    // A ticked row that is already a member is taken out of _groupContacts and
                    // needs no request. Whatever is left there after this loop is removed from the
                    // group below. In create mode _groupContacts is null, so every ticked row is
                    // added.
                    var gc = _groupContacts?.FirstOrDefault(x => x.Email.Equals(contact.Email));
                    if (gc != null)
                    {
                        _groupContacts.Remove(gc);
                    }
                    else
                    {
                        // Device rows exist only locally, so a server contact is created for them
                        // before they can be added. If that creation fails, the row is skipped.
                        if (contactToShare.Contact?.IsFromDevice == true)
                        {
                            var newContact = await App.RestClient.CreateContact(contactToShare.Contact, ct);
                            if (newContact.StatusCode == HttpStatusCode.Created && newContact.Result != null)
                            {
                                contactToShare.Contact = newContact.Result;
                            }
                            else
                            {
                                anyError = true;
                                continue;
                            }
                        }

                        // Rows that are only a network space get a new server contact, built from
                        // their name and email, before being added.
                        if (contactToShare.Contact == null && contactToShare.Access != null)
                        {
                            var newContact = await App.RestClient.CreateContact(new Contact { Firstname = contactToShare.Name, Email = contactToShare.Email }, ct);
                            if (newContact.StatusCode == HttpStatusCode.Created && newContact.Result != null)
                            {
                                contactToShare.Contact = newContact.Result;
                            }
                            else
                            {
                                anyError = true;
                                continue;
                            }
                        }

                        // Adding must answer 200 OK with a result to count as a success.
                        var shareResult = await App.RestClient.AddContactToGroup(contactToShare.Contact.Contactid, _group.GroupId, ct);

                        if (ct.IsCancellationRequested)
                            return;

                        if (shareResult.StatusCode != HttpStatusCode.OK || shareResult.Result == null)
                        {
                            anyError = true;
                        }
                        else
                        {
                            anySuccess = true;
                        }
                    }
                }

                // Example: with members A and B and ticks on B and C, B is matched and dropped
                // from _groupContacts, C is added, and A is left over and removed here. Removal
                // must answer 204 No Content.
                if (_groupContacts != null)
                {
                    foreach (Contact c in _groupContacts)
                    {
                        var shareResult = await App.RestClient.RemoveContactFromGroup(c.Contactid, _group.GroupId, ct);

                        if (ct.IsCancellationRequested)
                            return;

                        if (shareResult.StatusCode != HttpStatusCode.NoContent)
                        {
                            anyError = true;
                        }
                        else
                        {
                            anySuccess = true;
                        }
                    }
                }

                // The cancellation returns above skip this step, so the page stays open when the
                // token was cancelled.
                await Navigation.PopModalAsync();
                PageClosed?.Invoke(this, null);

                // If no request failed, success is shown even when nothing changed. A mix of
                // failures and successes shows the partial message, and failures with no success
                // show the plain error.
                if (!anyError)
                {
                    App.Services.GetService<IToaster>()?.ShowSuccess(isEdit ? CommonStrings.edit_group_success : CommonStrings.create_group_success, false);
                }
                else if (anyError && anySuccess)
                {
                    App.Services.GetService<IToaster>()?.ShowError(isEdit ? CommonStrings.edit_group_error_some : CommonStrings.create_group_error_some);
                }
                else
                {
                    App.Services.GetService<IToaster>()?.ShowError(isEdit ? CommonStrings.edit_group_error : CommonStrings.create_group_error);
                }
            }
            catch (Exception e)
            {
                App.Analytics.LogException("CreateContactGroupViewModel.OnValidate", e);
            }
            finally
            {
                IsBusy = false;
                IsRefreshing = false;
            }
        }
        /// <summary>
        /// Creates the typed contact on the server, reloads the list, then ticks the new row and
        /// scrolls to it.
        /// </summary>
        private async Task AddNewContact(Contact contact)
        {
            if (IsBusy)
                return;

            IsRefreshing = true;
            IsBusy = true;
            try
            {
                // Clearing Contacts also clears ContactsFiltered while the request runs.
                Contacts = null;
                var response = await App.RestClient.CreateContact(contact, GetCancellationToken(), false);
                if (response.StatusCode == HttpStatusCode.Created && response.Result != null)
                {
                    App.Services.GetService<IToaster>()?.ShowSuccess(CommonStrings.contact_creation_success, false);
                    // Server contacts are force-refreshed so the new contact appears. Its row is
                    // then found by the id the server returned.
                    await LoadContacts(true, false);
                    var c = Contacts.FirstOrDefault(x => x.Contact != null && x.Contact.Contactid.Equals(response.Result.Contactid));
                    if (c != null)
                    {
                        // The row is ticked, but SelectedItems is not rebuilt here.
                        c.Checked = true;
                        _listView?.ScrollTo(c, ScrollToPosition.Center, false);
                    }

                    // Ticking a row does not reassign ContactsFiltered, so the list and the header
                    // are notified by hand.
                    OnPropertyChanged(nameof(ContactsFiltered));
                    OnPropertyChanged(nameof(ListHeaderText));
                }
                else
                {
                    UtilsMobile.ShowResponseError(response, CommonStrings.contact_creation_error);
                    // On failure, the list cleared above is rebuilt without forcing either source
                    // to refresh.
                    await LoadContacts(false, false);
                }
            }
            catch (Exception e)
            {
                App.Analytics.LogException("CreateContactGroupViewModel.AddNewContact", e);
            }
            finally
            {
                IsRefreshing = false;
                IsBusy = false;
            }
        }
        private async Task OnFilter(string filter)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // Maps the popup's keys to source flags. An unknown key leaves the flags as they
                // are, but the list is still refiltered and the setting saved. "ALL" includes
                // LorvevoGroup even though this list has no group rows.
                switch (filter)
                {
                    case "ALL":
                        DisplayContactFlags = DisplayContactTypes.LorvevoContact | DisplayContactTypes.DeviceContact | DisplayContactTypes.LorvevoGroup | DisplayContactTypes.NetworkAccess;
                        break;
                    case "DEVICE":
                        DisplayContactFlags = DisplayContactTypes.DeviceContact;
                        break;
                    case "CONTACT":
                        DisplayContactFlags = DisplayContactTypes.LorvevoContact | DisplayContactTypes.NetworkAccess;
                        break;
                    case "NETWORK":
                        DisplayContactFlags = DisplayContactTypes.NetworkAccess;
                        break;
                }
                SetContactsFiltered();
                await App.Preferences.SetContactsAndGroupsDisplay(DisplayContactFlags);
                // Closes the sort and filter popup once the choice is applied.
                await MopupService.Instance.PopAllAsync();
            }
            catch (Exception e)
            {
                App.Analytics.LogException("CreateContactGroupViewModel.OnFilter", e);
            }
            finally
            {
                IsBusy = false;
            }
        }
        private async Task OnSort(string sorting)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // "NAME" selects first-name sorting, and no key here selects LastName; that type
                // can still come from the saved preference in Init.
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
                // Saved so the next Init reuses the choice.
                await App.Preferences.SetContactsSortBy(CurrentContactSorting);
                await MopupService.Instance.PopAllAsync();
            }
            catch (Exception e)
            {
                App.Analytics.LogException("CreateContactGroupViewModel.OnSort", e);
            }
            finally
            {
                IsBusy = false;
            }
        }
        private async Task OnSortDirection(SortDirection direction)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // The direction applies to whichever sort type is current.
                SortingDirection = direction;
                SetContactsFiltered();
                await App.Preferences.SetContactsSortOrder(direction);
                await MopupService.Instance.PopAllAsync();
            }
            catch (Exception e)
            {
                App.Analytics.LogException("CreateContactGroupViewModel.OnSortDirection", e);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
