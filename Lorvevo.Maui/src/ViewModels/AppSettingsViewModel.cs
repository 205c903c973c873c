/*
 * Backs the settings screen: each command pushes a sub-page, opens a web page or clears the media
 * cache. All of these share the IsBusy guard, so a tap made while another action runs is ignored.
 * Failures are logged rather than thrown. Back pops the navigation stack, or closes the modal when
 * this page is the stack's only entry.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using FFImageLoading;
using Lorvevo.Core.Resources;
using Lorvevo.Services;
using Lorvevo.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace Lorvevo.ViewModels
{
    public class AppSettingsViewModel : BaseViewModel
    {
        public Command BackCommand { get; private set; }
        public Command NotificationsCommand { get; private set; }
        public Command SyncSettingsCommand { get; private set; }
        public Command ConnectionSettingsCommand { get; private set; }
        public Command MyPreferencesCommand { get; private set; }
        public Command TermsCommand { get; private set; }
        public Command PrivacyCommand { get; private set; }
        public Command DeleteAccountCommand { get; private set; }
        public Command DeleteCacheCommand { get; private set; }

        public string Title => CommonStrings.settings_page_title;

        // Aucune page de préférences n'existe dans l'application : la ligne reste cachée
        public bool ShowPreferences => false;

        public AppSettingsViewModel()
        {
            // Marks the back control as a close action for bindings.
            BackIsClose = true;
            BackCommand = new Command(async () => await OnBack());
            NotificationsCommand = new Command(async () => await Push(new NotificationsSettingsPage()));
            SyncSettingsCommand = new Command(async () => await Push(new SyncSettingsPage()));
            ConnectionSettingsCommand = new Command(async () => await Push(new ConnectionSettingsPage()));
            TermsCommand = new Command(async () => await OnWebPage(CommonStrings.settings_page_terms, Links.terms));
            PrivacyCommand = new Command(async () => await OnWebPage(CommonStrings.settings_page_privacy, Links.privacy));
            DeleteAccountCommand = new Command(async () => await Push(new Lorvevo.Mobile.Views.DeleteAccountPage()));
            DeleteCacheCommand = new Command(async () => await OnDeleteCache());
        }

        private async Task OnBack()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                // With only this page on the stack there is nothing to pop, so the modal is closed
                // instead.
                if (Navigation.NavigationStack.Count > 1)
                    await Navigation.PopAsync();
                else
                    await Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("AppSettingsViewModel.OnBack", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task Push(Page page)
        {
            // Quick repeated taps do not push the same page twice.
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                await Navigation.PushAsync(page);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("AppSettingsViewModel.Push", ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// The WebPage's view model gets its title and link before the push. Push then adds its
        /// busy guard and error logging.
        /// </summary>
        private Task OnWebPage(string title, string link)
        {
            var page = new WebPage();
            ((WebViewModel)page.BindingContext).Init(title, link, false);
            return Push(page);
        }

        // Vide les vignettes et images gardées sur l'appareil
        private async Task OnDeleteCache()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                // Deletion runs off the UI thread. Only files are deleted, and the folders
                // themselves stay in place.
                await Task.Run(() =>
                {
                    foreach (string folder in App.MediaReader.GetCacheFolders())
                    {
                        var di = new DirectoryInfo(folder);
                        // Cache folders that were never created are skipped.
                        if (!di.Exists)
                            continue;
                        // Files in every subfolder are deleted too. One failing delete throws,
                        // stops the remaining folders and ends in the error toast.
                        foreach (FileInfo file in di.GetFiles("*", SearchOption.AllDirectories))
                            file.Delete();
                    }
                });
                IImageService imageService = App.Services.GetService<IImageService>();
                // FFImageLoading keeps its own memory and disk caches, which are cleared here as
                // well. When the service is missing, both steps are skipped.
                imageService?.InvalidateMemoryCache();
                if (imageService != null)
                    await imageService.InvalidateDiskCacheAsync();
                // The success toast appears only after the files and both image caches have been
                // cleared.
                App.Services.GetService<IToaster>()?.ShowSuccess(CommonStrings.delete_cache_success);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("AppSettingsViewModel.OnDeleteCache", ex);
                App.Services.GetService<IToaster>()?.ShowError(CommonStrings.toast_error_something_wrong);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
