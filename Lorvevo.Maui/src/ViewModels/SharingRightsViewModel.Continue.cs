/*
 * Moves on from choosing sharing rights to the invitation page. A new ShareInvitationPage's view
 * model is initialised with the album, folder, selected contacts and four permission flags, then
 * the page is pushed. IsBusy blocks re-entry until the push finishes.
 */
using Lorvevo.Views;
using System.Threading.Tasks;

namespace Lorvevo.ViewModels
{
    public partial class SharingRightsViewModel
    {
        async Task OnContinue()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                var page = new ShareInvitationPage();
                // Init is not awaited, so the page may be pushed while it is still running.
                _ = ((ShareInvitationViewModel)page.BindingContext).Init(_albumColumn, _folder, _selectedContacts, AllowDownload, AllowImport, AllowPrint, AllowComments);
                await Navigation.PushAsync(page);
            }
            catch (System.Exception ex)
            {
                App.Analytics.LogException("SharingRightsViewModel.OnContinue", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
