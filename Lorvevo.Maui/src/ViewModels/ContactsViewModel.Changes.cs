/*
 * Part of the contacts screen's view model. The constructor wires the options menu and starts
 * loading. Group create or edit opens a modal editor whose change events reload the list with
 * LoadContacts(false). Messaging one contact opens the invitation screen for that contact alone.
 * The messaging path is guarded by IsBusy, so repeated taps do nothing while it runs, and any
 * failure is logged instead of thrown.
 */
using Lorvevo.Models;
using Lorvevo.Models.Rest;
using Lorvevo.Views;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lorvevo.ViewModels
{
    public partial class ContactsViewModel
    {
        public ContactsViewModel()
        {
            ShowOptionsCommand = new Command(async () => await OnShowOptions());
            HasOptionsMenu = true;

            // Init is not awaited, so the constructor returns before loading ends and does not
            // catch its failures.
            _ = Init();
        }

        private async Task AddOrUpdateGroup(ContactGroup group)
        {
            var viewModel = new CreateContactGroupViewModel();
            var page = new CreateContactGroupPage(viewModel);
            // The handlers are attached before the page is pushed and filled, so events raised by
            // the editor's Init are already heard.
            viewModel.GroupCreated += ContactsViewModel_GroupCreated;
            viewModel.GroupChanged += ContactsViewModel_GroupChanged;
            viewModel.PageClosed += ContactsViewModel_PageClosed;
            await Navigation.PushModalAsync(page);
            // The modal is shown first and filled afterwards, so the page appears before its data
            // has loaded.
            await viewModel.Init(group);
        }

        /// <summary>
        /// This handler is async void, so an exception from LoadContacts goes to the
        /// synchronization context instead of back to the editor that raised the event.
        /// </summary>
        private async void ContactsViewModel_GroupChanged(object sender, EventArgs e)
        {
            await LoadContacts(false);
        }

        private async void ContactsViewModel_ContactChanged(object sender, EventArgs e)
        {
            await LoadContacts(false);
        }

        // Message hors partage : l'écran d'invitation en mode message, sans album ni dossier
        private async Task OnMessageContactTapped()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                // Any open popup is closed first without animation, so the invitation page is not
                // pushed beneath it.
                if (Mopups.Services.MopupService.Instance.PopupStack.Count > 0)
                {
                    await Mopups.Services.MopupService.Instance.PopAsync(false);
                }
                // The selected contact is copied into a single ContactItem; if SelectedContact is
                // null, this line throws and the error is only logged.
                var item = new ContactItem { Id = SelectedContact.Id, IsGroup = SelectedContact.IsGroup, Label = SelectedContact.Name, Email = SelectedContact.Email };
                var page = new ShareInvitationPage();
                // Init is started but not awaited, so the modal push can happen while it is still
                // loading.
                _ = ((ShareInvitationViewModel)page.BindingContext).Init(null, null, new List<ContactItem> { item }, false);
                await Navigation.PushModalAsync(page);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("ContactsViewModel.OnMessageContactTapped", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
