/*
 * Settings page that creates its own view model and sends the hardware back button to that view
 * model's back command.
 */
using Lorvevo.Core.Resources;
using Lorvevo.ViewModels;
using Lorvevo.Views.Base;
using Lorvevo.Views.NavBars;

namespace Lorvevo.Views
{
    public partial class AppSettingsPage : BaseContentPage
    {
        public AppSettingsPage()
        {
            InitializeComponent();
            BindingContext = new AppSettingsViewModel();
        }

        protected override bool OnBackButtonPressed()
        {
            ((AppSettingsViewModel)BindingContext).BackCommand.Execute(null);

            // Returning true tells the platform the back press is handled, so it does not also pop
            // the page.
            return true;
        }
    }
}
