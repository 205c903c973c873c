/*
 * Backs the forgot-password page: both Send and Back only pop the current page, and no request is
 * sent here.
 */
using Microsoft.Maui.Controls;

namespace Lorvevo.ViewModels
{
    public class ForgotPasswordViewModel : BaseViewModel
    {
        public Command SendCommand { get; private set; }
        public Command BackCommand { get; private set; }

        public ForgotPasswordViewModel()
        {
            SendCommand = new Command(OnSend);
            BackCommand = new Command(OnBack);
        }

        async void OnSend()
        {
            await Navigation.PopAsync();
        }

        async void OnBack()
        {
            await Navigation.PopAsync();
        }
    }
}
