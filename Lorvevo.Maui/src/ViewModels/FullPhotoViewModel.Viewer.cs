/*
 * Part of the full-screen media viewer. The constructor wires every command and watches Index, so
 * each change of the current media runs OnCurrentMediaChanged. Init opens the viewer on one media
 * within a list and works out the delete, download and comment rights. While a presentation plays,
 * a timed loop advances the index until its token is cancelled, and the cast service's finished
 * event advances it too. Taps and the hardware back button reuse the same state and commands as
 * the page's own controls.
 */
using Lorvevo.Models;
using Lorvevo.Models.Database;
using Lorvevo.Models.Rest;
using Lorvevo.Services;
using Lorvevo.Views.CustomViews;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Mopups.Services;

namespace Lorvevo.ViewModels
{
    public partial class FullPhotoViewModel
    {
        public FullPhotoViewModel()
        {
            _videoPlayers = new List<CustomVideoPlayer>();
            _imageControls = new List<ZoomableImage>();
            // App.Services may be null here, which leaves _chromecast null.
            _chromecast = App.Services?.GetService<IChromecastService>();
            SwipeEnabled = true;

            BackCommand = new Command(async () => await OnBack());
            DeleteFileCommand = new Command(async () => await OnDeleteFile());
            CancelCommand = new Command(async () => await OnCancel());
            ValidateCommand = new Command(async () => await OnValidate());
            TapCommand = new Command(OnTap);
            DoubleTapCommand = new Command<ZoomableImage>(OnDoubleTap);
            VideoPlayerChangedCommand = new Command<CustomVideoPlayer>(OnVideoPlayerChanged);
            ImageControlChangedCommand = new Command<ZoomableImage>(OnImageControlChanged);
            SwipeDownCommand = new Command(async () => await OnSwipeDown());
            SwipeUpCommand = new Command(OnSwipeUp);
            ShowLessDetailsCommand = new Command(OnShowLessDetails);
            ShowMoreDetailsCommand = new Command(OnShowMoreDetails);
            ShowLessCommentsCommand = new Command(OnShowLessComments);
            ShowMoreCommentsCommand = new Command(OnShowMoreComments);
            CommentsSizeChanged = new Command<StackLayout>(OnCommentsSizeChanged);
            DownloadCommand = new Command(async () => await OnDownload());
            EditCaptionCommand = new Command(async () => await OnEditCaption());
            AddCommentCommand = new Command(async () => await OnAddComment());
            DeleteCommentCommand = new Command<Comment>(async comment => await OnDeleteComment(comment));
            AddTagsCommand = new Command(async () => await OnAddTags());
            TagRemoveTappedCommand = new Command<GenericObject>(async tag => await OnRemoveFileTag(tag));
            AddNewTagCommand = new Command<ListView>(OnAddNewTag);
            TapTagRowCommand = new Command<Tuple<Tag, bool>>(OnTapTagRow);
            KeywordTextChangedCommand = new Command<string>(OnKeywordTextChanged);
            ReloadPageCommand = new Command(OnReloadPage);
            AlbumLinkCommand = new Command(async () => await OnAlbumLink());
            PlayPresentationCommand = new Command(() => _ = OnStartPresentation());
            StopPresentationCommand = new Command(OnStopPresentation);
            ShowHideCaptionCommand = new Command(async () => await OnShowHideCaption());
            HelpCommand = new Command(async () => await OnShowHelp());
            HelpGalleryCommand = new Command(async () => await OnShowGalleryHelp());
            StopCastCommand = new Command(OnStopCast);
            ChromeCastTappedCommand = new Command(async () => await OnChromeCastTapped());
            CastDeviceTappedCommand = new Command<CastDevice>(async device => await OnCastDeviceTapped(device));
            ShowOptionsCommand = new Command(async () => await OnShowOptions());
            HasOptionsMenu = true;
            // Any change of Index, whatever sets it, runs OnCurrentMediaChanged.
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Index))
                {
                    OnCurrentMediaChanged();
                }
            };

            // InitAsync is not awaited, so the constructor returns before it completes.
            _ = InitAsync();
        }

        // Ouvre la visionneuse sur media parmi medias ; guestSession et accessRules pour un album partagé
        public void Init(List<Media> medias, Media media, bool canDelete, string albumId = null, string albumName = null, string albumFolder = null,
            string soundId = null, bool playPresentation = false, SessionInfo guestSession = null, AccessRules accessRules = null)
        {
            _albumName = albumName;
            _albumFolder = albumFolder;
            _soundId = soundId;
            _guestSession = guestSession;
            AlbumId = albumId;
            Title = albumName;
            // Without a guest session the arguments decide alone; a guest also needs the matching
            // access rule. Example: canDelete true with a guest and null rules gives CanDelete
            // false.
            CanDelete = canDelete && (guestSession == null || accessRules?.Delete == true);
            // Download and comment also require an album id, so a viewer opened without one allows
            // neither.
            CanDownload = albumId != null && (guestSession == null || accessRules?.Download == true);
            CanComment = albumId != null && (guestSession == null || accessRules?.Comment == true);
            Medias = medias;

            _readyToSetIndex = true;
            _index = -1; // the first media too raises its change (OnCurrentMediaChanged)
            // A media not in the list gives IndexOf -1, which is clamped to the first item.
            Index = Math.Max(0, medias.IndexOf(media));

            if (playPresentation)
            {
                // Started without awaiting, so Init returns while the presentation runs.
                _ = OnStartPresentation();
            }
        }

        // Un tap bascule le plein écran (masque barres et détails)
        private void OnTap()
        {
            // While details are shown, a tap only hides them, and another tap is needed to toggle
            // full screen.
            if (ShowDetails)
            {
                ShowDetails = false;
                return;
            }

            FullScreen = !FullScreen;
        }

        // Diaporama : une photo toutes les PRESENTATION_TIME_MS jusqu'à OnStopPresentation
        private async Task OnStartPresentation()
        {
            // A second start while already playing, or a null or empty list, does nothing.
            if (PlayingPresentation || Medias == null || Medias.Count == 0)
                return;

            // An earlier token is cancelled before a new one is made, so an older loop still
            // waiting stops at its delay.
            _ctsPresentation?.Cancel();
            _ctsPresentation = new CancellationTokenSource();
            var ct = _ctsPresentation.Token;

            try
            {
                // from the options menu: it closes first, as its other actions do
                if (MopupService.Instance.PopupStack.Count > 0)
                {
                    await MopupService.Instance.PopAsync(false);
                }
                // Awaited before the first delay, so the first photo stays on screen for a full
                // PRESENTATION_TIME_MS.
                await OnPlayPresentation();
                while (!ct.IsCancellationRequested)
                {
                    // On cancel, Task.Delay throws TaskCanceledException, which ends the loop
                    // silently through the empty catch below.
                    await Task.Delay(PRESENTATION_TIME_MS, ct);
                    // The index is changed on the main thread because it drives bindings and the
                    // video players.
                    await MainThread.InvokeOnMainThreadAsync(SetNextIndex);
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnStartPresentation", e);
            }
            finally
            {
                // However the loop ends, by cancel or by error, the playing flag and full screen
                // are reset.
                PlayingPresentation = false;
                FullScreen = false;
            }
        }

        // Le lecteur vidéo, ses contrôles et la légende suivent le média affiché
        private void OnCurrentMediaChanged()
        {
            if (CurrentMedia == null) return;

            // A photo gets no player; for a video, the registered player whose BindingContext
            // equals the current media is used.
            var player = CurrentMedia.MediaType != MediaType.Video ? null : _videoPlayers.Find(x => x.BindingContext != null && x.BindingContext.Equals(CurrentMedia));
            if (player != CurrentVideoPlayer)
            {
                // The previous player is paused before switching, so its video does not keep
                // playing.
                CurrentVideoPlayer?.Pause();
                CurrentVideoPlayer = player;
                if (player != null)
                {
                    player.AutoPlay = true;
                    player.Play();
                }
            }
            FullScreen = FullScreen;
        }

        private void Chromecast_FinishedPlaying(object? sender, EventArgs e)
        {
            // Outside a presentation, the end of a cast playback does not move to the next media.
            if (PlayingPresentation)
            {
                MainThread.BeginInvokeOnMainThread(SetNextIndex);
            }
        }

        // Bouton retour du téléphone : comme le retour de la page (lecture arrêtée, fermeture, barre d'état rétablie)
        public override bool OnBackButtonPressed()
        {
            // The press is always reported as handled, and the page's own back command does the
            // work.
            BackCommand?.Execute(null);
            return true;
        }
    }
}
