/*
 * Handles album creation and deletion events, the back button at the tab root, and what happens
 * once the shared confirmation popup is validated. The back handler stores its choice in
 * _confirmationKind and pushes a ConfirmPopupPage bound to this view model. OnConfirmed then
 * switches on that field to do one of four things: delete a folder or an album through
 * App.RestClient, queue an album download, or exit. Each successful deletion shows a toast and
 * reloads the list with ReloadData(false).
 */
using Lorvevo.Core.Resources;
using Lorvevo.Models;
using Lorvevo.Services;
using Lorvevo.Views;
using Lorvevo.Views.Popups;
using Mopups.Services;
using System.Net;

namespace Lorvevo.ViewModels
{
    public partial class MySpaceViewModel
    {
        private async void OnAddItem()
        {
            await CreateAlbum();
        }

        private async void MySpaceViewModel_AlbumDeleted(object sender, EventArgs e)
        {
            await ReloadData(false);
        }

        protected override async void OnAlbumCreated(object sender, EventArgs e)
        {
            base.OnAlbumCreated(sender, e);
            await ReloadData(false);
        }

        /// <summary>
        /// Back at the root of the tab: confirm before leaving the app
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            // Back is intercepted only at the root of a non-guest space with no popup open;
            // otherwise false is returned so it is not consumed here.
            if (IsGuestSpace || Navigation?.NavigationStack.Count > 1 || MopupService.Instance.PopupStack.Count > 0)
            {
                return false;
            }
            _confirmationKind = MySpaceConfirmation.Exit;
            // Not awaited because the method must return a bool at once; the popup's
            // BindingContext is this view model.
            _ = MopupService.Instance.PushAsync(new ConfirmPopupPage(false) { BindingContext = this }, true);
            return true;
        }

        // The user validated the confirmation popup
        private async Task OnConfirmed()
        {
            var ct = GetCancellationToken();
            // The toaster may be missing from the service container, hence the null-conditional
            // calls below.
            var toaster = App.Services.GetService<IToaster>();
            switch (_confirmationKind)
            {
                case MySpaceConfirmation.DeleteFolderAndContent:
                case MySpaceConfirmation.DeleteFolderOnly:
                    var folder = GetCurrentFolder();
                    // Deleting needs at least two entries in FolderStack; with zero or one entry
                    // no request is sent.
                    if (FolderStack.Count < 2)
                    {
                        return;
                    }
                    // The flag chooses between deleting the folder with its content and deleting
                    // the folder alone.
                    var folderResponse = await App.RestClient.DeleteFolder(folder.Id, _confirmationKind == MySpaceConfirmation.DeleteFolderAndContent, ct);
                    // Only 204 No Content counts as success; any other status shows the error and
                    // leaves FolderStack unchanged.
                    if (folderResponse.StatusCode != HttpStatusCode.NoContent)
                    {
                        UtilsMobile.ShowResponseError(folderResponse, CommonStrings.folder_delete_fail);
                        return;
                    }
                    toaster?.ShowSuccess(CommonStrings.folder_delete_success, false);
                    // Drops the last entry before the reload, e.g. [root, A, B] becomes [root, A].
                    FolderStack = FolderStack.GetRange(0, FolderStack.Count - 1);
                    await ReloadData(false);
                    break;
                case MySpaceConfirmation.DownloadAlbum:
                    // Fetches every file of the long-pressed album in custom order, passing the
                    // guest session when one is set.
                    var filesResponse = await App.RestClient.GetAllAlbumFiles(_longPressedAlbum.Id, MediaSorting.Custom, SortDirection.Ascending, ct, _guestSession);
                    // A cancelled request stops silently, without an error message.
                    if (ct.IsCancellationRequested)
                    {
                        return;
                    }
                    // A missing list is treated like an error status.
                    if (filesResponse.StatusCode != HttpStatusCode.OK || filesResponse.Result?.List == null)
                    {
                        UtilsMobile.ShowResponseError(filesResponse);
                        return;
                    }
                    // SessionId is null outside a guest session.
                    await App.TransferManager.AddPhotosToDownload(filesResponse.Result.List, _longPressedAlbum.Id, _longPressedAlbum.Label, GetFolderPath(_longPressedAlbum), _guestSession?.SessionId);
                    // Then switches to the tab whose navigation root is TransfersPage; nothing
                    // changes if MainPage is not a TabbedPage.
                    if (Application.Current.MainPage is TabbedPage tabbedPage)
                    {
                        tabbedPage.CurrentPage = tabbedPage.Children.FirstOrDefault(x => x is NavigationPage navigationPage && navigationPage.RootPage is TransfersPage);
                    }
                    break;
                case MySpaceConfirmation.DeleteAlbum:
                    var albumResponse = await App.RestClient.DeleteAlbum(_longPressedAlbum.Id, ct, _guestSession);
                    if (albumResponse.StatusCode != HttpStatusCode.NoContent)
                    {
                        UtilsMobile.ShowResponseError(albumResponse, CommonStrings.album_delete_fail);
                        return;
                    }
                    toaster?.ShowSuccess(CommonStrings.album_delete_success, false);
                    await ReloadData(false);
                    break;
                case MySpaceConfirmation.Exit:
                    Environment.Exit(0);
                    break;
            }
        }
    }
}
