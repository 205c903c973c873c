/*
 * Backs the account-deletion page, where the user enters their password and confirms. Password
 * drives IsConfirmEnabled. OnValidate sends a DeleteAccountRequest; on 200 OK it logs the user out
 * and shows a success toast. Otherwise it shows the server's message when that message is meant
 * for the user, or a generic error. IsWaitingResponse is true only while OnValidate runs,
 * separately from IsBusy.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Lorvevo.Core.Resources;
using Lorvevo.Models.Rest;
using Lorvevo.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace Lorvevo.ViewModels;

public class DeleteAccountViewModel : BaseViewModel
{
    private bool _isConfirmEnabled;
    private bool _isWaitingResponse;
    private string _password;

    public Command BackCommand { get; private set; }
    public Command ValidateCommand { get; private set; }

    public string Title
    {
        get { return CommonStrings.delete_account_title.ToUpper(); }
    }

    public string ConfirmLabel
    {
        get { return CommonStrings.confirm.ToUpper(); }
    }

    public bool IsConfirmEnabled
    {
        get { return _isConfirmEnabled; }
        set { SetProperty(ref _isConfirmEnabled, value); }
    }

    public bool IsWaitingResponse
    {
        get { return _isWaitingResponse; }
        set { SetProperty(ref _isWaitingResponse, value); }
    }

    public string Password
    {
        get { return _password; }
        // Confirm is enabled for any non-empty password; the password is not checked here.
        set { SetProperty(ref _password, value); IsConfirmEnabled = !string.IsNullOrEmpty(Password); }
    }

    public DeleteAccountViewModel()
    {
        BackCommand = new Command(async () => await OnBack());
        ValidateCommand = new Command(async () => await OnValidate());
    }

    async Task OnBack()
    {
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;

        try
        {
            await Navigation.PopAsync();
        }
        catch (Exception ex)
        {
            App.Analytics.LogException("DeleteAccountViewModel.OnBack", ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    async Task OnValidate()
    {
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;

        try
        {
            IsWaitingResponse = true;
            var ct = GetCancellationToken();

            // The password is the only user input; the other two fields are fixed for every
            // request.
            var request = new DeleteAccountRequest
            {
                Password = Password,
                SendConfirmationEmail = true,
                Status = 0
            };

            var response = await App.RestClient.RequestDeleteAccount(request, ct);
            var toaster = App.Services.GetService<IToaster>();

            // Only 200 OK counts as success, and the logout happens before the success toast.
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                App.Logout();
                toaster?.ShowSuccess(CommonStrings.delete_account_success, false);
            }
            else if (string.IsNullOrEmpty(response.ErrorMessage) == false && response.ShowToUser == true)
            {
                toaster?.ShowError(response.ErrorMessage);
            }
            else
            {
                toaster?.ShowError(CommonStrings.toast_error_something_wrong);
            }
        }
        catch (Exception ex)
        {
            // Unlike the other handlers in these views, an exception here is also reported to the
            // user with a toast.
            App.Analytics.LogException("DeleteAccountViewModel.OnValidate", ex);
            App.Services.GetService<IToaster>()?.ShowError(CommonStrings.toast_error_something_wrong);
        }
        finally
        {
            // Both flags are cleared on every path, including early failure.
            IsBusy = false;
            IsWaitingResponse = false;
        }
    }
}
