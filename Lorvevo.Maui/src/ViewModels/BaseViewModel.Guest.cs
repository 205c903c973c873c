/*
 * Exposes App.IsGuest() as a bindable property on the base view model.
 */
namespace Lorvevo.ViewModels
{
    public partial class BaseViewModel
    {
        public bool IsGuestSession => App.IsGuest();
    }
}
