/*
 * Pops the page off the navigation stack and logs any exception from the pop to analytics, so it
 * does not escape the async void method.
 */
using System;

namespace Lorvevo.ViewModels
{
    public partial class NotificationsSettingsViewModel
    {
        async void OnBack()
        {
            try
            {
                await Navigation.PopAsync();
            }
            catch (Exception exception)
            {
                App.Analytics.LogException($"{nameof(NotificationsSettingsViewModel)}.{nameof(OnBack)}", exception);
            }
        }
    }
}
