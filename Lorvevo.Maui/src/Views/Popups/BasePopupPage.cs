using Mopups.Pages;

namespace Lorvevo.Views.Popups
{
    // Base des popups : leur BindingContext est le view model de la page qui les ouvre
    public class BasePopupPage : PopupPage
    {
    }
}
