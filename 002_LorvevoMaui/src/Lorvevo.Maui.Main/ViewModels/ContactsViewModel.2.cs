using Microsoft.Maui.Controls;

namespace Lorvevo.ViewModels
{
    public partial class ContactsViewModel
    {
        public ContactsViewModel()
        {
            ShowOptionsCommand = new Command(async () => await OnShowOptions());
            HasOptionsMenu = true;

            _ = Init();
        }
    }
}
