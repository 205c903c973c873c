/*
 * Backs a page where the user names a folder and creates it on the server under the parent folder
 * given to Init. Init must run first: it stores the parent folder id, whether the page was shown
 * modally (which picks PopModalAsync over PopAsync), and a guest session that is forwarded to the
 * REST call. FolderName drives IsSaveEnabled. OnSave creates the folder, raises FolderCreated,
 * closes the page and shows a success toast, while OnBack cancels the token and closes. Both check
 * and set IsBusy, so only one runs at a time.
 */
using Lorvevo.Core.Resources;
using Lorvevo.Models.Rest;
using Lorvevo.Services;
using Lorvevo.Views;
using Lorvevo.Views.Popups;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Mopups.Services;
using System;
using System.Net;
using System.Threading.Tasks;

namespace Lorvevo.ViewModels;

public class CreateFolderViewModel : BaseViewModel
{
    private string _folderId;
    private bool _isFromModal;
    private SessionInfo _guestSession;
    /// <summary>
    /// Null until the user types, which keeps IsSaveEnabled false at start.
    /// </summary>
    private string _folderName = null;
    private bool _isSaveEnabled;

    public Command CancelCommand { get; private set; }
    public Command ValidateCommand { get; private set; }

    public event EventHandler FolderCreated;

    public string Title
    {
        get { return CommonStrings.new_folder.ToUpper(); }
    }

    public string FolderName
    {
        get { return _folderName; }
        // Save is enabled for any non-empty name, so a name of only spaces also counts as entered,
        // both here and in OnSave.
        set { SetProperty(ref _folderName, value); IsSaveEnabled = !string.IsNullOrEmpty(value); }
    }

    public bool IsSaveEnabled
    {
        get { return _isSaveEnabled; }
        set { SetProperty(ref _isSaveEnabled, value); }
    }

    public CreateFolderViewModel()
    {
        CancelCommand = new Command(async () => await OnBack());
        ValidateCommand = new Command(async () => await OnSave());

        BackIsClose = false;
    }

    public void Init(string folderId, bool isFromModal, SessionInfo guestSession)
    {
        _folderId = folderId;
        _isFromModal = isFromModal;
        _guestSession = guestSession;
    }

    #region Commands

    async Task OnBack()
    {
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;

        try
        {
            // Cancels the token handed out by GetCancellationToken before leaving the page.
            CancelCancellationToken();

            if (_isFromModal)
            {
                await Navigation.PopModalAsync();
            }
            else
            {
                await Navigation.PopAsync();
            }
        }
        catch (Exception ex)
        {
            App.Analytics.LogException("CreateFolderViewModel.OnBack", ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    async Task OnSave()
    {
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;

        try
        {
            // Returning early still runs the finally block, so IsBusy is reset.
            if (string.IsNullOrEmpty(FolderName) == true)
            {
                App.Services.GetService<IToaster>()?.ShowError(CommonStrings.toast_error_enter_folder_name);
                return;
            }

            var ct = GetCancellationToken();
            Models.ResponseResultGeneric<FolderDetail> response = await App.RestClient.CreateFolder(FolderName, _folderId, ct, _guestSession);
            // If the token was cancelled while the request ran, the response is dropped without a
            // toast or navigation.
            if (ct.IsCancellationRequested == true)
            {
                return;
            }

            // Success needs both 201 Created and a body. Null is passed in place of a custom
            // fallback message.
            if (response.Result == null || response.StatusCode != HttpStatusCode.Created)
            {
                UtilsMobile.ShowResponseError(response, null);
                return;
            }

            // Listeners are notified before the page closes, and the token is cancelled once the
            // request has finished.
            FolderCreated?.Invoke(this, null);
            CancelCancellationToken();

            if (_isFromModal)
            {
                await Navigation.PopModalAsync();
            }
            else
            {
                await Navigation.PopAsync();
            }

            // The toast is shown only after the pop has completed.
            App.Services.GetService<IToaster>()?.ShowSuccess(CommonStrings.create_folder_create_success, false);
        }
        catch (Exception ex)
        {
            App.Analytics.LogException("CreateFolderViewModel.OnSave", ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    #endregion
}
