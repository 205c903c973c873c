/*
 * Constructor of the menu view model that wires each menu entry to its handler; the subscriptions
 * and get-more entries share one handler.
 */
using Microsoft.Maui.Controls;

namespace Lorvevo.ViewModels
{
    public partial class MenuViewModel
    {
        public MenuViewModel()
        {
            MyAccountCommand = new Command(async () => await OnMyAccountTapped());
            MySubscriptionsCommand = new Command(async () => await OnMySubscriptionsTapped());
            GetMoreCommand = new Command(async () => await OnMySubscriptionsTapped());
            SettingsCommand = new Command(async () => await OnSettingsTapped());
            AboutCommand = new Command(async () => await OnAboutTapped());
            ContactUsCommand = new Command(async () => await OnContactUsTapped());
            // Logout and Validate run synchronously, while the other handlers are awaited inside
            // async lambdas.
            LogoutCommand = new Command(OnLogoutTapped);
            ValidateCommand = new Command(OnValidateRequested);
            CancelCommand = new Command(async () => await OnCancel());
        }
    }
}
