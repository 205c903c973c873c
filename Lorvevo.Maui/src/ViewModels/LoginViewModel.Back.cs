/*
 * Stops the back button from leaving the login root page by showing a confirmation popup bound to
 * this view model.
 */
using System;
using Lorvevo.Views.Popups;
using Mopups.Services;

namespace Lorvevo.ViewModels
{
    public partial class LoginViewModel
    {
        /// <summary>
        /// Retour sur la page de connexion (racine) : confirmer avant de quitter l'appli
        /// </summary>
        public override bool OnBackButtonPressed()
        {
            // Deeper pages get normal back handling; only a failure to start the push is logged,
            // and the press is still consumed.
            if (Navigation?.NavigationStack.Count > 1)
                return false;

            try
            {
                _ = MopupService.Instance.PushAsync(new ConfirmPopupPage { BindingContext = this });
            }
            catch (Exception ex)
            {
                App.Analytics.LogException($"{nameof(LoginViewModel)}.{nameof(OnBackButtonPressed)}", ex);
            }
            return true;
        }
    }
}
