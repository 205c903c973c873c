/*
 * Handles ticking contacts in the group editor so that SelectedItems follows each contact's
 * Checked flag, and reloads the contacts when others are added.
 */
using Lorvevo.Models;
using Lorvevo.Views;
using System;
using System.Collections.Generic;

namespace Lorvevo.ViewModels
{
    public partial class CreateContactGroupViewModel
    {
        public CreateContactGroupPage MyPage { get; set; }

        // Cocher / décocher un contact : il rejoint ou quitte les membres affichés en haut
        private void OnContactSelected(ContactAccess contact)
        {
            if (IsBusy || contact == null)
                return;

            contact.Checked = !contact.Checked;
            // A new list is built and assigned instead of being edited in place, so the property
            // receives a new value.
            List<GenericObject> items = new List<GenericObject>(SelectedItems ?? new List<GenericObject>());
            // Removing by id first means a second tick never adds a duplicate; the display name
            // falls back to the email when the name is empty.
            items.RemoveAll(x => x.Id == contact.Id);
            if (contact.Checked)
                items.Add(new GenericObject(contact.Id, string.IsNullOrEmpty(contact.Name) ? contact.Email : contact.Name, true));
            SelectedItems = items;
            OnPropertyChanged(nameof(ListHeaderText));
        }

        private async void CreateContactGroupViewModel_ContactsAdded(object sender, EventArgs e)
        {
            await LoadContacts(true, false);
        }
    }
}
