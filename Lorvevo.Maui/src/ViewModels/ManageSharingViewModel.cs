/*
 * Lets the user view and revoke who an album or folder is shared with, by listing the contact
 * groups and single contacts that have access and offering per-entry and bulk actions. Init picks
 * the album or folder and starts LoadContacts, which fills AllContacts from two REST calls.
 * Tapping an entry stores it in _selectedItem and opens an options popup bound to this view model.
 * That popup leads to editing rights, messaging, or a confirm popup whose Validate step runs the
 * removal chosen by _confirmType. Most commands share the IsBusy guard from the base view model,
 * so only one of them runs at a time.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Lorvevo.Core.Resources;
using Lorvevo.Maui.Messages;
using Lorvevo.Models;
using Lorvevo.Models.Rest;
using Contact = Lorvevo.Models.Rest.Contact;
using Lorvevo.Services;
using Lorvevo.Views;
using Lorvevo.Views.Popups;
using Microsoft.Extensions.DependencyInjection;
using Mopups.Pages;
using Mopups.Services;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;

namespace Lorvevo.ViewModels
{
    /// <summary>
    /// View model for the manage-sharing screen; the options, confirm and contact-options popups it
    /// opens all use this same instance as their BindingContext.
    /// </summary>
    public class ManageSharingViewModel : BaseViewModel
    {
        /// <summary>
        /// When set, album endpoints and album access rules are used; otherwise every call goes
        /// through _folder, so album takes precedence if both are given.
        /// </summary>
        private AlbumColumn _albumColumn;
        private NavigationFolder _folder;
        /// <summary>
        /// Set just before the confirm popup is pushed, and read later by ConfirmMessage and
        /// OnValidate to decide between removing one entry or all of them.
        /// </summary>
        private ManageSharingConfirmType _confirmType;
        /// <summary>
        /// Entry last tapped in the list; the option texts, the confirm message and the edit,
        /// message and remove actions all read it.
        /// </summary>
        private ContactItem _selectedItem;

        private string _albumName;
        /// <summary>
        /// Holds groups first, then single contacts; it is always replaced with a new list and
        /// never changed in place, so SetProperty raises a change notification and the view
        /// refreshes.
        /// </summary>
        private List<ContactItem> _allContacts;
        private bool _isAlbum;

        public Command BackCommand { get; private set; }
        public Command ShareContactsCommand { get; private set; }
        public Command HelpCommand { get; private set; }
        public Command RemoveAllCommand { get; private set; }
        public Command RefreshCommand { get; private set; }
        public Command RemoveCommand { get; private set; }
        public Command EditCommand { get; private set; }
        public Command MessageCommand { get; private set; }
        public Command CancelCommand { get; private set; }
        public Command ValidateCommand { get; private set; }
        public Command AlertAllCommand { get; private set; }
        public Command<ContactItem> OptionsTappedCommand { get; private set; }

        public string AlbumName
        {
            get { return _albumName; }
            set { SetProperty(ref _albumName, value); }
        }

        public List<ContactItem> AllContacts
        {
            get { return _allContacts; }
            set { SetProperty(ref _allContacts, value); }
        }

        public bool IsAlbum
        {
            get { return _isAlbum; }
            set { SetProperty(ref _isAlbum, value); }
        }

        public string Title
        {
            get { return CommonStrings.manage_sharing_title; }
        }

        /// <summary>
        /// When nothing is selected, the null check falls through to the single-contact wording;
        /// the same holds for the two text properties below.
        /// </summary>
        public string EditContactText
        {
            get
            {
                if (_selectedItem?.IsGroup ?? false)
                {
                    return CommonStrings.contact_group_option_modify_rights;
                }
                return CommonStrings.contact_option_modify_rights;
            }
        }

        public string DeleteContactText
        {
            get
            {
                if (_selectedItem?.IsGroup ?? false)
                {
                    return CommonStrings.contact_group_option_remove_share;
                }
                return CommonStrings.contact_option_remove_share;
            }
        }

        public string MessageContactText
        {
            get
            {
                if (_selectedItem?.IsGroup ?? false)
                {
                    return CommonStrings.contact_group_option_send_message;
                }
                return CommonStrings.contact_option_send_message;
            }
        }

        /// <summary>
        /// Shown by the confirm popup; RemoveAll has one fixed message, and any other type picks
        /// the group or contact wording from the selected entry.
        /// </summary>
        public string ConfirmMessage
        {
            get
            {
                if (_confirmType == ManageSharingConfirmType.RemoveAll)
                {
                    return CommonStrings.manage_sharing_confirm_delete;
                }
                else
                {
                    if (_selectedItem != null && _selectedItem.IsGroup)
                    {
                        return CommonStrings.confirm_remove_group_share;
                    }
                    else
                    {
                        return CommonStrings.confirm_remove_contact_share;
                    }
                }
            }
        }

        /// <summary>
        /// Each command wraps an async handler; errors inside the handlers are caught and logged
        /// there, since Command does not surface them.
        /// </summary>
        public ManageSharingViewModel()
        {
            BackCommand = new Command(async () => await OnBack());
            ShowOptionsCommand = new Command(async () => await OnShowOptions());
            ShareContactsCommand = new Command(async () => await OnShareContacts());
            HelpCommand = new Command(async () => await OnShowHelp());
            RemoveAllCommand = new Command(async () => await OnRemoveAll());
            RefreshCommand = new Command(async () => await OnRefresh());
            RemoveCommand = new Command(async () => await OnRemoveItem());
            EditCommand = new Command(async () => await OnEditItem());
            MessageCommand = new Command(async () => await OnMessageItem());
            // Cancel only closes the top popup and leaves _confirmType and _selectedItem as they
            // were.
            CancelCommand = new Command(async () => await MopupService.Instance.PopAsync(true));
            ValidateCommand = new Command(async () => await OnValidate());
            AlertAllCommand = new Command(async () => await OnAlertAll());
            OptionsTappedCommand = new Command<ContactItem>(async (ci) => await OnOptionsTapped(ci));

            BackIsClose = true;
            HasOptionsMenu = true;
        }

        /// <summary>
        /// Must be called once after construction; the album label is used if there is one, else
        /// the folder label. Loading starts without being awaited, so the page shows at once while
        /// IsRefreshing marks the fetch.
        /// </summary>
        public void Init(AlbumColumn album, NavigationFolder folder)
        {
            _albumColumn = album;
            _folder = folder;
            AlbumName = album?.Label ?? folder?.Label;
            // IsAlbum is true whenever an album is given, even if a folder is passed as well.
            IsAlbum = album != null;
            _ = LoadContacts();
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            // Reloads the list whenever a SharingFinishedMessage arrives. Registration is paired
            // with the Unregister in OnDisappearing, because WeakReferenceMessenger throws if the
            // same recipient registers twice for one message type.
            WeakReferenceMessenger.Default.Register<SharingFinishedMessage>(this, (recipient, message) =>
            {
                if (message != null)
                {
                    _ = LoadContacts();
                }
            });
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();

            // Stops reloads while the page is hidden; messages sent in that time are not replayed
            // when it shows again.
            WeakReferenceMessenger.Default.Unregister<SharingFinishedMessage>(this);
        }

        #region Commands

        /// <summary>
        /// Only checks IsBusy and does not set it; LoadContacts signals its own progress through
        /// IsRefreshing.
        /// </summary>
        async Task OnRefresh()
        {
            if (IsBusy) return;

            await LoadContacts();
        }

        /// <summary>
        /// The selection is stored before the popup is created, so the popup's bindings to
        /// EditContactText, DeleteContactText and MessageContactText read the new entry when the
        /// BindingContext is set.
        /// </summary>
        async Task OnOptionsTapped(ContactItem ci)
        {
            if (IsBusy) return;

            IsBusy = true;

            try
            {
                _selectedItem = ci;

                ManagingContactOptionsPage page = new ManagingContactOptionsPage();
                page.BindingContext = this;
                await MopupService.Instance.PushAsync(page);
            }
            catch (System.Exception ex)
            {
                App.Analytics.LogException("ManageSharingViewModel.OnOptionsTapped", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task OnRemoveItem()
        {
            if (IsBusy) return;

            IsBusy = true;

            try
            {
                // Closes the options popup without animation, if one is open, so that the confirm
                // popup replaces it instead of stacking on top.
                if (MopupService.Instance.PopupStack.Count > 0)
                {
                    await MopupService.Instance.PopAsync(false);
                }

                // Must be set before the confirm popup binds, because ConfirmMessage is read from
                // it then.
                _confirmType = ManageSharingConfirmType.RemoveOne;
                ConfirmPopupPage page = new ConfirmPopupPage(false);
                page.BindingContext = this;
                await MopupService.Instance.PushAsync(page);
            }
            catch (System.Exception ex)
            {
                App.Analytics.LogException("ManageSharingViewModel.OnRemoveItem", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task OnEditItem()
        {
            if (IsBusy) return;

            IsBusy = true;

            try
            {
                if (MopupService.Instance.PopupStack.Count > 0)
                {
                    await MopupService.Instance.PopAsync(false);
                }

                SharingRightsPage page = new SharingRightsPage();
                ((SharingRightsViewModel)page.BindingContext).Init(_albumColumn, _folder, _selectedItem);
                await Navigation.PushAsync(page);
            }
            catch (System.Exception ex)
            {
                App.Analytics.LogException("ManageSharingViewModel.OnEditItem", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Opens the invitation page for only the selected entry, passed as a one-item list.
        /// </summary>
        async Task OnMessageItem()
        {
            if (IsBusy) return;

            IsBusy = true;

            try
            {
                if (MopupService.Instance.PopupStack.Count > 0)
                {
                    await MopupService.Instance.PopAsync(false);
                }

                ShareInvitationPage page = new ShareInvitationPage();
                // The returned task is discarded, so the page is pushed without waiting for the
                // invitation view model to finish initializing.
                _ = ((ShareInvitationViewModel)page.BindingContext).Init(_albumColumn, _folder, new List<ContactItem>() { _selectedItem }, false);
                await Navigation.PushAsync(page);
            }
            catch (System.Exception ex)
            {
                App.Analytics.LogException("ManageSharingViewModel.OnMessageItem", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Fetches groups and contacts for the current album or folder and merges them into one
        /// list. Both requests are started before either is awaited, so they run at the same time.
        /// If either answer is not 200 OK or has no result, an error is shown and AllContacts keeps
        /// its old value. For example, 2 groups and 3 contacts give a 5-item list with the groups
        /// at indexes 0 and 1.
        /// </summary>
        async Task LoadContacts()
        {
            // Uses IsRefreshing and not IsBusy, so OnValidate can call this while it still holds
            // IsBusy.
            IsRefreshing = true;

            try
            {
                var ct = GetCancellationToken();

                List<ContactItem> contacts = new List<ContactItem>();

                Task<ResponseResultGeneric<ListOf<Contact>>> contactTask = null;
                Task<ResponseResultGeneric<ListOf<ContactGroup>>> taskGroups;

                if (_albumColumn != null)
                {
                    contactTask = App.RestClient.GetContactsForAlbum(_albumColumn.Id, ct);
                    taskGroups = App.RestClient.GetContactGroupsForAlbum(_albumColumn.Id, ct);
                }
                else
                {
                    // With no album, _folder is dereferenced here; the exception raised if it is
                    // null is caught below and logged.
                    contactTask = App.RestClient.GetContactsForFolder(_folder.Id, ct);
                    taskGroups = App.RestClient.GetContactGroupsForFolder(_folder.Id, ct);
                }

                var contactsResp = await contactTask;
                var groupsResp = await taskGroups;

                // A cancelled load returns without touching the list; the finally block still
                // clears IsRefreshing.
                if (ct.IsCancellationRequested) return;

                if (contactsResp.StatusCode != HttpStatusCode.OK || contactsResp.Result == null)
                {
                    UtilsMobile.ShowResponseError(contactsResp);
                    return;
                }

                if (groupsResp.StatusCode != HttpStatusCode.OK || groupsResp.Result == null)
                {
                    UtilsMobile.ShowResponseError(groupsResp);
                    return;
                }

                // Groups take the album or folder access rules to match the target, and are
                // flagged IsGroup so later removals call the group endpoints.
                foreach (ContactGroup cg in groupsResp.Result.List)
                {
                    ContactItem item = new ContactItem
                    {
                        Id = cg.GroupId,
                        Label = cg.Label,
                        AccessRights = (_albumColumn != null) ? cg.AlbumAccessRules : cg.FolderAccessRules,
                        IsGroup = true
                    };
                    contacts.Add(item);
                }

                foreach (Contact c in contactsResp.Result.List)
                {
                    ContactItem item = new ContactItem
                    {
                        Id = c.Contactid,
                        Email = c.Email,
                        Label = !string.IsNullOrEmpty(c.FullName) ? c.FullName : c.Login,
                        AccessRights = (_albumColumn != null) ? c.AlbumAccessRules : c.FolderAccessRules
                    };
                    contacts.Add(item);
                }

                AllContacts = contacts;
            }
            catch (System.Exception ex)
            {
                App.Analytics.LogException("ManageSharingViewModel.LoadContacts", ex);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Closes the screen with PopModalAsync, so it expects to be shown as a modal page.
        /// </summary>
        async Task OnBack()
        {
            if (IsBusy) return;

            IsBusy = true;

            try
            {
                await Navigation.PopModalAsync();
            }
            catch (System.Exception ex)
            {
                App.Analytics.LogException("ManageSharingViewModel.OnBack", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Opens the screen's options menu through the base ShowMenu helper.
        /// </summary>
        async Task OnShowOptions()
        {
            if (IsBusy) return;

            IsBusy = true;

            try
            {
                await ShowMenu(new ManageSharingOptionsPage());
            }
            catch (System.Exception ex)
            {
                App.Analytics.LogException("ManageSharingViewModel.OnShowOptions", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Closes any open popup first, then shows the help modally inside its own NavigationPage.
        /// The analytics event is logged only after the push succeeds.
        /// </summary>
        async Task OnShowHelp()
        {
            if (IsBusy) return;

            IsBusy = true;

            try
            {
                if (MopupService.Instance.PopupStack.Count > 0)
                {
                    await MopupService.Instance.PopAsync(false);
                }

                HelpPage page = new HelpPage();
                ((HelpViewModel)page.BindingContext).Init("share_big_white.png", "share_big.png", CommonStrings.help_title_manage_sharing, CommonStrings.help_text_manage_sharing);
                await Navigation.PushModalAsync(new NavigationPage(page));

                App.Analytics.LogEvent("Help", new Dictionary<string, string> { { "page", "ManageSharing" } });
            }
            catch (System.Exception ex)
            {
                App.Analytics.LogException("ManageSharingViewModel.OnShowHelp", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Passes the current AllContacts to the contacts page together with the album or folder.
        /// </summary>
        async Task OnShareContacts()
        {
            if (IsBusy) return;

            IsBusy = true;

            try
            {
                ContactsPage page = new ContactsPage();
                ((ContactsViewModel)page.BindingContext).SetSharingData(_albumColumn, _folder, AllContacts);
                await Navigation.PushAsync(page);
            }
            catch (System.Exception ex)
            {
                App.Analytics.LogException("ManageSharingViewModel.OnShareContacts", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Opens the invitation page for every listed entry at once, with the final flag set to
        /// true where the single-entry path passes false.
        /// </summary>
        async Task OnAlertAll()
        {
            if (IsBusy) return;

            IsBusy = true;

            try
            {
                if (MopupService.Instance.PopupStack.Count > 0)
                {
                    await MopupService.Instance.PopAsync(false);
                }

                ShareInvitationPage page = new ShareInvitationPage();
                // Hands over a copy, so changes the invitation view model makes to its list do not
                // alter AllContacts.
                _ = ((ShareInvitationViewModel)page.BindingContext).Init(_albumColumn, _folder, new List<ContactItem>(AllContacts), true);
                await Navigation.PushAsync(page);
            }
            catch (System.Exception ex)
            {
                App.Analytics.LogException("ManageSharingViewModel.OnAlertAll", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Same flow as OnRemoveItem, but it marks the confirmation as RemoveAll so the confirm
        /// text and OnValidate act on every entry.
        /// </summary>
        async Task OnRemoveAll()
        {
            if (IsBusy) return;

            IsBusy = true;

            try
            {
                if (MopupService.Instance.PopupStack.Count > 0)
                {
                    await MopupService.Instance.PopAsync(false);
                }

                _confirmType = ManageSharingConfirmType.RemoveAll;
                ConfirmPopupPage page = new ConfirmPopupPage(false);
                page.BindingContext = this;
                await MopupService.Instance.PushAsync(page);
            }
            catch (System.Exception ex)
            {
                App.Analytics.LogException("ManageSharingViewModel.OnRemoveAll", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Runs the removal confirmed in the popup. Both busy flags are set for the whole
        /// operation, and the token is taken before any await so every request shares it.
        /// </summary>
        async Task OnValidate()
        {
            if (IsBusy) return;

            IsBusy = true;
            IsRefreshing = true;
            var ct = GetCancellationToken();

            try
            {
                if (MopupService.Instance.PopupStack.Count > 0)
                {
                    await MopupService.Instance.PopAsync(false);
                }

                // Removes entries one at a time, in list order, choosing the group or contact
                // endpoint for each. Only 204 NoContent counts as success; the first other status
                // stops the loop. For example, with 4 entries where the third fails, the first two
                // stay removed, the fourth is never sent, an error toast shows, and the list is
                // reloaded from the server to show what is left.
                if (_confirmType == ManageSharingConfirmType.RemoveAll)
                {
                    bool anyError = false;

                    foreach (var item in AllContacts)
                    {
                        ResponseResultGeneric<object> response = null;
                        if (_albumColumn != null)
                        {
                            if (item.IsGroup)
                            {
                                response = await App.RestClient.RemoveContactGroupFromAlbum(item.Id, _albumColumn.Id, ct);
                            }
                            else
                            {
                                response = await App.RestClient.RemoveContactFromAlbum(item.Id, _albumColumn.Id, ct);
                            }
                        }
                        else
                        {
                            if (item.IsGroup)
                            {
                                response = await App.RestClient.RemoveContactGroupFromFolder(item.Id, _folder.Id, ct);
                            }
                            else
                            {
                                response = await App.RestClient.RemoveContactFromFolder(item.Id, _folder.Id, ct);
                            }
                        }

                        // Cancellation ends the method at once without a toast or reload; the
                        // finally block still clears both flags.
                        if (ct.IsCancellationRequested) return;

                        if (response.StatusCode != HttpStatusCode.NoContent)
                        {
                            anyError = true;
                            break;
                        }
                    }

                    if (anyError)
                    {
                        App.Services.GetService<IToaster>()?.ShowError(CommonStrings.manage_sharing_remove_error);
                        await LoadContacts();
                    }
                    else
                    {
                        App.Services.GetService<IToaster>()?.ShowSuccess(CommonStrings.manage_sharing_remove_success);
                        // After full success the list is emptied locally without a new server
                        // request.
                        AllContacts = new List<ContactItem>();
                    }
                }
                else
                {
                    if (_confirmType == ManageSharingConfirmType.RemoveOne)
                    {
                        // With no selection, nothing is sent and the popup just closes.
                        if (_selectedItem != null)
                        {
                            ResponseResultGeneric<object> response = null;

                            if (_albumColumn != null)
                            {
                                if (_selectedItem.IsGroup)
                                {
                                    response = await App.RestClient.RemoveContactGroupFromAlbum(_selectedItem.Id, _albumColumn.Id, ct);
                                }
                                else
                                {
                                    response = await App.RestClient.RemoveContactFromAlbum(_selectedItem.Id, _albumColumn.Id, ct);
                                }
                            }
                            else
                            {
                                if (_selectedItem.IsGroup)
                                {
                                    response = await App.RestClient.RemoveContactGroupFromFolder(_selectedItem.Id, _folder.Id, ct);
                                }
                                else
                                {
                                    response = await App.RestClient.RemoveContactFromFolder(_selectedItem.Id, _folder.Id, ct);
                                }
                            }

                            if (ct.IsCancellationRequested) return;

                            // On failure the server response is shown with the removal error as
                            // fallback text, and the list stays unchanged.
                            if (response.StatusCode != HttpStatusCode.NoContent)
                            {
                                UtilsMobile.ShowResponseError(response, CommonStrings.manage_sharing_remove_error);
                            }
                            else
                            {
                                App.Services.GetService<IToaster>()?.ShowSuccess(CommonStrings.manage_sharing_remove_success);
                                // Works on a copy and removes the selected item by reference, then
                                // assigns the copy, so the view receives a new list and refreshes.
                                List<ContactItem> newContacts = new List<ContactItem>(AllContacts);
                                newContacts.Remove(_selectedItem);
                                AllContacts = newContacts;
                            }
                        }
                    }
                }

            }
            catch (System.Exception ex)
            {
                App.Analytics.LogException("ManageSharingViewModel.OnValidate", ex);
            }
            finally
            {
                // Both flags are cleared on every exit path, including the early returns on
                // cancellation.
                IsBusy = false;
                IsRefreshing = false;
            }
        }

        #endregion
    }
}
