/*
 * Overrides the hardware back button on four view models so that back on a root page opens a
 * confirmation popup instead of leaving. Each override returns false, letting normal back handling
 * run, when the navigation stack holds more than one page or a popup is already open. Otherwise
 * three of them set their own _confirmationKind to Exit and push a popup bound to the view model
 * itself. MenuViewModel pushes the popup without setting any kind.
 */
using Lorvevo.Views.Popups;
using Mopups.Services;

namespace Lorvevo.ViewModels
{
    // Retour à la racine d'un onglet : confirmer avant de quitter l'appli (ConfirmMessage = confirm_exit, Validate quitte)
    public partial class MyGalleryViewModel
    {
        public override bool OnBackButtonPressed()
        {
            // A null Navigation makes this comparison false, so the popup still opens; returning
            // true tells the platform the press was handled.
            if (Navigation?.NavigationStack.Count > 1 || MopupService.Instance.PopupStack.Count > 0)
                return false;
            // The kind is set before the unawaited push, so validating the popup reaches the exit
            // branch.
            _confirmationKind = GalleryConfirmation.Exit;
            _ = MopupService.Instance.PushAsync(new ConfirmPopupPage(false) { BindingContext = this }, true);
            return true;
        }
    }

    public partial class ContactsViewModel
    {
        public override bool OnBackButtonPressed()
        {
            if (Navigation?.NavigationStack.Count > 1 || MopupService.Instance.PopupStack.Count > 0)
                return false;
            _confirmationKind = ContactsConfirmation.Exit;
            _ = MopupService.Instance.PushAsync(new ConfirmPopupPage(false) { BindingContext = this }, true);
            return true;
        }
    }

    public partial class TransfersViewModel
    {
        public override bool OnBackButtonPressed()
        {
            if (Navigation?.NavigationStack.Count > 1 || MopupService.Instance.PopupStack.Count > 0)
                return false;
            _confirmationKind = TransfersConfirmation.Exit;
            _ = MopupService.Instance.PushAsync(new ConfirmPopupPage(false) { BindingContext = this }, true);
            return true;
        }
    }

    public partial class MenuViewModel
    {
        public override bool OnBackButtonPressed()
        {
            if (Navigation?.NavigationStack.Count > 1 || MopupService.Instance.PopupStack.Count > 0)
                return false;
            _ = MopupService.Instance.PushAsync(new ConfirmPopupPage(false) { BindingContext = this }, true);
            return true;
        }
    }
}
