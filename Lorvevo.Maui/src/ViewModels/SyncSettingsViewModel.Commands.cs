/*
 * Creates the sync settings commands in the constructor, each wrapping an async handler, then
 * starts Init without awaiting it. The view model is therefore returned before initialisation
 * finishes.
 */
using Lorvevo.Models.Database;
using Microsoft.Maui.Controls;

namespace Lorvevo.ViewModels
{
    public partial class SyncSettingsViewModel
    {
        public SyncSettingsViewModel()
        {
            BackCommand = new Command(async () => await OnBack());
            CancelCommand = new Command(async () => await OnBack());
            ValidateCommand = new Command(async () => await OnValidate());
            StartSyncCommand = new Command(async () => await OnStartSync());
            SkipCommand = new Command(async () => await OnSkip());
            // The tapped SyncFolder arrives as the command parameter.
            AlbumTappedCommand = new Command<SyncFolder>(async folder => await OnAlbumTapped(folder));
            RepeatedHelpCommand = new Command(async () => await OnRepeatedHelp());
            ShowMoreOptionsCommand = new Command(async () => await OnShowMoreOptions());

            _ = Init();
        }
    }
}
