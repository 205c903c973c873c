/*
 * Backs a modal page that either creates a new contact or edits an existing one, choosing the mode
 * by whether Contact has a Contactid. Init must run first to set Contact and refresh Title.
 * OnValidate then sends a create or update through App.RestClient, raises ContactCreated or
 * ContactChanged on success, and closes the view. Every command handler checks and sets the shared
 * IsBusy flag, so only one runs at a time. Closing pops the top Mopups popup if one is showing;
 * otherwise it pops the modal page and raises PageClosed.
 */
using Lorvevo.Converters;
using Lorvevo.Core.Resources;
using Lorvevo.Models;
using Lorvevo.Models.Rest;
using Contact = Lorvevo.Models.Rest.Contact;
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

public class CreateContactViewModel : BaseViewModel
{
    private Contact _contact;
    /// <summary>
    /// Passed unchanged to both CreateContact and UpdateContact; it starts false and only
    /// OnOnlyUserPass flips it.
    /// </summary>
    private bool _onlyUserPass = false;

    /// <summary>
    /// Carries the contact returned by the server (response.Result), not the edited Contact
    /// instance.
    /// </summary>
    public event EventHandler<Contact> ContactCreated;
    /// <summary>
    /// Raised with no payload after a successful update, so listeners must read Contact themselves.
    /// </summary>
    public event EventHandler ContactChanged;
    /// <summary>
    /// Raised only when the modal page itself was popped, not when Back or Validate only dismissed
    /// a popup.
    /// </summary>
    public event EventHandler PageClosed;

    public Command BackCommand { get; private set; }
    public Command HelpCommand { get; private set; }
    public Command CancelCommand { get; private set; }
    public Command ValidateCommand { get; private set; }
    public Command OnlyUserPassCommand { get; private set; }

    public string Title
    {
        // A null or empty Contactid means create mode. For example, a contact built by Init(null,
        // access) has no id, so the create title is shown upper-cased. The Contact?. check keeps
        // this working before Init, while Contact is still null.
        get { return (string.IsNullOrEmpty(Contact?.Contactid) == true ? CommonStrings.create_contact_title : CommonStrings.create_contact_edit_title).ToUpper(); }
    }

    public Contact Contact
    {
        get { return _contact; }
        set { SetProperty(ref _contact, value); }
    }

    public bool OnlyUserPass
    {
        get { return _onlyUserPass; }
        set { SetProperty(ref _onlyUserPass, value); }
    }

    public CreateContactViewModel()
    {
        BackCommand = new Command(async () => await OnBack());
        // Cancel and Back share OnBack, so both dismiss an open popup before touching the page.
        CancelCommand = new Command(async () => await OnBack());
        ShowOptionsCommand = new Command(async () => await OnShowOptions());
        HelpCommand = new Command(async () => await OnShowHelp());
        ValidateCommand = new Command(async () => await OnValidate());
        OnlyUserPassCommand = new Command(OnOnlyUserPass);

        HasOptionsMenu = true;
        BackIsClose = true;
    }

    /// <summary>
    /// An existing contact is stored as given and not copied. When contact is null, a blank contact
    /// is built and its Email is prefilled from access when access is supplied. Title has no setter
    /// and depends on Contactid, so its change is raised by hand.
    /// </summary>
    public void Init(Contact contact, SpaceAccess access)
    {
        if (contact != null)
        {
            Contact = contact;
        }
        else
        {
            Contact newContact = new Contact();
            if (access != null)
            {
                newContact.Email = access.Email;
            }
            Contact = newContact;
        }

        OnPropertyChanged("Title");
    }

    #region Commands

    async Task OnShowOptions()
    {
        // A tap that arrives while any command is running is dropped, not queued.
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
            App.Analytics.LogException("CreateContactViewModel.OnShowOptions", ex);
        }
        finally
        {
            IsBusy = false;
        }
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
            // With a popup on top, Back closes only that popup and leaves this page open, and
            // PageClosed is not raised.
            if (Mopups.Services.MopupService.Instance.PopupStack.Count > 0)
            {
                await Mopups.Services.MopupService.Instance.PopAsync(false);
            }
            else
            {
                await Navigation.PopModalAsync();

                PageClosed?.Invoke(this, null);
            }
        }
        catch (Exception ex)
        {
            App.Analytics.LogException("CreateContactViewModel.OnBack", ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    async Task OnShowHelp()
    {
        if (IsBusy)
        {
            return;
        }

        IsBusy = true;

        try
        {
            // Any open popup is dismissed first, then help is pushed as a new modal NavigationPage
            // on top of this one.
            if (Mopups.Services.MopupService.Instance.PopupStack.Count > 0)
            {
                await Mopups.Services.MopupService.Instance.PopAsync(false);
            }

            HelpPage helpPage = new HelpPage();
            // Configures the help page through the view model taken from its binding context.
            helpPage.BindingContext<HelpViewModel>().Init("contact_add_big_white.png", "contact_add_big.png", CommonStrings.help_title_create_contact, CommonStrings.help_text_create_contact);

            await Navigation.PushModalAsync(new NavigationPage(helpPage));

            App.Analytics.LogEvent("Help", new System.Collections.Generic.Dictionary<string, string> { { "page", "CreateContactGroup" } });
        }
        catch (Exception ex)
        {
            App.Analytics.LogException("CreateContactViewModel.OnShowHelp", ex);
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
            bool success = false;

            // This uses the same test as Title. Create mode expects 201 Created and update mode
            // expects 200 OK, and both also need a non-null Result.
            if (string.IsNullOrEmpty(Contact?.Contactid) == true)
            {
                Models.ResponseResultGeneric<Contact> response = await App.RestClient.CreateContact(Contact, GetCancellationToken(), OnlyUserPass);
                if (response.StatusCode == HttpStatusCode.Created && response.Result != null)
                {
                    App.Services.GetService<IToaster>()?.ShowSuccess(CommonStrings.contact_creation_success, false);
                    success = true;

                    ContactCreated?.Invoke(this, response.Result);
                }
                else
                {
                    // On failure, success stays false, so the page stays open and the user can
                    // correct the data and retry.
                    UtilsMobile.ShowResponseError(response, CommonStrings.contact_creation_error);
                }
            }
            else
            {
                Models.ResponseResultGeneric<Contact> response = await App.RestClient.UpdateContact(Contact, GetCancellationToken(), OnlyUserPass);
                if (response.StatusCode == HttpStatusCode.OK && response.Result != null)
                {
                    App.Services.GetService<IToaster>()?.ShowSuccess(CommonStrings.contact_update_success, false);
                    success = true;

                    ContactChanged?.Invoke(this, null);
                }
                else
                {
                    UtilsMobile.ShowResponseError(response, CommonStrings.contact_update_error);
                }
            }

            // Closing follows the same popup-first rule as OnBack, so PageClosed fires only when
            // the modal page is popped.
            if (success)
            {
                if (Mopups.Services.MopupService.Instance.PopupStack.Count > 0)
                {
                    await Mopups.Services.MopupService.Instance.PopAsync(false);
                }
                else
                {
                    await Navigation.PopModalAsync();

                    PageClosed?.Invoke(this, null);
                }
            }
        }
        catch (Exception ex)
        {
            // Exceptions, including any thrown by the REST calls, are only logged: no toast is
            // shown and the page stays open.
            App.Analytics.LogException("CreateContactViewModel.OnValidate", ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    void OnOnlyUserPass()
    {
        OnlyUserPass = !OnlyUserPass;
    }

    #endregion
}
