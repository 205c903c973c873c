/*
 * Drives the screen where the user reviews the recipients of a share or message, edits its subject
 * and text, and sends it. One of two Init overloads picks the mode. The first takes ContactAccess
 * entries plus one set of access flags for a new share. The second takes ContactItem entries, each
 * with its own rights, for an update alert, a share or a plain message. Both overloads wait on a
 * task that OnSizeAllocated completes, so the recipient list is filled only after the page has
 * been sized. OnBoxesSizeChanged, OnShowMore and OnShowLess keep the recipient box height between
 * a collapsed and a capped size. OnValidate leaves the page first, then calls the REST client once
 * per recipient, counts successes and failures, shows a toast and broadcasts
 * SharingFinishedMessage.
 */
using CommunityToolkit.Mvvm.Messaging;
using Lorvevo.Core.Resources;
using Lorvevo.Helpers;
using Lorvevo.Models;
using Lorvevo.Models.Rest;
using Lorvevo.Services;
using Lorvevo.Views;
using Lorvevo.Views.CustomViews;
using Lorvevo.Views.Popups;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Mopups.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Lorvevo.ViewModels
{
    /// <summary>
    /// Which of _selectedContacts and _contactsAndGroups is non-null decides the mode: titles, the
    /// send loop in OnValidate and removal in OnRemoveItem all branch on it.
    /// </summary>
    public class ShareInvitationViewModel : BaseViewModel
    {
        /// <summary>
        /// Height the recipient box is clamped to while collapsed; content at or below it needs
        /// neither Show more nor Show less.
        /// </summary>
        private const int MINIMUM_BOXES_HEIGHT = 88;
        /// <summary>
        /// Upper cap on the recipient box height even when expanded; taller content is limited to
        /// this value.
        /// </summary>
        private const int MAXIMUM_BOXES_HEIGHT = 350;

        /// <summary>
        /// Gate awaited by both Init overloads. OnSizeAllocated completes it and then drops the
        /// reference.
        /// </summary>
        private TaskCompletionSource<bool> tcsSize;

        /// <summary>
        /// Layout reported by the last BoxesSizeChanged call; OnShowMore and OnRemoveItem
        /// re-measure their content through it.
        /// </summary>
        private BoxesLayout _boxesLayout;
        private AlbumColumn _albumColumn;
        private NavigationFolder _folder;
        /// <summary>
        /// Set only by the first Init overload, as a copy of the caller's list; OnRemoveItem
        /// removes entries from it.
        /// </summary>
        private List<ContactAccess> _selectedContacts;
        /// <summary>
        /// Set only by the second Init overload and kept as the caller's own list, so
        /// OnRemoveItem's removals also change the caller's list.
        /// </summary>
        private List<ContactItem> _contactsAndGroups;
        /// <summary>
        /// These four flags are applied to every recipient in the first mode; the second mode reads
        /// rights from each ContactItem instead.
        /// </summary>
        private bool _allowDownload;
        private bool _allowImport;
        private bool _allowPrint;
        private bool _allowComments;
        /// <summary>
        /// True after Show more, false after Show less; OnBoxesSizeChanged reads it to decide
        /// whether to clamp the box again.
        /// </summary>
        private bool _isExpanded = false;
        private int _maxBoxesHeight;
        private List<GenericObject> _selectedItems;
        private bool _alertAllContacts = false;
        /// <summary>
        /// Set to true by the second Init overload; OnCancel then skips removing the extra pages
        /// beneath this one.
        /// </summary>
        private bool _onlySendMessage;
        private bool _canSendMessage;
        /// <summary>
        /// Defaults to on. In the first mode, turning it off sends null subject and text and no
        /// copy to the sender.
        /// </summary>
        private bool _sendInvite = true;
        /// <summary>
        /// Only takes effect in the first mode when SendInvite is also on; the second mode passes
        /// it as is.
        /// </summary>
        private bool _copyMe = true;
        private string _subject;
        private string _inviteText;
        private bool _canCollapse;
        private bool _canExpand;


        #region Commands

        public Command BackCommand { private set; get; }

        public Command CancelCommand { private set; get; }

        public Command ValidateCommand { private set; get; }

        public Command<GenericObject> ItemRemoveTappedCommand { private set; get; }

        public Command ShowLessCommand { private set; get; }

        public Command ShowMoreCommand { private set; get; }

        public Command<BoxesLayout> BoxesSizeChanged { private set; get; }

        public Command HelpCommand { private set; get; }

        public Command SendInviteCommand { private set; get; }
        public Command CopyMeCommand { private set; get; }

        #endregion

        #region Properties

        public int MaxBoxesHeight
        {
            get
            {
                return _maxBoxesHeight;
            }
            set
            {
                SetProperty(ref _maxBoxesHeight, value);
                OnPropertyChanged(nameof(MaxBoxesHeight));
            }
        }

        public List<GenericObject> SelectedItems
        {
            get
            {
                return _selectedItems;
            }
            set
            {
                SetProperty(ref _selectedItems, value);
                OnPropertyChanged(nameof(MaxBoxesHeight));
            }
        }

        public bool AlertAllContacts
        {
            get
            {
                return _alertAllContacts;
            }
            set
            {
                SetProperty(ref _alertAllContacts, value);
            }
        }

        public bool OnlySendMessage
        {
            get
            {
                return _onlySendMessage;
            }
            set
            {
                SetProperty(ref _onlySendMessage, value);
            }
        }

        public bool CanSendMessage
        {
            get
            {
                return _canSendMessage;
            }
            set
            {
                SetProperty(ref _canSendMessage, value);
            }
        }

        public bool SendInvite
        {
            get
            {
                return _sendInvite;
            }
            set
            {
                SetProperty(ref _sendInvite, value);
            }
        }

        public bool CopyMe
        {
            get
            {
                return _copyMe;
            }
            set
            {
                SetProperty(ref _copyMe, value);
            }
        }

        public string Subject
        {
            get
            {
                return _subject;
            }
            set
            {
                SetProperty(ref _subject, value);
            }
        }

        public string InviteText
        {
            get
            {
                return _inviteText;
            }
            set
            {
                SetProperty(ref _inviteText, value);
            }
        }

        public bool CanCollapse
        {
            get
            {
                return _canCollapse;
            }
            set
            {
                SetProperty(ref _canCollapse, value);
            }
        }

        public bool CanExpand
        {
            get
            {
                return _canExpand;
            }
            set
            {
                SetProperty(ref _canExpand, value);
            }
        }

        /// <summary>
        /// Checks run in a fixed order: the update-alert title wins over the message title, and the
        /// second mode is checked before _selectedContacts. So the groups title shows only when
        /// neither list has been set.
        /// </summary>
        public string Title
        {
            get
            {
                if (AlertAllContacts)
                    return CommonStrings.manage_sharing_title_alert_update;
                else if (_contactsAndGroups != null)
                    return CommonStrings.share_invite_send_message;
                else if (_selectedContacts == null)
                    return CommonStrings.share_groups_title;
                else
                    return CommonStrings.share_contacts_title;
            }
        }

        /// <summary>
        /// In the second mode the first entry alone picks the contact or group wording; an empty
        /// list falls through to the group wording.
        /// </summary>
        public string ListTitle
        {
            get
            {
                if (_contactsAndGroups != null)
                {
                    if (AlertAllContacts)
                        return CommonStrings.manage_sharing_alert_update_selected;
                    else if (_contactsAndGroups != null && _contactsAndGroups.Count > 0 && !_contactsAndGroups[0].IsGroup)
                        return CommonStrings.share_contacts_selected_contact;
                    else
                        return CommonStrings.share_groups_selected_group;
                }
                else if (_selectedContacts == null)
                    return CommonStrings.share_groups_selected_groups;
                else
                    return CommonStrings.share_contacts_selected_contacts;
            }
        }

        #endregion

        /// <summary>
        /// Wires each command to its handler and creates the size gate that the Init overloads
        /// await.
        /// </summary>
        public ShareInvitationViewModel()
        {
            BackCommand = new Command(async () => await OnBack());
            CancelCommand = new Command(async () => await OnCancel());
            ValidateCommand = new Command(async () => await OnValidate());
            ItemRemoveTappedCommand = new Command<GenericObject>((o) => OnRemoveItem(o));
            ShowLessCommand = new Command(OnShowLess);
            ShowMoreCommand = new Command(OnShowMore);
            BoxesSizeChanged = new Command<BoxesLayout>((sl) => OnBoxesSizeChanged(sl));
            // Shows the options menu, which OnShowOptions builds from a help-only page.
            ShowOptionsCommand = new Command(async () => await OnShowOptions());
            HelpCommand = new Command(async () => await OnShowHelp());
            SendInviteCommand = new Command(() => OnToggleSendInvite());
            CopyMeCommand = new Command(() => OnToggleCopyMe());

            // Tells the base view model that this page has an options menu.
            HasOptionsMenu = true;

            tcsSize = new TaskCompletionSource<bool>();
        }

        /// <summary>
        /// Recomputes the box height and which toggle to show. Example: content 200 gives min(200,
        /// 350) = 200; while collapsed that exceeds 88, so CanExpand is set and the height is
        /// clamped back to 88. When expanded, content 500 gives 350 with CanCollapse set. Content
        /// 60 stays at 60 and both toggles are hidden.
        /// </summary>
        private void OnBoxesSizeChanged(BoxesLayout bl)
        {
            try
            {
                _boxesLayout = bl;
                // The layout is stored before measuring so OnShowMore can re-measure it later.
                MaxBoxesHeight = Math.Min(bl.GetContentHeight(), MAXIMUM_BOXES_HEIGHT);
                if (MaxBoxesHeight > MINIMUM_BOXES_HEIGHT && !_isExpanded)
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
            catch (Exception ex)
            {
                App.Analytics.LogException($"{nameof(ShareInvitationViewModel)}.OnContactsSizeChanged", ex);
            }
        }

        /// <summary>
        /// Releases any Init waiting on the size gate. TrySetResult does not throw if the task is
        /// already complete, and nulling the field makes later calls do nothing.
        /// </summary>
        public override void OnSizeAllocated()
        {
            base.OnSizeAllocated();
            tcsSize?.TrySetResult(true);
            tcsSize = null;
        }

        /// <summary>
        /// First mode: a new share of an album or folder with one set of access flags. The subject
        /// and text are built right away from the album label, or the folder label when no album is
        /// given. The recipient list waits until the page has been sized.
        /// </summary>
        public async Task Init(AlbumColumn albumColumn, NavigationFolder folder, List<ContactAccess> selectedContacts, bool allowDownload, bool allowImport, bool allowPrint, bool allowComments)
        {
            _albumColumn = albumColumn;
            _folder = folder;
            string objLabel = _albumColumn?.Label ?? _folder.Label;
            // The folder subject is used only when no album is given, but the body text picks the
            // folder wording whenever a folder is given. So when both are set, the subject follows
            // the album and the text follows the folder.
            string subjectSuffix = _albumColumn == null ? CommonStrings.share_invitation_folder_subject : CommonStrings.share_invitation_default_subject;
            Subject = $"'{objLabel}' {subjectSuffix}";
            string textSuffix = _folder == null ? CommonStrings.share_invitation_default_text_2 : CommonStrings.share_invitation_default_text_3;
            // Turns each two-character backslash-n sequence in the resource text into a real
            // newline.
            textSuffix = textSuffix.Replace("\\n", "\n");
            InviteText = $"{CommonStrings.share_invitation_default_text} \"{objLabel}\" {textSuffix}";
            _allowDownload = allowDownload;
            _allowImport = allowImport;
            _allowPrint = allowPrint;
            _allowComments = allowComments;
            await tcsSize.Task;
            // Copies the caller's list, so removals here leave the caller's list as it was.
            _selectedContacts = new List<ContactAccess>(selectedContacts);
            SelectedItems = new List<GenericObject>(_selectedContacts.Select(x =>
            {
                // Contacts without a name are shown by their email address.
                return new GenericObject(x.Id, string.IsNullOrEmpty(x.Name) ? x.Email : x.Name, true);
            }));
            // Sending is possible once any recipient has an email address or is a group.
            CanSendMessage = _selectedContacts.FirstOrDefault(x => !string.IsNullOrEmpty(x.Email) || x.IsGroup) != null;
            // Title and ListTitle are computed from fields, so change notifications are raised by
            // hand after the lists are set.
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(ListTitle));
        }

        /// <summary>
        /// Second mode: each ContactItem carries its own access rights. With an album or folder it
        /// shares or sends an update alert. With neither, it sends a plain message whose back
        /// action closes the modal.
        /// </summary>
        public async Task Init(AlbumColumn albumColumn, NavigationFolder folder, List<ContactItem> contactsAndGroups, bool alertAllContacts)
        {
            _albumColumn = albumColumn;
            _folder = folder;
            AlertAllContacts = alertAllContacts;
            _contactsAndGroups = contactsAndGroups;
            // Marks this mode for OnCancel, which then pops only this page.
            OnlySendMessage = true;
            if (_albumColumn != null || _folder != null)
            {
                string subjectSuffix = string.Empty;
                string objLabel = _albumColumn?.Label ?? _folder.Label;
                if (AlertAllContacts)
                {
                    subjectSuffix = _albumColumn == null ? CommonStrings.share_invitation_folder_subject_update : CommonStrings.share_invitation_album_subject_update;
                    string textSuffix = _folder == null ? CommonStrings.share_invitation_update_album_text_1 : CommonStrings.share_invitation_update_folder_text_1;
                    // Update alerts use the update wording. Each resource part has its backslash-n
                    // sequences converted and is trimmed before the label is inserted between the
                    // parts in quotes.
                    InviteText = $"{textSuffix.Replace("\\n", "\n").Trim()} \"{objLabel}\" {CommonStrings.share_invitation_update_album_text_2.Replace("\\n", "\n").Trim()}";
                }
                else
                {
                    subjectSuffix = _albumColumn == null ? CommonStrings.share_invitation_folder_subject : CommonStrings.share_invitation_default_subject;
                    string textSuffix = _folder == null ? CommonStrings.share_invitation_default_text_2 : CommonStrings.share_invitation_default_text_3;
                    InviteText = $"{CommonStrings.share_invitation_default_text} \"{objLabel}\" {textSuffix.Replace("\\n", "\n").Trim()}";
                }
                Subject = $"'{objLabel}' {subjectSuffix}";
            }
            else
            {
                // With nothing to share the page acts as a standalone modal message composer, so
                // OnBack and OnCancel pop the modal.
                BackIsClose = true;
                Subject = CommonStrings.send_message_default_subject;
                InviteText = CommonStrings.send_message_default_text;
            }
            await tcsSize.Task;
            List<GenericObject> items = new();
            foreach (ContactItem c in _contactsAndGroups)
            {
                string label = c.Label;
                if (string.IsNullOrEmpty(label))
                {
                    label = c.Email;
                }
                // Entries without a label fall back to their email address. The third argument
                // follows AlertAllContacts, unlike the first mode, which passes true.
                items.Add(new GenericObject(c.Id, label, AlertAllContacts));
            }
            SelectedItems = items;
            CanSendMessage = _contactsAndGroups.FirstOrDefault(x => !string.IsNullOrEmpty(x.Email) || x.IsGroup) != null;
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(ListTitle));
        }
        
        /// <summary>
        /// The IsBusy guard, shared by every handler here, drops taps made while another command is
        /// still running.
        /// </summary>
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
                App.Analytics.LogException($"{nameof(ShareInvitationViewModel)}.{nameof(OnShowOptions)}", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Closes the top popup without animation if one is open, then shows the help page modally
        /// inside a NavigationPage and logs a help event for this screen.
        /// </summary>
        private async Task OnShowHelp()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            try
            {
                if (MopupService.Instance.PopupStack.Count > 0) await MopupService.Instance.PopAsync(false);

                HelpPage helpPage = new ();
                (helpPage.BindingContext as HelpViewModel).Init("share_big_white.png", "share_big.png", CommonStrings.help_title_share_invite, CommonStrings.help_text_share_invite);

                await Navigation.PushModalAsync(new NavigationPage(helpPage));
                App.Analytics.LogEvent("Help", new Dictionary<string, string> { { "page", "ShareInvitation" } });
            }
            catch (Exception ex)
            {
                App.Analytics.LogException($"{nameof(ShareInvitationViewModel)}.{nameof(OnShowHelp)}", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Expands the box to its full content height, capped at 350, using the layout stored by
        /// OnBoxesSizeChanged.
        /// </summary>
        private void OnShowMore()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            try
            {
                _isExpanded = true;
                CanExpand = false;
                CanCollapse = true;
                MaxBoxesHeight = Math.Min(_boxesLayout.GetContentHeight(), MAXIMUM_BOXES_HEIGHT);
                OnPropertyChanged(nameof(MaxBoxesHeight));
            }
            catch (Exception ex)
            {
                App.Analytics.LogException($"{nameof(ShareInvitationViewModel)}.{nameof(OnShowMore)}", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Collapses the box back to the 88 minimum and offers Show more again.
        /// </summary>
        private void OnShowLess()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            try
            {
                _isExpanded = false;
                CanExpand = true;
                CanCollapse = false;
                MaxBoxesHeight = MINIMUM_BOXES_HEIGHT;
                OnPropertyChanged(nameof(MaxBoxesHeight));
            }
            catch (Exception ex)
            {
                App.Analytics.LogException($"{nameof(ShareInvitationViewModel)}.{nameof(OnShowLess)}", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Pops the modal when the page was opened as a standalone message composer, and the
        /// navigation stack otherwise.
        /// </summary>
        private async Task OnBack()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            try
            {
                if (BackIsClose)
                {
                    await Navigation.PopModalAsync();
                    return;
                }
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                App.Analytics.LogException($"{nameof(ShareInvitationViewModel)}.{nameof(OnBack)}", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Outside the second mode, the two pages directly beneath this one are removed before
        /// popping. Example: stack [A, B, C, D] with length 4 removes index 2 (C), leaving [A, B,
        /// D]. It then removes index 1 (B), leaving [A, D], and the pop lands on A. The length is
        /// captured once, and the second index still points one page lower because only a page
        /// above it was removed.
        /// </summary>
        protected override async Task OnCancel()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            try
            {
                if (BackIsClose)
                {
                    await Navigation.PopModalAsync();
                    return;
                }
                if (!OnlySendMessage)
                {
                    // Needs at least three pages on the stack for both indexes to exist.
                    var lengthStack = Navigation.NavigationStack.Count;
                    Navigation.RemovePage(Navigation.NavigationStack[lengthStack - 2]);
                    Navigation.RemovePage(Navigation.NavigationStack[lengthStack - 3]);
                }
                await Navigation.PopAsync();
            }
            catch (Exception ex)
            {
                App.Analytics.LogException($"{nameof(ShareInvitationViewModel)}.{nameof(OnCancel)}", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Checks the subject, text and selection first. It then navigates away before sending, so
        /// the requests run after the page has closed and results reach the user only through
        /// toasts and SharingFinishedMessage.
        /// </summary>
        private async Task OnValidate()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            try
            {
                if (string.IsNullOrEmpty(Subject) || string.IsNullOrEmpty(InviteText))
                {
                    App.Services.GetService<IToaster>()?.ShowError(CommonStrings.message_contacts_no_text);
                    return;
                }
                if ((SelectedItems?.Count ?? 0) == 0)
                {
                    App.Services.GetService<IToaster>()?.ShowError(CommonStrings.share_contacts_no_selection);
                    return;
                }

                // This token is passed only to the contact-creation calls; the share and message
                // calls take none.
                var ct = GetCancellationToken();

                //On revient si besoin sur l'autre page de console de gestion
                if (Navigation.NavigationStack.Count(x => x is ManageSharingPage) == 0)
                {
                    // With no ManageSharingPage on the stack the page was shown modally, so the
                    // modal is popped.
                    await Navigation.PopModalAsync();
                }
                else
                {
                    await Navigation.PopUntilDestination(typeof(ManageSharingPage));
                }
               
                // The in-progress toast appears only in the first mode.
                if (_selectedContacts != null)
                {
                    App.Services.GetService<IToaster>()?.ShowSuccess(_albumColumn != null ? CommonStrings.share_invitation_in_progress : CommonStrings.share_folder_invitation_in_progress, false);
                }
                // Together these pick the final toast: no success gives a full error, success with
                // failures gives a partial error, and otherwise success.
                bool anyError = false;
                bool anySuccess = false;
                if (_selectedContacts != null)
                {
                    foreach (ContactAccess ca in _selectedContacts)
                    {
                        if (!ca.IsGroup)
                        {
                            Models.Rest.Contact contact = ca.Contact;
                            // A contact not yet on the server is created first from the entry's
                            // name and email. Only a 201 with a body counts as success; otherwise
                            // the recipient is marked failed and skipped.
                            if (contact == null && ca.Access != null)
                            {
                                var resRestC = await App.RestClient.CreateContact(new Models.Rest.Contact { Firstname = ca.Name, Email = ca.Email }, ct, false);
                                if (resRestC.StatusCode == HttpStatusCode.Created && resRestC.Result != null)
                                {
                                    contact = resRestC.Result;
                                }
                                else
                                {
                                    anyError = true;
                                    continue;
                                }
                            }
                            else if (contact.IsFromDevice || contact.NewContact)
                            {
                                var resRestC = await App.RestClient.CreateContact(contact, ct, false);
                                if (resRestC.StatusCode == HttpStatusCode.Created && resRestC.Result != null)
                                {
                                    contact = resRestC.Result;
                                }
                                else
                                {
                                    anyError = true;
                                    continue;
                                }
                            }
                            ResponseResultGeneric<ShareToContactResponse> resRest = null;
                            if (_albumColumn != null)
                            {
                                // When SendInvite is off, null subject and text are passed and no
                                // copy is sent, so the share is made with no invitation text.
                                resRest = await App.RestClient.ShareAlbumToContact(_albumColumn.Id, contact.Contactid, _allowDownload, _allowImport, _allowPrint, _allowComments, SendInvite ? Subject : null, SendInvite ? InviteText : null, SendInvite && CopyMe);
                            }
                            else
                            {
                                resRest = await App.RestClient.ShareFolderToContact(_folder.Id, contact.Contactid, _allowDownload, _allowImport, _allowPrint, _allowComments, SendInvite ? Subject : null, SendInvite ? InviteText : null, SendInvite && CopyMe);
                            }
                            // A share counts as successful only with 200 and a non-null body.
                            if (resRest.StatusCode != HttpStatusCode.OK || resRest.Result == null)
                            {
                                anyError = true;
                                continue;
                            }
                        }
                        else
                        {
                            ResponseResultGeneric<ShareToContactGroupResponse> resRest = null;
                            if (_albumColumn != null)
                            {
                                // Groups are shared by the group's own id, with the same flags and
                                // invitation gating as single contacts.
                                resRest = await App.RestClient.ShareAlbumToContactGroup(_albumColumn.Id, ca.Group.GroupId, _allowDownload, _allowImport, _allowPrint, _allowComments, SendInvite ? Subject : null, SendInvite ? InviteText : null, SendInvite && CopyMe);
                            }
                            else
                            {
                                resRest = await App.RestClient.ShareFolderToContactGroup(_folder.Id, ca.Group.GroupId, _allowDownload, _allowImport, _allowPrint, _allowComments, SendInvite ? Subject : null, SendInvite ? InviteText : null, SendInvite && CopyMe);
                            }
                            if (resRest.StatusCode != HttpStatusCode.OK || resRest.Result == null)
                            {
                                anyError = true;
                                continue;
                            }
                        }
                        anySuccess = true;
                    }
                }
                else if (_contactsAndGroups != null)
                {
                    foreach (ContactItem contactItem in _contactsAndGroups)
                    {
                        if (contactItem.IsGroup)
                        {
                            ResponseResultGeneric<ShareToContactGroupResponse> response = null;
                            if (_albumColumn != null)
                            {
                                // In the second mode the subject, text and CopyMe go out
                                // unconditionally, and the rights come from each item.
                                response = await App.RestClient.ShareAlbumToContactGroup(_albumColumn.Id, contactItem.Id, contactItem.AccessRights.AllowDownload, contactItem.AccessRights.AllowUpload, contactItem.AccessRights.AllowPrintOrder, contactItem.AccessRights.AllowComments, Subject, InviteText, CopyMe);
                            }
                            else if (_folder != null)
                            {
                                response = await App.RestClient.ShareFolderToContactGroup(_folder.Id, contactItem.Id, contactItem.AccessRights.AllowDownload, contactItem.AccessRights.AllowUpload, contactItem.AccessRights.AllowPrintOrder, contactItem.AccessRights.AllowComments, Subject, InviteText, CopyMe);
                            }
                            else
                            {
                                // With no album or folder, a plain message is sent. A 201 is
                                // turned into a synthetic 200 response with an empty body so the
                                // common check below counts it as success. Any other status leaves
                                // the response null, which counts as a failure.
                                var resultSend = await App.RestClient.SendMessageToContactGroup(contactItem.Id, Subject, InviteText, CopyMe);
                                if (resultSend.StatusCode == HttpStatusCode.Created)
                                {
                                    response = new ResponseResultGeneric<ShareToContactGroupResponse>(HttpStatusCode.OK, new ShareToContactGroupResponse(), null, null, -1, false);
                                }
                            }
                            // Covers the null case, so a failed message send is counted as an
                            // error and does not throw.
                            if (response == null || response.StatusCode != HttpStatusCode.OK || response.Result == null)
                            {
                                anyError = true;
                                continue;
                            }
                        }
                        else
                        {
                            ResponseResultGeneric<ShareToContactResponse> response = null;
                            if (_albumColumn != null)
                            {
                                response = await App.RestClient.ShareAlbumToContact(_albumColumn.Id, contactItem.Id, contactItem.AccessRights.AllowDownload, contactItem.AccessRights.AllowUpload, contactItem.AccessRights.AllowPrintOrder, contactItem.AccessRights.AllowComments, Subject, InviteText, CopyMe);
                            }
                            else if (_folder != null)
                            {
                                response = await App.RestClient.ShareFolderToContact(_folder.Id, contactItem.Id, contactItem.AccessRights.AllowDownload, contactItem.AccessRights.AllowUpload, contactItem.AccessRights.AllowPrintOrder, contactItem.AccessRights.AllowComments, Subject, InviteText, CopyMe);
                            }
                            else
                            {
                                // Same conversion as for groups: only a 201 from the
                                // single-contact message call is treated as success.
                                var resultSend = await App.RestClient.SendMessageToContact(contactItem.Id, Subject, InviteText, CopyMe);
                                if (resultSend.StatusCode == HttpStatusCode.Created)
                                {
                                    response = new ResponseResultGeneric<ShareToContactResponse>(HttpStatusCode.OK, new ShareToContactResponse(), null, null,-1, false);
                                }
                            }
                            if (response == null || response.StatusCode != HttpStatusCode.OK || response.Result == null)
                            {
                                anyError = true;
                                continue;
                            }
                        }
                        anySuccess = true;
                    }
                }
                if (!anySuccess)
                {
                    // Error wording follows the target: album, else folder, else plain message.
                    App.Services.GetService<IToaster>()?.ShowError(_albumColumn != null ? CommonStrings.share_invitation_error : _folder != null ? CommonStrings.share_folder_invitation_error : CommonStrings.send_message_error);
                }
                else if (anyError)
                {
                    // The partial-failure wording has only album and folder variants, so a
                    // plain-message batch with some failures shows the folder wording.
                    App.Services.GetService<IToaster>()?.ShowError(_albumColumn != null ? CommonStrings.share_invitation_error_some : CommonStrings.share_folder_invitation_error_some);
                    WeakReferenceMessenger.Default.Send(new Maui.Messages.SharingFinishedMessage(true));
                    // The count comes from _selectedContacts, so second-mode sends are logged with
                    // 0.
                    App.Analytics.LogEvent("SharedAlbum", new Dictionary<string, string>() { { "NumberContactsAndGroups", (_selectedContacts?.Count ?? 0).ToString()} });
                }
                else
                {
                    App.Services.GetService<IToaster>()?.ShowSuccess(_albumColumn != null ? CommonStrings.share_invitation_success : _folder != null ? CommonStrings.share_folder_invitation_success : CommonStrings.send_message_success, false);
                    WeakReferenceMessenger.Default.Send(new Maui.Messages.SharingFinishedMessage(true));
                    App.Analytics.LogEvent("SharedAlbum", new Dictionary<string, string>() { { "NumberContactsAndGroups", (_selectedContacts?.Count ?? 0).ToString() } });
                }
            }
            catch (Exception ex)
            {
                App.Analytics.LogException($"{nameof(ShareInvitationViewModel)}.{nameof(OnValidate)}", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Replaces SelectedItems with a new list instead of changing it in place, so the setter
        /// raises a change notification. It then removes the matching entry from whichever backing
        /// list is in use and recomputes CanSendMessage.
        /// </summary>
        private void OnRemoveItem(GenericObject obj)
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            try
            {
                List<GenericObject> newItems = new List<GenericObject>(SelectedItems);
                newItems.Remove(obj);
                SelectedItems = newItems;
                // If the content now fits under the collapsed height, Show more is hidden.
                if (_boxesLayout != null && CanExpand)
                {
                    double height = _boxesLayout.GetContentHeight();
                    if (height < MINIMUM_BOXES_HEIGHT)
                    {
                        CanExpand = false;
                    }
                }
                if (_contactsAndGroups != null)
                {
                    // Matched by Id; if nothing matches, Find returns null and removing null
                    // leaves the list unchanged.
                    _contactsAndGroups.Remove(_contactsAndGroups.Find(x => x.Id.Equals(obj.Id)));
                    CanSendMessage = _contactsAndGroups.FirstOrDefault(x => !string.IsNullOrEmpty(x.Email) || x.IsGroup) != null;
                }
                else if (_selectedContacts != null)
                {
                    // Entries with a null Id are skipped when matching.
                    _selectedContacts.Remove(_selectedContacts.Find(x => x.Id != null && x.Id.Equals(obj.Id)));

                    CanSendMessage = _selectedContacts.FirstOrDefault(x => !string.IsNullOrEmpty(x.Email) || x.IsGroup) != null;
                }
            }
            catch (Exception ex)
            {
                App.Analytics.LogException($"{nameof(ShareInvitationViewModel)}.{nameof(OnRemoveItem)}", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Flips SendInvite, which controls whether first-mode shares carry the subject, text and
        /// copy-to-sender.
        /// </summary>
        private void OnToggleSendInvite()
        {
            SendInvite = !SendInvite;
        }
        /// <summary>
        /// Flips CopyMe, which first-mode shares apply only while SendInvite is on.
        /// </summary>
        private void OnToggleCopyMe()
        {
            CopyMe = !CopyMe;
        }
    }
}
