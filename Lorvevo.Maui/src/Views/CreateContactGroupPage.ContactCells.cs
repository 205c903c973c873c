/*
 * Builds the contact cells of the group creation page and routes row taps to its view model.
 */
using Lorvevo.Models;
using Lorvevo.ViewModels;
using Lorvevo.Views.CustomViews;
using Microsoft.Maui.Controls;

namespace Lorvevo.Views
{
    public partial class CreateContactGroupPage
    {
        private object CreateContactCell()
        {
            var cell = new ContactAccessViewCell { Margin = new Thickness(1), Selectable = true };
            // ParentContext follows MyCreateGroupPage's BindingContext, so each cell also receives
            // the page's view model next to its own contact item.
            cell.SetBinding(ContactAccessViewCell.ParentContextProperty, new Binding("BindingContext", source: MyCreateGroupPage));

            var frame = new Frame { HasShadow = false, Padding = 0, Margin = new Thickness(0, 0, 0, 6), CornerRadius = 4, Content = cell };
            // The light theme uses CancelGray and the dark theme BottomBackgroundColor.
            frame.SetAppThemeColor(VisualElement.BackgroundColorProperty, GetResource<Color>("CancelGray"), GetResource<Color>("BottomBackgroundColor"));
            return new ViewCell { View = frame };
        }

        // Toucher une ligne : cocher le contact, ou créer le nouveau contact saisi
        private void ContactsList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var vm = (CreateContactGroupViewModel)BindingContext;
            // New contacts go to NewTappedCommand and existing ones to ContactSelectCommand; any
            // other item type is ignored.
            if (e.Item is ContactAccess contact)
                (contact.IsNew ? vm.NewTappedCommand : vm.ContactSelectCommand).Execute(contact);
        }
    }
}
