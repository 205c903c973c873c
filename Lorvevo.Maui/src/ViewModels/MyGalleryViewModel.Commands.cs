/*
 * Part of the device gallery view model. The constructor wires the commands, refreshes per-photo
 * badges when data changes or when a sync ends with changes, and starts loading. Photos is a
 * nested set of rows of Media, flattened wherever selection or badges are needed. The confirmation
 * popup is validated here: _confirmationKind chooses delete, sync or exit. The selection count and
 * buttons are recomputed from the Selected flags, and a chosen album is saved to preferences
 * before its photos reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Lorvevo.Core.Resources;
using Lorvevo.GestureRecognizers;
using Lorvevo.Maui.Messages;
using Lorvevo.Models;
using Lorvevo.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Mopups.Services;

namespace Lorvevo.ViewModels
{
    public partial class MyGalleryViewModel
    {
        public MyGalleryViewModel() : base(true)
        {
            ItemTappedCommand = new Command<TapLongTapCommandArgs>(async e => await ItemTapped(e));
            AlbumPickerTappedCommand = new Command(async () => await OnAlbumPickerTapped());
            CancelAlbumPickerCommand = new Command(async () => await OnCancelAlbumPicker());
            AlbumTappedCommand = new Command<Album>(async album => await OnAlbumTapped(album));
            CancelMultiSelectCommand = new Command(OnCancelMultiSelect);
            EnableMultiSelectCommand = new Command(async () => await OnEnableMultiSelect());
            NewAlbumCommand = new Command(async () => await OnNewAlbum());
            SyncNowCommand = new Command(async () => await OnSyncNow());
            HelpCommand = new Command(async () => await OnShowHelp());
            DeleteFilesCommand = new Command(async () => await OnDeleteFiles());
            CancelCommand = new Command(async () => await OnCancel());
            ValidateCommand = new Command(async () => await OnConfirmValidated());
            AllowCommand = new Command(async () => await OnAllow());
            RefreshCommand = new Command(async () => await OnRefresh());
            ConnectivityCommand = new Command(async () => await OnConnectivity());
            DontSyncCommand = new Command(async () => await OnDontSyncFiles());
            ReSyncCommand = new Command(async () => await OnReSyncFiles());
            ShowOptionsCommand = new Command(async () => await OnShowOptions());

            SubscribeForever();
            DataChanged += async (s, e) => await RefreshBadges();
            // The recipient is a field, so it lives as long as this view model and the weak
            // messenger keeps the registration for that time; only EndedWithChanges triggers a
            // refresh.
            WeakReferenceMessenger.Default.Register<SyncEventMessage>(_badgesRecipient, async (r, m) =>
            {
                if (m.Value == SyncEventMessage.SyncEvent.EndedWithChanges)
                    await RefreshBadges();
            });
            // Init starts after the handlers are attached, so a data change during loading already
            // refreshes the badges.
            _ = Init();
        }

        readonly object _badgesRecipient = new object();

        // Ce que chaque cellule de la grille native relit dans la base : sur le cloud, format refusé, exclu de la sauvegarde
        async Task RefreshBadges()
        {
            try
            {
                // Nothing is done before photos are loaded or while CurrentUserPrefs is null.
                if (Photos == null || App.CurrentUserPrefs == null)
                    return;

                string user = App.CurrentUserPrefs.UserEmail;
                // Excluded ids are fetched once into a set, so each photo is checked without
                // another database call.
                var notToSync = (await App.Database.GetAllNotToSync(user)).Select(x => x.LocalId).ToHashSet();
                // ToList takes a snapshot of the flattened rows before the loop awaits database
                // calls.
                foreach (Media photo in Photos.SelectMany(prl => prl.SelectMany(pr => pr)).ToList())
                {
                    photo.IsOnCloud = await App.Database.IsOnCloud(photo.UniqueId, user);
                    // The badges exclude each other in order: on cloud first, then unsupported,
                    // then not-to-sync; a photo on the cloud shows neither of the other two.
                    photo.Unsupported = !photo.IsOnCloud && await App.Database.IsUnsupportedFormat(photo.UniqueId, user);
                    photo.NotToSync = !photo.IsOnCloud && !photo.Unsupported && notToSync.Contains(photo.UniqueId);
                }
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("MyGalleryViewModel.RefreshBadges", ex);
            }
        }

        // L'album choisi est gardé pour la prochaine ouverture, puis ses photos sont chargées
        void SetSelectedAlbum(Album album)
        {
            // When SetProperty reports no change, choosing the same album again neither saves nor
            // reloads.
            if (!SetProperty(ref _selectedAlbum, album, nameof(SelectedAlbum)))
                return;

            OnPropertyChanged(nameof(SelectedAlbumName));
            // A null album clears the choice without saving or reloading; both calls below run
            // without being awaited.
            if (album != null)
            {
                _ = App.Preferences.SetLastSelectedAlbum(album.Id);
                _ = ReloadCurrentAlbum();
            }
        }

        List<Media> GetSelectedPhotos()
        {
            // A media found in several rows counts once by UniqueId, and a null Photos gives an
            // empty list.
            return Photos?.SelectMany(prl => prl.SelectMany(pr => pr)).Where(p => p.Selected).DistinctBy(p => p.UniqueId).ToList() ?? new List<Media>();
        }

        void UpdatePhotoCount()
        {
            var selectedPhotos = GetSelectedPhotos();
            _selectedCount = selectedPhotos.Count;
            OnPropertyChanged(nameof(SelectedCountText));
            // The selection buttons update without being awaited, from the same list used for the
            // count.
            _ = UpdateSelectionButtons(selectedPhotos);
        }

        void FullPhotosPage_Closing(object sender, FullPhotosClosedEventArgs e)
        {
            ((FullPhotoViewModel)sender).Closing -= FullPhotosPage_Closing;
            App.Services.GetService<IStatusBarChanger>()?.ShowStatusBar();
            // Only deletions made in the viewer trigger a reload.
            if (e.WereFilesDeleted)
                _ = ReloadCurrentAlbum();
        }

        // Validation du popup de confirmation ouvert par OnDeleteFiles / OnSyncNow
        async Task OnConfirmValidated()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // The popup is closed first, so the action runs with it off screen.
                if (MopupService.Instance.PopupStack.Count > 0)
                    await MopupService.Instance.PopAsync(false);

                switch (_confirmationKind)
                {
                    case GalleryConfirmation.Delete:
                        var selectedPhotos = GetSelectedPhotos();
                        // With nothing selected, no delete call is made; multi-select ends either
                        // way, and the data reloads only if at least one file was deleted.
                        int deletedCount = selectedPhotos.Count > 0 ? await App.Services.GetService<IMediaReader>().DeleteFiles(selectedPhotos) : 0;
                        MultiSelectOn = false;
                        if (deletedCount > 0)
                            await ReloadData(false);
                        break;
                    case GalleryConfirmation.Sync:
                        // The sync request is broadcast first, then the pending-sync state is
                        // checked again.
                        WeakReferenceMessenger.Default.Send(new SyncMessage(SyncMessage.SyncAction.StartSyncFolders));
                        await CheckIfHaveSomethingToSync(true);
                        break;
                    case GalleryConfirmation.Exit:
                        // Exit ends the process at once, so the code after the switch never runs
                        // in that case.
                        Environment.Exit(0);
                        break;
                }
            }
            catch (Exception ex)
            {
                App.Analytics.LogException($"{nameof(MyGalleryViewModel)}.{nameof(OnConfirmValidated)}", ex);
            }
            finally
            {
                IsBusy = false;
            }

            // This runs after IsBusy is released, so OnValidate is not blocked by the guard; it
            // runs for every kind but exit whenever photos are loaded.
            if (Photos != null)
                await OnValidate();
        }
    }
}
