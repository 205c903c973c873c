/*
 * A view model for choosing the sharing rights (download, import, print, comments) that an album
 * or folder grants, either for newly chosen contacts or groups or for one existing contact being
 * edited. After construction, one of the two Init overloads is called: the list overload sets up
 * the new-share flow, and the ContactItem overload loads the contact's current rights and switches
 * to edit mode. Toggle commands flip the four flags. In edit mode, OnValidate sends the flags to
 * the REST client and copies them onto the contact's AccessRights only after a successful
 * response. The navigation handlers use IsBusy to ignore taps while one is already running.
 */
using CommunityToolkit.Mvvm.Messaging;

using Lorvevo.Core.Resources;
using Lorvevo.Maui.Messages;
using Lorvevo.Models;
using Lorvevo.Models.Rest;
using Lorvevo.Services;
using Lorvevo.Views;
using Lorvevo.Views.Popups;

using Microsoft.Extensions.DependencyInjection;

using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

using Command = Microsoft.Maui.Controls.Command;

namespace Lorvevo.ViewModels
{
    public partial class SharingRightsViewModel : BaseViewModel
    {
        /// <summary>
        /// Set only by the list Init. Title picks the groups or contacts wording depending on
        /// whether this is null.
        /// </summary>
        List<ContactAccess> _selectedContacts;
        /// <summary>
        /// When non-null, OnValidate shares the album; otherwise it uses _folder's Id.
        /// </summary>
        AlbumColumn _albumColumn;
        NavigationFolder _folder;
        /// <summary>
        /// Non-null means edit mode. This changes Title, stops OnCancel from removing the previous
        /// page, and lets OnValidate send the update.
        /// </summary>
        ContactItem _editContactItem;
        bool _allowDownload;
        bool _allowImport;
        bool _allowPrint;
        bool _allowComments;

        public Command BackCommand { get; private set; }
        public Command CancelCommand { get; private set; }
        public Command ContinueCommand { get; private set; }
        public Command AllowDownloadCommand { get; private set; }
        public Command AllowImportCommand { get; private set; }
        public Command AllowPrintCommand { get; private set; }
        public Command AllowCommentsCommand { get; private set; }
        public Command HelpCommand { get; private set; }
        public Command ValidateCommand { get; private set; }

        public ContactItem EditContactItem
        {
            get => _editContactItem;
            set
            {
                SetProperty(ref _editContactItem, value);
            }
        }

        public bool AllowDownload
        {
            get => _allowDownload;
            set
            {
                SetProperty(ref _allowDownload, value);
            }
        }

        public bool AllowImport
        {
            get => _allowImport;
            set
            {
                SetProperty(ref _allowImport, value);
            }
        }

        public bool AllowPrint
        {
            get => _allowPrint;
            set
            {
                SetProperty(ref _allowPrint, value);
            }
        }

        public bool AllowComments
        {
            get => _allowComments;
            set
            {
                SetProperty(ref _allowComments, value);
            }
        }

        public string Title
        {
            get
            {
                // Edit mode wins first. Otherwise a null contact list means groups, so (null item,
                // null list) gives the groups title, and (null item, list) gives the contacts
                // title.
                return EditContactItem == null ? _selectedContacts == null ? CommonStrings.share_groups_title : CommonStrings.share_contacts_title : CommonStrings.sharing_rights_edit_title;
            }
        }

        public SharingRightsViewModel()
        {
            BackCommand = new Command(async () => await OnBack());
            CancelCommand = new Command(async () => await OnCancel());
            ContinueCommand = new Command(async () => await OnContinue());
            HelpCommand = new Command(async () => await OnShowHelp());
            ShowOptionsCommand = new Command(async () => await OnShowOptions());
            ValidateCommand = new Command(async () => await OnValidate());
            // Toggling through the property rather than the field lets SetProperty raise change
            // notification for the bound switch.
            AllowDownloadCommand = new Command(() => AllowDownload = !AllowDownload);
            AllowImportCommand = new Command(() => AllowImport = !AllowImport);
            AllowPrintCommand = new Command(() => AllowPrint = !AllowPrint);
            AllowCommentsCommand = new Command(() => AllowComments = !AllowComments);

            // Download starts enabled and the other three start disabled; the edit Init overwrites
            // all four.
            AllowDownload = true;
            HasOptionsMenu = true;
        }

        public void Init(AlbumColumn albumColumn, NavigationFolder folder, List<ContactAccess> selectedContacts)
        {
            _albumColumn = albumColumn;
            _folder = folder;
            _selectedContacts = selectedContacts;
            // Title is computed from fields whose assignment raises no notification for it, so the
            // change is raised by hand.
            OnPropertyChanged(nameof(Title));
        }

        public void Init(AlbumColumn albumColumn, NavigationFolder folder, ContactItem contactItem)
        {
            _albumColumn = albumColumn;
            _folder = folder;
            EditContactItem = contactItem;
            // Import maps to AllowUpload and Print maps to AllowPrintOrder; OnValidate writes them
            // back with the same mapping. contactItem and its AccessRights must be non-null.
            AllowComments = contactItem.AccessRights.AllowComments;
            AllowDownload = contactItem.AccessRights.AllowDownload;
            AllowImport = contactItem.AccessRights.AllowUpload;
            AllowPrint = contactItem.AccessRights.AllowPrintOrder;
            OnPropertyChanged(nameof(Title));
        }

        async Task OnShowOptions()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                await ShowMenu(new OnlyHelpOptionsPage());
            }
            catch (System.Exception ex)
            {
                App.Analytics.LogException("SharingRightsViewModel.OnShowOptions", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task OnShowHelp()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // Closes the top popup without animation before the help page is pushed as a
                // modal.
                if (Mopups.Services.MopupService.Instance.PopupStack.Count > 0)
                {
                    await Mopups.Services.MopupService.Instance.PopAsync(false);
                }

                var helpPage = new HelpPage();
                ((HelpViewModel)helpPage.BindingContext).Init("share_big_white.png", "share_big.png", CommonStrings.help_title_choose_right, CommonStrings.help_text_choose_right);
                await Navigation.PushModalAsync(new Microsoft.Maui.Controls.NavigationPage(helpPage));
                App.Analytics.LogEvent("Help", new Dictionary<string, string>() { { "page", "ShareingRights" } });

            }
            catch (System.Exception ex)
            {
                App.Analytics.LogException("SharingRightsViewModel.OnShowHelp", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task OnBack()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                await Navigation.PopAsync();
            }
            catch (System.Exception ex)
            {
                App.Analytics.LogException("SharingRightsViewModel.OnBack", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        protected override async Task OnCancel()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // In the new-share flow, the page below this one is also removed, so a single pop
                // goes back two levels. This needs at least two pages on the stack. In edit mode,
                // only this page is popped.
                if (EditContactItem == null)
                    Navigation.RemovePage(Navigation.NavigationStack[Navigation.NavigationStack.Count - 2]);

                await Navigation.PopAsync();
            }
            catch (System.Exception ex)
            {
                App.Analytics.LogException("ShareInvitationViewModel.OnCancel", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task OnValidate()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // The page is popped before any request. In the new-share flow nothing else
                // happens. In edit mode, the request and the toasts run after the page has closed.
                await Navigation.PopAsync();

                if (EditContactItem == null)
                    return;

                bool responseFailed = false;
                if (EditContactItem.IsGroup)
                {
                    ResponseResultGeneric<ShareToContactGroupResponse> response = null;
                    // The album takes precedence over the folder when both are set.
                    if (_albumColumn != null)
                        response = await App.RestClient.ShareAlbumToContactGroup(_albumColumn.Id, EditContactItem.Id, AllowDownload, AllowImport, AllowPrint, AllowComments);
                    else
                        response = await App.RestClient.ShareFolderToContactGroup(_folder.Id, EditContactItem.Id, AllowDownload, AllowImport, AllowPrint, AllowComments);

                    // Only HTTP 200 with a non-null Result counts as success; any other status,
                    // including other 2xx codes, counts as failed.
                    responseFailed = response.StatusCode != HttpStatusCode.OK || response.Result == null;
                }
                else
                {
                    ResponseResultGeneric<ShareToContactResponse> response = null;
                    if(_albumColumn != null)
                        response = await App.RestClient.ShareAlbumToContact(_albumColumn.Id, EditContactItem.Id, AllowDownload, AllowImport, AllowPrint, AllowComments);
                    else
                        response = await App.RestClient.ShareFolderToContact(_folder.Id, EditContactItem.Id, AllowDownload, AllowImport, AllowPrint, AllowComments);

                    responseFailed = response.StatusCode != HttpStatusCode.OK || response.Result == null;
                }

                // On failure the contact's AccessRights keep their old values, so the list shows
                // the rights that were in place before the edit.
                if (responseFailed)
                {
                    // If no IToaster is registered, the error is silently not shown.
                    App.Services.GetService<IToaster>()?.ShowError(CommonStrings.sharing_modified_error);
                    return;
                }

                // Local rights are updated only after the server accepted them, using the same
                // field mapping as Init.
                EditContactItem.AccessRights.AllowComments = AllowComments;
                EditContactItem.AccessRights.AllowDownload = AllowDownload;
                EditContactItem.AccessRights.AllowUpload = AllowImport;
                EditContactItem.AccessRights.AllowPrintOrder = AllowPrint;
                App.Services.GetService<IToaster>()?.ShowSuccess(CommonStrings.sharing_modified_ok);
            }
            catch (System.Exception ex)
            {
                App.Analytics.LogException("SharingRightsViewModel.OnValidate", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
