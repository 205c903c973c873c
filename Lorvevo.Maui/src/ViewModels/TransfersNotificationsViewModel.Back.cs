/*
 * Pops the transfer notifications page and logs any exception from the pop instead of letting it
 * escape the async void method.
 */
using System;

namespace Lorvevo.ViewModels
{
    public partial class TransfersNotificationsViewModel
    {
        private async void OnBack()
        {
            try
            {
                await Navigation.PopAsync();
            }
            catch (Exception e)
            {
                App.Analytics.LogException("TransferNotificationsViewModel.OnBack", e);
            }
        }
    }
}
