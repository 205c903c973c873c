/*
 * Drives the full-screen media viewer. It holds a list of Media and the selected Index. A change
 * of Index cancels earlier work and loads that item's details, tags, comments and album path; on
 * lists of more than three items, reaching the last one asks a caller-supplied delegate for more.
 * The delete, caption, comment and tag commands open popups bound to this same view model, and
 * each records a FullPhotoValidateAction so the shared validate command later knows which action
 * to run. It also runs a presentation mode with background sound, tracks the video and image
 * controls the carousel creates, and follows Chromecast state between OnAppearing and
 * OnDisappearing; closing reports whether any file was deleted.
 */
using Plugin.Maui.Audio;
using Lorvevo.Core.Resources;
using Lorvevo.Maui.Messages;
using Lorvevo.Models;
using Lorvevo.Services;
using Lorvevo.Views;
using Lorvevo.Views.CustomViews;
using Lorvevo.Views.Popups;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Layouts;
using Mopups.Services;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using Microsoft.Maui.ApplicationModel;
using Lorvevo.Models.Database;
using Lorvevo.Models.Rest;

namespace Lorvevo.ViewModels
{
    public partial class FullPhotoViewModel : BaseViewModel
    {
        /// <summary>
        /// Callback the owner supplies through SetLoadMoreCallback. The Index setter awaits it when
        /// the last loaded item is shown, and keeps the returned list only if it holds more items
        /// than Medias.
        /// </summary>
        public delegate Task<List<Media>> LoadMoreMediasDel();

        /// <summary>
        /// Share of the screen height, in device-independent units, given to the info panel by
        /// InfoPanelHeight. On a 2400-pixel screen at density 3 that is 800 × 0.6 = 480.
        /// </summary>
        private const double DETAILS_HEIGHT_PERCENT = 0.6;
        /// <summary>
        /// Comment-list height in units at which the list is capped and the expand button offered.
        /// MaxCommentsHeight and OnCommentsSizeChanged both compare against it.
        /// </summary>
        private const int MINIMUM_COMMENTS_HEIGHT = 60;
        private const int PRESENTATION_TIME_MS = 4000;
        /// <summary>
        /// Delay before a presentation switches to full screen. OnPlayPresentation also holds the
        /// sound back until this much time has passed.
        /// </summary>
        private const int PRESENTATION_FULLSCREEN_DELAY_MS = 1000;

        /// <summary>
        /// Last comment-list height measured by OnCommentsSizeChanged, read by MaxCommentsHeight.
        /// </summary>
        private double _commentsHeight;
        /// <summary>
        /// Set once a delete succeeds and passed in the Closing event args, so the opener learns
        /// that its list changed.
        /// </summary>
        private bool _wereFilesDeleted;
        /// <summary>
        /// True while the user has expanded the comment list. AddComment and OnShowMoreComments set
        /// it; SetPhotoInfo and OnShowLessComments clear it.
        /// </summary>
        private bool _areCommentsExpanded;
        /// <summary>
        /// Gate for the Index setter: while this is false, assignments to Index are dropped without
        /// storing or notifying anything.
        /// </summary>
        private bool _readyToSetIndex;
        /// <summary>
        /// How many detail rows stay visible while details are collapsed: 4 for items whose details
        /// are built on the device, 5 for remote ones. The Details setter and DetailsHeight read
        /// it.
        /// </summary>
        private int _fixedDetailRows;
        
        /// <summary>
        /// Liste des CustomVideoPlayer associés aux Medias. Ils ne sont crées que si l'utilisateur les voit.
        /// </summary>
        private List<CustomVideoPlayer> _videoPlayers;

        /// <summary>
        /// Liste des ZoomableImage associés aux Medias. Ils ne sont crées que si l'utilisateur les voit.
        /// </summary>
        private List<ZoomableImage> _imageControls;

        // Infos passées à la page dans le constructeur
        private string _albumName;
        /// <summary>
        /// Album name and folder given to the page, passed on with the album id when a download is
        /// queued.
        /// </summary>
        private string _albumFolder;
        /// <summary>
        /// Identifies the sound that OnPlayPresentation fetches and plays.
        /// </summary>
        private string _soundId;
        /// <summary>
        /// Non-null when viewing as a guest. Its AccessRules decide tagging, commenting,
        /// downloading, deleting comments as that guest and whether the space path is shown.
        /// </summary>
        private SessionInfo? _guestSession;
        /// <summary>
        /// Action the shared validate command runs, set by the popup that was opened last.
        /// </summary>
        private FullPhotoValidateAction _validateAction;
        private EditTagsPopupPage? _editTagsPopup;
        /// <summary>
        /// Folder chain and album found by SetSpacePath, used by OnAlbumLink to navigate into the
        /// space tab.
        /// </summary>
        private List<FolderDetail>? _pathToSpaceAlbum;
        private AlbumDetail? _spaceAlbum;
        /// <summary>
        /// May be null; every use below checks for that first.
        /// </summary>
        private IChromecastService? _chromecast;

        // Presentation
        private CancellationTokenSource? _ctsPresentation;

        // Refresh Devices
        private CancellationTokenSource? _ctsRefreshDevices;

        // Audio
        private IAudioPlayer? _audioPlayer;

        // Load more medias
        private TaskCompletionSource<List<Media>>? _tcsLoadMore;
        /// <summary>
        /// Set through SetLoadMoreCallback; the Index setter calls it and publishes its result
        /// through _tcsLoadMore.
        /// </summary>
        private LoadMoreMediasDel? _loadMoreDelegate;

        private int _index;
        private CustomVideoPlayer? _currentVideoPlayer;
        /// <summary>
        /// Backing list for Medias; it is replaced with a new list on change, never edited in
        /// place, so the setter always raises notification.
        /// </summary>
        private List<Media>? _medias;
        private string? _title;
        private List<CastDevice>? _castDevices;
        private bool _canDelete;
        private bool _canComment;
        private bool _isNotToSync;
        private bool _playingPresentation;
        private bool _canDownload;
        private string? _albumId;
        private bool _fullScreen;
        private bool _showVideoControls;
        private bool _chromeCastAvailable;
        private bool _chromeCastConnected;
        private bool _chromeCastConnecting;
        private bool _showDetails;
        private bool _swipeEnabled;
        private bool _showCaption;
        private bool _isAppleCloud;
        private bool _canCollapseDetails;
        private bool _canExpandDetails;
        private bool _canCollapseComments;
        private bool _canExpandComments;
        private bool _showAlbumLink;
        private List<FileTag>? _fileTags;
        private List<Tag>? _userTags;
        private List<Comment>? _comments;
        private List<string>? _details;
        private string? _caption;
        private string? _publishedDate;
        private string? _fileSize;
        private string? _galleryPath;
        private string? _spacePath;
        private string? _editTextMessage;
        private string? _editTextPlaceholder;
        private string? _editTextValue;
        /// <summary>
        /// Picker rows that pair a tag with whether it is checked; the filtered collection is the
        /// subset shown for the typed prefix.
        /// </summary>
        private ObservableCollection<Tuple<Tag, bool>>? _tagsSelection;
        private ObservableCollection<Tuple<Tag, bool>>? _tagsSelectionFiltered;

        #region Commands
        /// <summary>
        /// Bound commands. Only BackCommand has a public setter; the rest can only be set inside
        /// this class.
        /// </summary>
        public Command? BackCommand { get; set; }
        public Command? DeleteFileCommand { get; private set; }
        public Command? CancelCommand { get; private set; }
        public Command? ValidateCommand { get; private set; }
        public Command? TapCommand { get; private set; }
        public Command<ZoomableImage>? DoubleTapCommand { get; private set; }
        public Command<CustomVideoPlayer>? VideoPlayerChangedCommand { get; private set; }
        public Command<ZoomableImage>? ImageControlChangedCommand { get; private set; }
        public Command? SwipeDownCommand { get; private set; }
        public Command? SwipeUpCommand { get; private set; }
        public Command? ShowLessDetailsCommand { get; private set; }
        public Command? ShowMoreDetailsCommand { get; private set; }
        public Command? ShowLessCommentsCommand { get; private set; }
        public Command? ShowMoreCommentsCommand { get; private set; }
        public Command<StackLayout>? CommentsSizeChanged { get; private set; }
        public Command? DownloadCommand { get; private set; }
        public Command? EditCaptionCommand { get; private set; }
        public Command? AddCommentCommand { get; private set; }
        public Command<Comment>? DeleteCommentCommand { get; private set; }
        public Command? AddTagsCommand { get; private set; }
        public Command<GenericObject>? TagRemoveTappedCommand { get; private set; }
        public Command<ListView>? AddNewTagCommand { get; private set; }
        public Command<Tuple<Tag, bool>>? TapTagRowCommand { get; private set; }
        public Command<string>? KeywordTextChangedCommand { get; private set; }
        public Command? ReloadPageCommand { get; private set; }
        public Command? AlbumLinkCommand { get; private set; }
        public Command? PlayPresentationCommand { get; private set; }
        public Command? StopPresentationCommand { get; private set; }
        public Command? ShowHideCaptionCommand { get; private set; }
        public Command? HelpCommand { get; private set; }
        public Command? HelpGalleryCommand { get; private set; }
        public Command? StopCastCommand { get; private set; }
        public Command? ChromeCastTappedCommand { get; private set; }
        public Command<CastDevice>? CastDeviceTappedCommand { get; private set; }

        #endregion

        /// <summary>
        /// Stores the delegate the Index setter calls for a longer list. It has to be set before
        /// the viewer reaches the last item of a list of more than three.
        /// </summary>
        public void SetLoadMoreCallback(LoadMoreMediasDel del)
        {
            _loadMoreDelegate = del;
        }

        /// <summary>
        /// Guest mode is defined only by the presence of a guest session.
        /// </summary>
        public bool IsGuest
        {
            get
            {
                return _guestSession != null;
            }
        }

        /// <summary>
        /// Shown only when there is no guest session and no AlbumId.
        /// </summary>
        public bool ShowSyncRow
        {
            get
            {
                return _guestSession == null && AlbumId == null;
            }
        }

        /// <summary>
        /// Signed-in users can always add tags. Guests can add them only when their rules
        /// explicitly allow keyword creation; missing rules count as no.
        /// </summary>
        public bool CanAddTags
        {
            get
            {
                return !IsGuest || _guestSession?.AccessRules?.AllowCreateKeyword == true;
            }
        }
        
        /// <summary>
        /// Position of the shown item in Medias. Assigning it is what loads that item's
        /// information, so it is also used to force a reload.
        /// </summary>
        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                try
                {
                    // Permet, lors de l'envoi d'une notification push, de charger les nouveaux medias et réinitialiser l'index correctement.
                    if (!_readyToSetIndex)
                    {
                        return;
                    }

                    // Annule les chargements de médias en cours
                    CancelCancellationToken();
                    // Taken after earlier loads were cancelled and passed to SetPhotoInfo, which
                    // checks it after its awaits.
                    var ct = GetCancellationToken();

                    // The value is stored even if it equals the old one. SetProperty then raises
                    // nothing, but the loading below still runs; OnReloadPage relies on this when
                    // it assigns Index to itself.
                    SetProperty(ref _index, value);
                    System.Diagnostics.Debug.WriteLine("index changed to " + _index);

                    // DeleteCurrentMedia assigns -1 briefly to force a notification. A negative
                    // value is stored but nothing is loaded for it.
                    if (_index < 0) return;

                    // Echappatoire pour qu'on soit sûr que le media est dans le stack avant de charger les infos.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            System.Diagnostics.Debug.WriteLine("setting infos for " + _index);
                            //Vérification dans le cas où l'index a changé pendant le sleep
                            if (Index == value)
                            {
                                // Informations du media
                                if (CurrentMedia != null)
                                {
                                    // SetPhotoInfo checks after its own awaits that the media is
                                    // still current. The check below covers an index that moved
                                    // just as it finished.
                                    await SetPhotoInfo(CurrentMedia, ct);
                                    // Si l'index a changé entretemps on stoppe là
                                    if (value != Index)
                                    {
                                        return;
                                    }
                                    // Assigning ShowVideoControls to itself reruns its setter 100
                                    // ms later. This recomputes ExpandButtonMargin and the new
                                    // CurrentMedia's CaptionMargin.
                                    MainThread.BeginInvokeOnMainThread(async () =>
                                    {
                                        await Task.Delay(100);
                                        ShowVideoControls = ShowVideoControls;
                                    });
                                    // Only lists of more than three items fetch more. At the last
                                    // item (index 19 of 20) the delegate is awaited and its result
                                    // published through _tcsLoadMore. Medias is replaced only when
                                    // the new list is longer, so a shorter or null result keeps
                                    // the current list.
                                    if(ShouldLoop)
                                    {
                                        // On vérifie s'il reste des medias à l'index suivant
                                        if (Index >= Medias.Count - 1)
                                        {
                                            _tcsLoadMore = new TaskCompletionSource<List<Media>>();
                                            var newMedias = await _loadMoreDelegate();
                                            _tcsLoadMore.SetResult(newMedias);
                                            if (newMedias?.Count > Medias.Count) Medias = newMedias;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            App.Analytics.LogException("FullPhotoViewModel.SetIndex", e);
                        }
                    });

                }
                catch (Exception e)
                {
                    App.Analytics.LogException("FullPhotoViewModel.SetIndex", e);
                }

            }
        }

        // UI
        public Thickness VideoControlBarMargin
        {
            get
            {
                // Lifts the video bar above the bottom safe-area inset.
                return new Thickness(0, 0, 0, UtilsMobile.SafeAreaInsets.Bottom);
            }
        }

        public Thickness ExpandButtonMargin
        {
            get
            {
                // Raises the expand button by another 80 units while video controls are shown.
                // With a 34-unit inset that is 114 instead of 34.
                return new Thickness(0, 0, 0, UtilsMobile.SafeAreaInsets.Bottom + (ShowVideoControls ? 80 : 0));
            }
        }

        public CustomVideoPlayer? CurrentVideoPlayer
        {
            get
            {
                return _currentVideoPlayer;
            }
            set
            {
                // A newly selected player is given the current presentation state.
                SetProperty(ref _currentVideoPlayer, value);
                if (_currentVideoPlayer != null)
                {
                    _currentVideoPlayer.PlayingPresentation = PlayingPresentation;
                }
            }
        }

        public bool ShouldLoop
        {
            get
            {
                // More than three items, for example 4, enables fetching more at the end of the
                // list. An unset list counts as zero and never loops.
                return (Medias?.Count ?? 0) > 3;
            }
        }

        /// <summary>
        /// Liste qui contient les infos des medias. Ne contient pas l'intégralité des medias mais PAGE_SIZE_LOAD.
        /// </summary>
        public List<Media>? Medias
        {
            get { return _medias; }
            set
            {
                // ShouldLoop is computed from the count, so it is announced whenever the list is
                // replaced.
                SetProperty(ref _medias, value);
                OnPropertyChanged("ShouldLoop");
            }
        }

        /// <summary>
        /// Titre de l'album
        /// </summary>
        public string? Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }
        
        public List<CastDevice>? CastDevices
        {
            get { return _castDevices; }
            set { SetProperty(ref _castDevices, value); }
        }

        public bool CanDelete
        {
            get { return _canDelete; }
            set { SetProperty(ref _canDelete, value); }
        }

        public bool CanComment
        {
            get { return _canComment; }
            set { SetProperty(ref _canComment, value); }
        }

        public bool IsNotToSync
        {
            get
            {
                return _isNotToSync;
            }
        }

        public bool PlayingPresentation
        {
            get
            {
                return _playingPresentation;
            }
            set
            {
                // Mirrored into the current video player. The CurrentVideoPlayer setter does the
                // same for a player selected later, so the two stay in step.
                SetProperty(ref _playingPresentation, value);
                if(CurrentVideoPlayer != null)
                {
                    CurrentVideoPlayer.PlayingPresentation = value;
                }
            }
        }

        public bool CanDownload
        {
            get { return _canDownload; }
            set { SetProperty(ref _canDownload, value); }
        }

        public string? AlbumId
        {
            get { return _albumId; }
            set { SetProperty(ref _albumId, value); }
        }

        public bool FullScreen
        {
            get
            {
                return _fullScreen;
            }
            set
            {
                try
                {
                    // Video controls show only for a video item, with the info panel closed and
                    // not in full screen. The caption shows only when ShowCaption is on, details
                    // are hidden and there is text. Exceptions here are logged and not rethrown.
                    SetProperty(ref _fullScreen, value);
                    ShowVideoControls = !FullScreen && !ShowDetails && Medias != null && Index < Medias.Count && CurrentMedia.MediaType == MediaType.Video;
                    // ShowExpandButton depends on FullScreen, so the view is told to read it
                    // again.
                    OnPropertyChanged("ShowExpandButton");
                    CurrentMedia.CaptionVisible = !FullScreen && ShowCaption && !ShowDetails && !string.IsNullOrEmpty(Caption);

                }
                catch (Exception e)
                {
                    App.Analytics.LogException("FullPhotoViewModel.SetFullScreen", e);
                }
            }
        }

        public bool ShowVideoControls
        {
            get
            {
                return _showVideoControls;
            }
            set
            {
                // ExpandButtonMargin depends on this flag and is announced again. The shown item's
                // caption is lifted to clear the video bar: the bottom inset plus 110 with
                // controls, plus 30 without; with a 34-unit inset that is 144 or 64.
                SetProperty(ref _showVideoControls, value);
                OnPropertyChanged("ExpandButtonMargin");
                if (Medias != null && CurrentMedia != null)
                {
                    CurrentMedia.CaptionMargin = new Thickness(10, 0, 10, UtilsMobile.SafeAreaInsets.Bottom + (ShowVideoControls ? 110 : 30));
                }
            }
        }

        public bool ChromeCastAvailable
        {
            get
            {
                return _chromeCastAvailable;
            }
            set
            {
                SetProperty(ref _chromeCastAvailable, value);
            }
        }

        public bool ChromeCastConnected
        {
            get
            {
                return _chromeCastConnected;
            }
            set
            {
                SetProperty(ref _chromeCastConnected, value);
            }
        }

        public bool ChromeCastConnecting
        {
            get
            {
                return _chromeCastConnecting;
            }
            set
            {
                SetProperty(ref _chromeCastConnecting, value);
            }
        }

        public bool ShowDetails
        {
            get
            {
                return _showDetails;
            }
            set
            {
                SetProperty(ref _showDetails, value);
                OnPropertyChanged("ShowExpandButton");

                //fix iOS SafeArea bottom against CollectionView ItemsLayout.VerticalItemSpacing
                OnPropertyChanged("PagePadding");

                // Same rule as in the FullScreen setter, with CurrentMedia checked for null before
                // its type is read.
                ShowVideoControls = !FullScreen && !ShowDetails && Medias != null && CurrentMedia != null && Index < Medias.Count && CurrentMedia.MediaType == MediaType.Video;
                if (CurrentMedia != null)
                {
                    // value is the new ShowDetails, so opening the panel always hides the caption.
                    CurrentMedia.CaptionVisible = !FullScreen && ShowCaption && !value && !string.IsNullOrEmpty(Caption);
                }
            }
        }

        public bool SwipeEnabled
        {
            get
            {
                return _swipeEnabled;
            }
            set
            {
                SetProperty(ref _swipeEnabled, value);
            }
        }

        public bool ShowCaption
        {
            get
            {
                return _showCaption;
            }
            private set
            {
                // Only settable here. OnShowHideCaption toggles it, InitAsync loads it from
                // preferences and OnPlayPresentation forces it on.
                SetProperty(ref _showCaption, value);
            }
        }

        public bool IsAppleCloud
        {
            get
            {
                return _isAppleCloud;
            }
            set
            {
                SetProperty(ref _isAppleCloud, value);
            }
        }

        public bool CanCollapseDetails
        {
            get
            {
                return _canCollapseDetails;
            }
            set
            {
                SetProperty(ref _canCollapseDetails, value);
            }
        }

        public bool CanExpandDetails
        {
            get
            {
                return _canExpandDetails;
            }
            set
            {
                SetProperty(ref _canExpandDetails, value);
            }
        }

        public bool CanCollapseComments
        {
            get
            {
                return _canCollapseComments;
            }
            set
            {
                SetProperty(ref _canCollapseComments, value);
            }
        }

        public bool CanExpandComments
        {
            get
            {
                return _canExpandComments;
            }
            set
            {
                SetProperty(ref _canExpandComments, value);
            }
        }

        public bool ShowAlbumLink
        {
            get { return _showAlbumLink; }
            set { SetProperty(ref _showAlbumLink, value); }
        }

        public List<FileTag>? FileTags
        {
            get
            {
                return _fileTags;
            }
            set
            {
                // TagsTitle and FileTagsGeneric are computed from this list, so both are announced
                // with it.
                SetProperty(ref _fileTags, value);
                OnPropertyChanged("TagsTitle");
                OnPropertyChanged("FileTagsGeneric");
            }
        }

        public List<GenericObject>? FileTagsGeneric
        {
            get
            {
                // Builds a new wrapper list on every read. The third argument is true for
                // signed-in users and false for guests.
                return FileTags?.Select(fileTag => { return new GenericObject(fileTag.TagId, fileTag.Label, _guestSession == null); }).ToList();
            }
        }

        public List<Tag>? UserTags
        {
            get
            {
                return _userTags;
            }
            set
            {
                SetProperty(ref _userTags, value);
            }
        }

        public List<Comment>? Comments
        {
            get
            {
                return _comments;
            }
            set
            {
                // The comment height cap and the counted title both depend on the list.
                SetProperty(ref _comments, value);
                OnPropertyChanged("MaxCommentsHeight");
                OnPropertyChanged("CommentsTitle");
            }
        }

        public List<string>? Details
        {
            get
            {
                return _details;
            }
            set
            {
                // A new list always starts collapsed, and expand is offered only when there are
                // more rows than _fixedDetailRows; 9 rows with 4 fixed show the button. The detail
                // builders set _fixedDetailRows before assigning here, because the check reads it.
                SetProperty(ref _details, value);
                OnPropertyChanged("DetailsHeight");
                CanExpandDetails = _details.Count > _fixedDetailRows;
                CanCollapseDetails = false;
            }
        }

        public string? Caption
        {
            get
            {
                return _caption;
            }
            set
            {
                // Uses the same visibility rule as the FullScreen and ShowDetails setters, applied
                // to the shown item.
                SetProperty(ref _caption, value);
                if (Medias != null)
                {
                    CurrentMedia.CaptionVisible = !FullScreen && ShowCaption && !ShowDetails && !string.IsNullOrEmpty(value);
                }
            }

        }

        public string? PublishedDate
        {
            get
            {
                return _publishedDate;
            }
            set
            {
                SetProperty(ref _publishedDate, value);
            }
        }

        public string? FileSize
        {
            get
            {
                return _fileSize;
            }
            set
            {
                SetProperty(ref _fileSize, value);
            }
        }

        public string? GalleryPath
        {
            get
            {
                return _galleryPath;
            }
            set
            {
                SetProperty(ref _galleryPath, value);
            }
        }
        public string? SpacePath
        {
            get
            {
                return _spacePath;
            }
            set
            {
                SetProperty(ref _spacePath, value);
            }
        }

        public double InfoPanelHeight
        {
            get
            {
                // Converts the main display height from pixels to units before taking
                // DETAILS_HEIGHT_PERCENT of it.
                var display = DeviceDisplay.MainDisplayInfo;
                var screenHeight = display.Height / display.Density;
                return screenHeight * DETAILS_HEIGHT_PERCENT;
            }
        }

        public bool ShowExpandButton
        {
            get
            {
                // Offered only in portrait, with the details panel and full screen both off.
                // OnSizeAllocated announces it again after a size change.
                return !ShowDetails && !FullScreen && DeviceDisplay.MainDisplayInfo.Width < DeviceDisplay.MainDisplayInfo.Height;
            }
        }

        public int DetailsHeight
        {
            get
            {
                // Each row counts as 22 units. Collapsed shows at most _fixedDetailRows rows and
                // expanded shows all, so 9 rows with 4 fixed give 88 or 198.
                var count = Math.Min(Details?.Count ?? 0, _fixedDetailRows);

                if (CanCollapseDetails)
                {
                    count = Details?.Count ?? 0;
                }
                return count * 22;
            }
        }

        public string TagsTitle
        {
            get
            {
                // Localized label followed by the tag count, which is zero when the list is unset.
                return $"{CommonStrings.media_info_keywords} ({FileTags?.Count ?? 0})";
            }
        }

        public string? EditTextMessage
        {
            get
            {
                return _editTextMessage;
            }
            set
            {
                SetProperty(ref _editTextMessage, value);
            }
        }

        public string? EditTextPlaceholder
        {
            get
            {
                return _editTextPlaceholder;
            }
            set
            {
                SetProperty(ref _editTextPlaceholder, value);
            }
        }

        public string? EditTextValue
        {
            get
            {
                return _editTextValue;
            }
            set
            {
                SetProperty(ref _editTextValue, value);
            }
        }

        public ObservableCollection<Tuple<Tag, bool>>? TagsSelection
        {
            get
            {
                return _tagsSelection;
            }
            set
            {
                SetProperty(ref _tagsSelection, value);
            }
        }

        public ObservableCollection<Tuple<Tag, bool>>? TagsSelectionFiltered
        {
            get
            {
                return _tagsSelectionFiltered;
            }
            set
            {
                SetProperty(ref _tagsSelectionFiltered, value);
            }
        }

        public Thickness PagePadding
        {
            get
            {
                // Bottom padding only on iOS with details open, matching the note in the
                // ShowDetails setter.
                return new Thickness(0, 0, 0, DeviceInfo.Platform == DevicePlatform.iOS && ShowDetails ? UtilsMobile.SafeAreaInsets.Bottom : 0);
            }
        }

        public string CommentsTitle
        {
            get
            {
                return $"{CommonStrings.media_info_comments} ({Comments?.Count ?? 0})";
            }
        }

        public Media? CurrentMedia
        {
            get
            {
                // Null whenever the list is unset or Index is out of range, including the
                // transient -1 used during deletion.
                if (Medias == null || Index < 0 || Index >= Medias.Count) return null;
                return Medias[Index];
            }
        }
        
        public string ConfirmMessage
        {
            get
            {
                // Web assets and local files get different confirmation texts. CurrentMedia is
                // read without a check, so this is only read while an item is shown.
                if (CurrentMedia.IsWebAsset == false)
                {
                    return CommonStrings.confirm_delete_files;
                }
                return CommonStrings.confirm_delete_album_files;
            }
        }

        public int MaxCommentsHeight
        {
            get
            {
                // Caps the list at 60 while it is collapsed and at least that tall. Otherwise it
                // returns -1 as the no-cap value, for a short list or an expanded one.
                if (!_areCommentsExpanded && _commentsHeight >= MINIMUM_COMMENTS_HEIGHT)
                {
                    return MINIMUM_COMMENTS_HEIGHT;
                }
                return -1;
            }
        }

        /// <summary>
        /// Raised by Close before the modal page is removed, carrying whether any file was deleted.
        /// </summary>
        public event EventHandler<FullPhotosClosedEventArgs>? Closing;

        private async Task Close()
        {
            // Listeners hear of the close first; then the modal page is removed and the status bar
            // shown again.
            Closing?.Invoke(this, new FullPhotosClosedEventArgs(_wereFilesDeleted));
            await Navigation.PopModalAsync();
            App.Services?.GetService<IStatusBarChanger>()?.ShowStatusBar();
        }
        
        public override void OnSizeAllocated()
        {
            // Size and orientation affect both values, so they are read again after layout.
            OnPropertyChanged("ShowExpandButton");
            OnPropertyChanged("PagePadding");
        }


        private async Task OnShowHideCaption()
        {
            // IsBusy blocks a second command while one runs. It is released in finally, even after
            // a logged exception; the other handlers follow the same pattern.
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                // Any open popup is closed first, without animation, before the caption is
                // toggled.
                if (MopupService.Instance.PopupStack.Count > 0)
                {
                    await MopupService.Instance.PopAsync(false);
                }
                ShowCaption = !ShowCaption;
            }
            catch (Exception e)
            {
                App.Analytics.LogException("OnShowHideCaption", e);
            }
            finally
            {
                IsBusy = false;
            }

        }
        private async Task OnShowOptions()
        {
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                // A running presentation is stopped before the options menu opens.
                OnStopPresentation();
                await ShowMenu(new FullPhotoOptionsPopupPage());
            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnShowOptions", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnChromeCastTapped()
        {
            if (IsBusy) return;

            IsBusy = true;

            try
            {
                // Refresh de la liste des devices disponibles
                var popupChromecast = new CastDeviceChooserPopupPage();
                // The handler removes itself, so the chooser can be opened again without piling up
                // handlers; closing it also cancels device polling.
                popupChromecast.Disappearing += PopupPage_Disappearing;
                // Polling starts without being awaited, so the chooser opens while the device list
                // fills in.
                _ = RefreshDevices();
                await ShowMenu(popupChromecast);
            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnChromeCastTapped", e);
            }
            finally
            {
                IsBusy = false;
            }
        }
        private void PopupPage_Disappearing(object? sender, EventArgs e)
        {
            ((BasePopupPage)sender).Disappearing -= PopupPage_Disappearing;
            // Stops the RefreshDevices loop at its next check.
            _ctsRefreshDevices?.Cancel();
        }
        private async Task RefreshDevices()
        {
            // An earlier polling loop is cancelled and its source disposed before a new one
            // starts. The earlier loop exits at its next check, so only the newest one keeps
            // updating CastDevices.
            _ctsRefreshDevices?.Cancel();
            _ctsRefreshDevices?.Dispose();
            _ctsRefreshDevices = new();
            var ctRefresh = _ctsRefreshDevices.Token;
            var ct = GetCancellationToken();
            // Polls once a second until either the page token or the chooser token is cancelled.
            // An exception from the cast service ends the loop without being logged.
            while (!ct.IsCancellationRequested && !ctRefresh.IsCancellationRequested)
            {
                try
                {
                    CastDevices = _chromecast.GetAvailableDevices();
                }
                catch (Exception)
                {
                    break;
                }
                await Task.Delay(1000);
            }
        }

        private async Task OnCastDeviceTapped(CastDevice device)
        {
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                if (MopupService.Instance.PopupStack.Count > 0)
                {
                    await MopupService.Instance.PopAsync(false);
                }
                // The chooser is closed before the device is selected.
                _chromecast?.SelectDevice(device);
            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnCastDeviceTapped", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void OnStopCast()
        {
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                _chromecast?.StopCasting();
            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnStopCast", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnShowHelp()
        {
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                if (MopupService.Instance.PopupStack.Count > 0)
                {
                    await MopupService.Instance.PopAsync(false);
                }

                // The help page's view model gets its two images and localized texts before the
                // page is pushed inside its own NavigationPage.
                var help = new FullPhotoHelpPage();
                ((HelpViewModel)help.BindingContext).Init("play_big_white.png", "play_big.png", CommonStrings.help_title_full_photo, CommonStrings.help_text_full_photo);
                await Navigation.PushModalAsync(new NavigationPage(help));

                // Analytics records which help page was opened.
                App.Analytics.LogEvent("Help", new Dictionary<string, string>() { { "page", "FullPhoto" } });
            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnShowHelp", e);
            }
            finally
            {
                IsBusy = false;
            }

        }
        private async Task OnShowGalleryHelp()
        {
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                if (MopupService.Instance.PopupStack.Count > 0)
                {
                    await MopupService.Instance.PopAsync(false);
                }

                // Same flow as OnShowHelp, with the gallery images and texts and its own analytics
                // tag.
                var help = new GalleryHelpPage();
                ((HelpViewModel)help.BindingContext).Init("gallery_big_white.png", "gallery_big.png", CommonStrings.help_title_gallery, CommonStrings.help_text_gallery);
                await Navigation.PushModalAsync(new NavigationPage(help));

                App.Analytics.LogEvent("Help", new Dictionary<string, string>() { { "page", "FullPhoto-Gallery" } });
            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnShowHelp", e);
            }
            finally
            {
                IsBusy = false;
            }

        }

        /// <summary>
        /// Loads everything shown about one media: size and details, tags, and for web assets also
        /// comments, permissions, user tags and the space path. Several steps return early when ct
        /// is cancelled or media is no longer CurrentMedia, so a quick swipe does not overwrite the
        /// newer item's data.
        /// </summary>
        public async Task SetPhotoInfo(Media media, CancellationToken ct)
        {
            // These three reads start before any check; their results are used only if the media
            // is still current afterwards.
            var fileSize = await media.GetFileSize();
            var transferItem = await App.Database?.GetTransferItem(media.AlbumFile);
            var path = await media.GetMediaPath();

            // Vérification post async
            if (ct.IsCancellationRequested || media != CurrentMedia)
            {
                return;
            }

            PublishedDate = "";
            Caption = media.Caption;

            // Local files and items with a transfer record get details built on the device.
            // Everything else uses the exif data that came with the media.
            if (media.IsLocalFile || transferItem != null)
            {
                var statusItem = await App.Database?.GetUserItem(UserItemType.AppleAuthorization);
                // IsAppleCloud is true when the stored authorization item does not pass
                // UtilsMobile.HasAppleCloudAuthorization.
                IsAppleCloud = !UtilsMobile.HasAppleCloudAuthorization(statusItem);
                if (media.MediaType == MediaType.Photo)
                {
                    var beforeExifs = await media.GetExifsInfo();
                    // Exif data is read and passed through TryFixExifData. Both calls are awaited,
                    // so the current-item check is repeated before the rows are built.
                    var afterExifs = await App.MediaReader.TryFixExifData(beforeExifs);
                    if (ct.IsCancellationRequested || media != CurrentMedia) return;
                    SetDetailsFromLocalExifs(media, afterExifs);
                }
                else // Video
                {
                    // Videos show name, added date and shooting date. Those three rows fit within
                    // the four fixed rows, so no expand button appears.
                    _fixedDetailRows = 4;
                    var details = new List<string>
                    {
                        $"{CommonStrings.media_details_name}: {media.FileName}",
                        $"{CommonStrings.media_details_added_date}: {media.AddedDate.ToLocalTime().ToShortDateString()} {media.AddedDate.ToLocalTime().ToShortTimeString()}"
                    };
                    var localAddedDate = media.GetDateTaken().ToLocalTime();
                    details.Add($"{CommonStrings.media_details_shooting_date}: {localAddedDate.ToShortDateString()} {localAddedDate.ToShortTimeString()}");
                    Details = details;
                }
                // Size value followed by the localized megabyte unit.
                FileSize = fileSize + " " + CommonStrings.media_details_file_size_mb;

            }
            else
            {
                await SetDetailsFromRemoteExifs(media);
                FileSize = fileSize + " " + CommonStrings.media_details_file_size_mb;

            }
            if(App.Database != null)
            {
                // Tags are reloaded for every item while a database exists. A response without a
                // result leaves FileTags null.
                FileTags = (await App.RestClient.GetFileTags(_albumId, media.UniqueId))?.Result?.List;
            }


            if (media.IsWebAsset && AlbumId != null)
            {
                var cts = GetCancellationToken();
                CancelToken(ref cts);
                // Path of the item's album in the gallery. When the answer is not OK, the previous
                // GalleryPath is kept, and the album link shows only when a path is known.
                var responseGalleryPath = await App.RestClient.GetAlbumPath(AlbumId, cts);
                if (cts.IsCancellationRequested) return;
                if (responseGalleryPath.StatusCode == HttpStatusCode.OK)
                {
                    GalleryPath = responseGalleryPath.Result;
                }
                ShowAlbumLink = !string.IsNullOrEmpty(GalleryPath);
                CanCollapseComments = false;

                // Comments
                var responseComments = await App.RestClient.GetFileComments(_albumId, media.UniqueId, cts, _guestSession, pageSize: 10000);
                // Comments are requested in one page of up to 10000 and kept only if the item is
                // still current. An error response is shown to the user, and the loading
                // continues.
                if (cts.IsCancellationRequested || media != CurrentMedia) return;
                if (responseComments.StatusCode == HttpStatusCode.OK)
                {
                    Comments = responseComments.Result.List;
                }
                else
                {
                    UtilsMobile.ShowResponseError<ListOf<Comment>>(responseComments);
                }

                // Each newly shown web item starts with collapsed comments.
                _areCommentsExpanded = false;
                OnPropertyChanged("MaxCommentsHeight");

                // Guests may comment when allowed to create either keywords or comments.
                // Downloading needs the original-download right; signed-in users can do both.
                CanComment = _guestSession == null || _guestSession.AccessRules?.AllowCreateKeyword == true || _guestSession.AccessRules?.AllowCreateComment == true;
                CanDownload = _guestSession == null || _guestSession.AccessRules?.AllowDownloadOriginal == true;

                // Keywords
                var responseUserTags = await App.RestClient.GetUserTags(ct, new PageInfo()
                {
                    Offset = 0,
                    Size = 1000,
                    SortBy = SortBy.label,
                    SortDirection = SortDirection.Ascending
                });

                // The user tag list, up to 1000 sorted by label, is kept only if the item is still
                // current and the answer is OK.
                if (ct.IsCancellationRequested || media != CurrentMedia) return;
                if (responseUserTags.StatusCode == HttpStatusCode.OK)
                {
                    UserTags = responseUserTags.Result.List;
                }
            }
            else
            {
                // Items that are not web assets, or have no AlbumId, have no comments, can always
                // be downloaded and cannot be commented.
                Comments = null;
                CanDownload = true;
                CanComment = false;
            }

            // The space path is shown for web assets to signed-in users, and to guests only with
            // the explicit rule. Otherwise all three space fields are cleared, so an earlier
            // item's path does not remain.
            if(media.IsWebAsset && (_guestSession == null || _guestSession.AccessRules?.AllowShowSpaceAndAlbumBeforeAllowingSync == true))
            {
                await SetSpacePath(media.RemoteAlbumId, ct);
            }
            else
            {
                _spaceAlbum = null;
                SpacePath = null;
                _pathToSpaceAlbum = null;
            }
        }

        /// <summary>
        /// Builds a breadcrumb of the album's folders ending with the album label, and keeps the
        /// folder chain and album for OnAlbumLink. Parent folders [Family], folder Trips and album
        /// Rome give "Family / Trips / Rome"; an album without a folder gives just its label. A
        /// failed or cancelled request returns early and leaves SpacePath as it was.
        /// </summary>
        private async Task SetSpacePath(string remoteId, CancellationToken ct)
        {
            var path = "";
            var responseList = await App.RestClient.GetLastAlbums(1, null, remoteId, FoldersSorting.Name, SortDirection.Ascending, ct);
            if (ct.IsCancellationRequested || responseList.StatusCode != HttpStatusCode.OK || responseList.Result == null || responseList.Result.List.Count == 0) return;

            // The first returned album is taken as the media's album.
            _spaceAlbum = responseList.Result.List[0];

            if (!string.IsNullOrEmpty(_spaceAlbum.Folderid))
            {
                var pathToSpaceAlbum = new List<FolderDetail>();

                var responseFolder = await App.RestClient.GetFolderInfo(_spaceAlbum.Folderid, ct);
                if (ct.IsCancellationRequested || responseFolder.StatusCode != HttpStatusCode.OK || responseFolder.Result == null) return;
                var lastFolder = responseFolder.Result;
                // The ancestor path is fetched only when the folder has a parent. Its folders come
                // before the folder itself, both in the text and in the list.
                if (!string.IsNullOrEmpty(responseFolder.Result.ParentId))
                {
                    var responsePath = await App.RestClient.GetFolderPath(_spaceAlbum.Folderid, ct);
                    if (ct.IsCancellationRequested || responsePath.StatusCode != HttpStatusCode.OK || responsePath.Result?.List == null) return;
                    foreach (FolderDetail folder in responsePath.Result.List)
                    {
                        path += folder.Label + " / ";
                        pathToSpaceAlbum.Add(folder);
                    }
                }

                // Each folder adds a " / " separator, so the album label is appended last with no
                // trailing separator.
                path += lastFolder.Label + " / ";
                pathToSpaceAlbum.Add(lastFolder);

                _pathToSpaceAlbum = pathToSpaceAlbum;
            }
            path += _spaceAlbum.Label;

            SpacePath = path;
        }
 
        /// <summary>
        /// Builds detail rows from device exif data. Name, resolution, added date and shooting date
        /// are always present and are the four fixed rows; an optional row follows for each exif
        /// value that is present.
        /// </summary>
        private void SetDetailsFromLocalExifs(Media media, ExifData exifData)
        {
            var details = new List<string>();
            _fixedDetailRows = 4;
            details.Add($"{CommonStrings.media_details_name}: {media.FileName}");

            if (!string.IsNullOrEmpty(exifData.Width))
            {
                details.Add($"{CommonStrings.media_details_resolution}: {exifData.Width} x {exifData.Height}");
            }
            else
            {
                // An unknown width still produces a resolution row, showing a question mark, so
                // the fixed rows keep their order.
                details.Add($"{CommonStrings.media_details_resolution}: ?");
            }

            details.Add($"{CommonStrings.media_details_added_date}: {media.AddedDate.ToLocalTime().ToShortDateString()} {media.AddedDate.ToLocalTime().ToShortTimeString()}");
            var localAddedDate = media.GetDateTaken().ToLocalTime();
            details.Add($"{CommonStrings.media_details_shooting_date}: {localAddedDate.ToShortDateString()} {localAddedDate.ToShortTimeString()}");
            if (exifData.XResolution != null)
            {
                details.Add($"{CommonStrings.media_details_x_resolution}: {FormatExifs(exifData.XResolution)} dpi");
            }
            if (exifData.YResolution != null)
            {
                details.Add($"{CommonStrings.media_details_y_resolution}: {FormatExifs(exifData.YResolution)} dpi");
            }
            if (exifData.ExposureTime != null)
            {
                // Exposure is a decimal number of seconds shown as a reciprocal: 0.004 becomes
                // 1/250. An unparsable or zero value skips the row.
                var exposure = 0f;
                float.TryParse(exifData.ExposureTime, out exposure);
                if (exposure > 0)
                {
                    details.Add($"{CommonStrings.media_details_exposure}: 1/{Math.Round((1 / exposure), 0)} {CommonStrings.media_details_at} f / {exifData.FNumber}");
                }
            }
            if (exifData.FocalLength != null)
            {
                details.Add($"{CommonStrings.media_details_focal_length}: {FormatExifs(exifData.FocalLength)} mm");
            }
            if (exifData.ExposureBias != null)
            {
                details.Add($"{CommonStrings.media_details_exposure_distortion}: {FormatExifs(exifData.ExposureBias)} EV");
            }
            if (exifData.Iso != null)
            {
                details.Add($"{CommonStrings.media_details_iso_speed}: ISO {exifData.Iso}");
            }
            if (exifData.Make != null)
            {
                details.Add($"{CommonStrings.media_details_make}: {exifData.Make}");
            }
            if (exifData.Model != null)
            {
                details.Add($"{CommonStrings.media_details_model}: {exifData.Model}");
            }

            Details = details;
        }
        /// <summary>
        /// Builds detail rows from the exif data sent with a remote media. Five rows are fixed:
        /// name, resolution, upload date, the published-in label and the row after it. An uploader
        /// row appears only when the contact id matches a known contact.
        /// </summary>
        private async Task SetDetailsFromRemoteExifs(Media media)
        {
            // A null media produces no rows and leaves Details unchanged.
            if (media == null) return;
  
            var details = new List<string>();
            var exifData = media.Exifs;

            _fixedDetailRows = 5;
            details.Add($"{CommonStrings.media_details_name}: {media.FileName}");
            // Missing exif data shows ? for each dimension.
            details.Add($"{CommonStrings.media_details_resolution}: {exifData?.Width.ToString() ?? "?"} x {exifData?.Height.ToString() ?? "?"}");
            details.Add($"{CommonStrings.media_details_upload_date}: {media.AddedDate.ToLocalTime().ToShortDateString()} {media.AddedDate.ToLocalTime().ToShortTimeString()}");
            // Label row with nothing after the colon.
            details.Add($"{CommonStrings.media_details_published_in}:");
            if (!string.IsNullOrEmpty(exifData?.ContactId))
            {
                var contacts = await App.GetUserContacts(false);
                // The first contact whose id matches names the uploader; the list is fetched with
                // false as its argument.
                var userInfo = contacts?.FirstOrDefault(x => x.Contactid.Equals(exifData.ContactId));
                if (userInfo != null)
                {
                    details.Add($"{CommonStrings.media_details_upload_by}: {userInfo.Firstname} {userInfo.Lastname}");
                }
            }

            // Here the shooting date comes from ModificationDate.
            details.Add($"{CommonStrings.media_details_shooting_date}: {media.ModificationDate.ToLocalTime().ToShortDateString()} {media.ModificationDate.ToLocalTime().ToShortTimeString()}");
            if (exifData?.XResolution != null)
            {
                details.Add($"{CommonStrings.media_details_x_resolution}: {FormatExifs(exifData.XResolution)} dpi");
            }
            if (exifData?.YResolution != null)
            {
                details.Add($"{CommonStrings.media_details_y_resolution}: {FormatExifs(exifData.YResolution)} dpi");
            }
            // The exposure row needs both time and f-number, and the time is formatted in fraction
            // mode.
            if (exifData?.ExposureTime != null && exifData?.fNumber != null)
            {
                details.Add($"{CommonStrings.media_details_exposure}: {FormatExifs(exifData.ExposureTime, true)} {CommonStrings.media_details_at} f / {FormatExifs(exifData.fNumber)}");
            }
            if (exifData?.FocalLength != null)
            {
                details.Add($"{CommonStrings.media_details_focal_length}: {FormatExifs(exifData.FocalLength)} mm");
            }
            if (exifData?.ExposureBiasValue != null)
            {
                details.Add($"{CommonStrings.media_details_exposure_distortion}: {FormatExifs(exifData.ExposureBiasValue)} EV");
            }
            if (exifData?.IsoSpeedRatings != null)
            {
                details.Add($"{CommonStrings.media_details_iso_speed}: ISO {FormatExifs(exifData.IsoSpeedRatings)}");
            }
            if (exifData?.Make != null)
            {
                details.Add($"{CommonStrings.media_details_make}: {exifData.Make}");
            }
            if (exifData?.Model != null)
            {
                details.Add($"{CommonStrings.media_details_model}: {exifData.Model}");
            }

           Details = details;
        }

        /// <summary>
        /// Turns an exif rational such as "72/1" into a rounded number, "72". In fraction mode it
        /// keeps a fraction with 1 on one side: "1/250" stays "1/250" and "30/10" becomes "3/1". A
        /// value without a slash is returned unchanged, and a part that fails to parse counts as 0.
        /// </summary>
        private string FormatExifs(string value, bool fractionMode = false)
        {
            var result = value;
            if(value.IndexOf('/') > -1)
            {
                var splitted = value.Split('/');
                if (splitted.Length > 1)
                {
                    int.TryParse(splitted[0], out int valueInt);
                    int.TryParse(splitted[1], out int valueIntBis);

                    if (fractionMode)
                    {
                        // The larger side decides the form: a numerator above the denominator
                        // gives n/1, otherwise 1/n.
                        if(valueInt > valueIntBis)
                        {
                            result = Math.Round(valueInt / (double)valueIntBis, 0).ToString() + "/1";
                        }
                        else
                        {
                            result = "1/" + Math.Round(valueIntBis / (double)valueInt, 0).ToString();
                        }
                    }
                    else
                    {
                        // Math.Round uses banker's rounding by default, so "5/2" gives 2 and "7/2"
                        // gives 4.
                        result = Math.Round(valueInt / (double)valueIntBis).ToString();
                    }
                }
                else
                {
                    result = splitted[0];
                }
            }
            return result;
        }

        private void OnDoubleTap(ZoomableImage zoomableImage)
        {
            // Ignored unless the image is visible; a running presentation is stopped before
            // zooming.
            if (zoomableImage?.IsVisible != true) return;
            OnStopPresentation();
            zoomableImage?.DoubleTap();
        }

        /// <summary>
        /// Called when the carousel reports a video player. Each player is registered once. If its
        /// Source equals the current media's UniqueId, it becomes CurrentVideoPlayer and is set to
        /// autoplay.
        /// </summary>
        private void OnVideoPlayerChanged(CustomVideoPlayer cvp)
        {
            try
            {
                if (!_videoPlayers.Contains(cvp))
                {
                    if (CurrentMedia is { } currentMedia && cvp.Source?.Equals(currentMedia.UniqueId) == true)
                    {
                        CurrentVideoPlayer = cvp;
                        CurrentVideoPlayer.AutoPlay = true;
                    }
                    _videoPlayers.Add(cvp);
                }
            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnVideoPlayerChanged", e);
            }
        }

        /// <summary>
        /// Registers image controls once, so OnReloadPage can find the one bound to the shown
        /// media.
        /// </summary>
        private void OnImageControlChanged(ZoomableImage imageControl)
        {
            try
            {
                if (!_imageControls.Contains(imageControl))
                {
                    _imageControls.Add(imageControl);
                }
            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnImageControlChanged", e);
            }
        }

        private async Task InitAsync()
        {
            // Caption visibility starts from the stored preference.
            ShowCaption = await App.Preferences.GetShowCaption();
        }
        
        /// <summary>
        /// Closes any popup, then opens a confirmation popup bound to this view model. The delete
        /// itself runs later through OnValidate, because _validateAction is now Delete.
        /// </summary>
        private async Task OnDeleteFile()
        {
            if (IsBusy) return;
            if (MopupService.Instance.PopupStack.Count > 0)
            {
                await MopupService.Instance.PopAsync(false);
            }

            IsBusy = true;
            try
            {
                _validateAction = FullPhotoValidateAction.Delete;
                var confirmPopup = new ConfirmPopupPage(false);
                confirmPopup.BindingContext = this;
                await MopupService.Instance.PushAsync(confirmPopup);

            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnDeleteFile", e);
            }
            finally
            {
                IsBusy = false;
            }

        }

        /// <summary>
        /// Shared confirm handler for the popups: it runs the action recorded by the last opener.
        /// Each action closes its popup itself. A value matching none of the four branches does
        /// nothing.
        /// </summary>
        private async Task OnValidate()
        {
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                if (_validateAction == FullPhotoValidateAction.Delete)
                {
                    await DeleteCurrentMedia();
                }
                else if (_validateAction == FullPhotoValidateAction.EditCaption)
                {
                    await ChangeCaption();

                }
                else if (_validateAction == FullPhotoValidateAction.AddComment)
                {
                    await AddComment();
                }
                else if (_validateAction == FullPhotoValidateAction.AddTags)
                {
                    await ProcessTagsSelection();
                }
            }
            catch(Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnValidate", e);
            }
            finally
            {
                IsBusy = false;
            }

        }

        /// <summary>
        /// Sends the edited text and closes the popup. Only an OK response with a result updates
        /// both the media and the Caption property; an empty text is stored locally as null.
        /// Cancellation suppresses the error message.
        /// </summary>
        private async Task ChangeCaption()
        {
            var ct = GetCancellationToken();
            var media = CurrentMedia;
            var captionValue = string.IsNullOrEmpty(EditTextValue) ? null : EditTextValue;
            var response = await App.RestClient.ChangeCaption(_albumId, media?.UniqueId, EditTextValue, ct);
            if (MopupService.Instance.PopupStack.Count > 0)
            {
                await MopupService.Instance.PopAsync(false);
            }
            if (response.StatusCode != HttpStatusCode.OK || response.Result == null || ct.IsCancellationRequested)
            {
                if(!ct.IsCancellationRequested)
                {
                    UtilsMobile.ShowResponseError<AlbumFile>(response);
                }
                return;
            }
            media.Caption = captionValue;
            Caption = captionValue;
        }
        
        private async Task AddComment()
        {
            // The server must answer Created with the new comment. It is appended to a copy of
            // Comments so the setter raises notification, and the list is shown expanded so the
            // new comment is visible.
            var ct = GetCancellationToken();
            var media = CurrentMedia;

            var response = await App.RestClient.AddFileComment(AlbumId, media?.UniqueId, EditTextValue, ct, _guestSession);

            if (MopupService.Instance.PopupStack.Count > 0)
            {
                await MopupService.Instance.PopAsync(false);
            }

            if(ct.IsCancellationRequested)
            {
                return;
            }

            if (response.StatusCode == HttpStatusCode.Created && response.Result != null)
            {
                var newComments = new List<Comment>(Comments);
                newComments.Add(response.Result);
                Comments = newComments;
                _areCommentsExpanded = true;
                CanExpandComments = false;
                CanCollapseComments = true;
                OnPropertyChanged("MaxCommentsHeight");
            }
            else
            {
                UtilsMobile.ShowResponseError<Comment>(response);
            }
        }

        /// <summary>
        /// Applies the picker rows one by one. Checked rows without a TagId are created first;
        /// checked tags not yet on the file are added; unchecked tags on the file are removed. The
        /// first failure or cancellation returns at once, and FileTags is replaced only after the
        /// whole loop, so an early return leaves the shown tags as they were.
        /// </summary>
        private async Task ProcessTagsSelection()
        {
            var ct = GetCancellationToken();
            var media = CurrentMedia;

            await MopupService.Instance.PopAsync(false);

            // Works on a copy, so the comparisons below also see tags added earlier in the same
            // pass.
            var newFileTags = new List<FileTag>(FileTags);
            foreach (var item in TagsSelection)
            {
                string? tagId = item.Item1.TagId;
                if (item.Item2) // Checked
                {
                    var tag = item.Item1;
                    if (tagId == null) // Pas de TagId donc mot clef à créer
                    {
                        // Creation must answer Created; the new tag and its id then replace the
                        // placeholder, and it joins UserTags.
                        var responseTag = await App.RestClient.CreateUserTag(tag.Label, ct);
                        if (ct.IsCancellationRequested)
                        {
                            return;
                        }
                        if (responseTag.StatusCode != HttpStatusCode.Created || responseTag.Result == null)
                        {
                            UtilsMobile.ShowResponseError<Tag>(responseTag);
                            return;
                        }

                        tag = responseTag.Result;
                        tagId = responseTag.Result.TagId;
                        UserTags.Add(tag);
                    }
                    
                    if(!string.IsNullOrEmpty(tagId))
                    {
                        // A tag already on the file is skipped, so a row that was checked before
                        // needs no request.
                        if (newFileTags.Where(x => x.TagId.Equals(tagId)).Count() == 0)
                        {
                            var response = await App.RestClient.AddTagToFile(_albumId, media.UniqueId, tagId, ct);
                            if (ct.IsCancellationRequested)
                            {
                                return;
                            }
                            if (response.StatusCode != HttpStatusCode.OK || response.Result == null)
                            {
                                UtilsMobile.ShowResponseError<FileTag>(response);
                                return;
                            }
                            var fileTag = response.Result;
                            // The label is copied from the tag, so the new chip shows its text.
                            fileTag.Label = tag.Label;
                            newFileTags.Add(fileTag);
                        }
                    }
                }
                else // Non coché
                {
                    if(tagId != null && newFileTags.Where(x => x.TagId.Equals(tagId)).Count() > 0)
                    {
                        var response = await App.RestClient.RemoveTagFromFile(_albumId, media.UniqueId, tagId, ct);
                        if (ct.IsCancellationRequested)
                        {
                            return;
                        }
                        // Removal counts only with NoContent.
                        if (response.StatusCode != HttpStatusCode.NoContent)
                        {
                            UtilsMobile.ShowResponseError<object>(response);
                            return;
                        }

                        var fileTag = newFileTags.Where(x => x.TagId.Equals(tagId)).FirstOrDefault();
                        if(fileTag != null)
                        {
                            newFileTags.Remove(fileTag);
                        }
                    }
                }
            }
            FileTags = newFileTags;
        }

        /// <summary>
        /// Deletes the shown item, through the REST client for web assets and through the media
        /// reader for local files. It then removes the item from a copy of Medias and chooses what
        /// to show next.
        /// </summary>
        private async Task DeleteCurrentMedia()
        {
            var success = false;
            var mediaToDelete = CurrentMedia;
            await MopupService.Instance.PopAsync(false);

            // Nothing is deleted when no item is shown; the popup is already closed at this point.
            if (mediaToDelete == null) return;

            var ct = GetCancellationToken();
            // A playing video is stopped before its file goes away.
            CurrentVideoPlayer?.Stop();

            if (mediaToDelete.IsWebAsset)
            {
                var response = await App.RestClient.DeleteFile(AlbumId, mediaToDelete.UniqueId, ct, _guestSession);
                // A web delete counts only with NoContent. On failure the error is shown and
                // nothing else changes.
                success = response != null && response.StatusCode == HttpStatusCode.NoContent;
                if (!success)
                {
                    UtilsMobile.ShowResponseError<object>(response);
                    return;
                }
            }
            else
            {
                // A local delete counts when at least one file was removed.
                success = await App.Services.GetService<IMediaReader>().DeleteFiles(new List<Media>() { mediaToDelete }) > 0;
            }
            

            if (ct.IsCancellationRequested)
            {
                return;
            }

            // The toaster reports the outcome; only success changes the list.
            if (!success)
            {
                App.Services?.GetService<IToaster>()?.ShowError(CommonStrings.gallery_delete_files_fail);
            }
            else
            {
                App.Services?.GetService<IToaster>()?.ShowSuccess(CommonStrings.gallery_delete_file_success);
                _wereFilesDeleted = true;
                var newMedias = new List<Media>(Medias);
                newMedias.RemoveAt(Index);
                Medias = newMedias;
                // With 5 items and index 2 deleted, 4 remain and index 2 is reassigned through -1,
                // which reloads the item that moved into that slot. Deleting index 4 of 5 moves to
                // 3. Deleting the only item closes the viewer.
                if (_index < Medias.Count)
                {
                    var index = Index;
                    Index = -1;
                    Index = index;
                }
                else if (_index > 0)
                {
                    var index = Index;
                    Index = index - 1;
                }
                else
                {
                    await Close();
                }
            }
        }

        private async Task OnSwipeDown()
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                CurrentVideoPlayer?.Stop();
                OnStopPresentation();
                if (ShowDetails)
                {
                    // Swiping down first closes the details panel and sends
                    // LockOrientationMessage(false), as OnAppearing does. Only a swipe with
                    // details closed leaves the viewer.
                    WeakReferenceMessenger.Default.Send(new LockOrientationMessage(false));
                    ShowDetails = false;
                }
                else 
                {
                    await Close();
                }
            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnSwipeDown", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void OnShowLessDetails()
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                // Collapsing brings DetailsHeight back to the fixed rows.
                CanExpandDetails = true;
                CanCollapseDetails = false;
                OnPropertyChanged("DetailsHeight");
            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnShowLessDetails", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void OnShowMoreDetails()
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                // Expanding lets DetailsHeight count every row.
                CanExpandDetails = false;
                CanCollapseDetails = true;
                OnPropertyChanged("DetailsHeight");
            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnShowMoreDetails", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void OnShowLessComments()
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                // Collapsing restores the 60-unit cap on the comment list.
                _areCommentsExpanded = false;
                CanExpandComments = true;
                CanCollapseComments = false;
                OnPropertyChanged("MaxCommentsHeight");
            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnShowLessComments", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void OnTapTagRow(Tuple<Tag, bool> tup)
        {
            try
            {
                // Tuples are immutable, so the row is replaced in place with its flag flipped. The
                // filtered view is then rebuilt from rows whose label starts with EditTextValue,
                // ignoring case, or from all labelled rows when it is empty.
                var index = TagsSelection.IndexOf(tup);
                if (index >= 0)
                {
                    TagsSelection.RemoveAt(index);
                    TagsSelection.Insert(index, new Tuple<Tag, bool>(tup.Item1, !tup.Item2));

                    TagsSelectionFiltered = new ObservableCollection<Tuple<Tag, bool>>(TagsSelection.Where(x => x.Item1?.Label != null && (string.IsNullOrEmpty(EditTextValue) || x.Item1.Label.ToLower().StartsWith(EditTextValue.ToLower()) )));
                }

            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnTapTagRow", e);

            }
        }

        /// <summary>
        /// Acts only while a presentation runs, so every gesture handler can call it.
        /// </summary>
        private void OnStopPresentation()
        {
            if (PlayingPresentation)
            {
                _audioPlayer?.Stop();
                _ctsPresentation?.Cancel();
                PlayingPresentation = false;
            }
        }
        
        /// <summary>
        /// Starts a presentation: full screen after one second, and background sound loaded in
        /// parallel and played from about one second on. Cancelling _ctsPresentation stops the
        /// full-screen switch and the sound.
        /// </summary>
        private async Task OnPlayPresentation()
        {
            PlayingPresentation = true;
            ShowCaption = true;
            // _ctsPresentation is read without a null check, so a source must exist before this
            // runs.
            var ctPresentation = _ctsPresentation!.Token;

            var startTime = DateTime.Now;
            // Switches to full screen after the delay unless the presentation was stopped
            // meanwhile.
            _ = Task.Run(async () =>
            {
                await Task.Delay(PRESENTATION_FULLSCREEN_DELAY_MS);
                if (!ctPresentation.IsCancellationRequested)
                {
                    FullScreen = true;
                }
            });
            // Fetches the sound record for _soundId and downloads its default link. The player is
            // created only if the presentation is still running when the download answers.
            var soundTask = Task.Run(async () =>
            {
                Sound? sound = null;
                var responseSound = await App.RestClient.GetSound(_soundId, GetCancellationToken());
                if (responseSound.Result != null && responseSound.StatusCode == HttpStatusCode.OK)
                {
                    sound = responseSound.Result;
                }
                if (sound != null)
                {
                    using (var client = new HttpClient())
                    {
                        var request = new HttpRequestMessage(HttpMethod.Get, sound.Links.Default);
                        var response = await client.SendAsync(request);
                        if (!ctPresentation.IsCancellationRequested)
                        {
                            using (var stream = await response.Content.ReadAsStreamAsync())
                            {
                                // The player is created from the stream inside the using block.
                                _audioPlayer = AudioManager.Current.CreatePlayer(stream);
                            }
                        }
                    }
                }
            });
            await Task.Run(async () =>
            {
                // DEBUT - Démarrage des audio de FullPresentation
                if (TimeSpan.Compare(TimeSpan.FromMilliseconds(PRESENTATION_FULLSCREEN_DELAY_MS), DateTime.Now - startTime) == 1)
                {
                    await Task.Delay(PRESENTATION_FULLSCREEN_DELAY_MS);
                }
                if (!ctPresentation.IsCancellationRequested)
                {
                    // On attend que les fichiers audio soit chargés
                    await soundTask;
                    if (!ctPresentation.IsCancellationRequested && _audioPlayer != null)
                    {
                        _audioPlayer.Play();
                    }

                }
            });
        }

        /// <summary>
        /// Advances Index by one and wraps to 0 after the last item, so index 9 of 10 items goes to
        /// 0.
        /// </summary>
        private void SetNextIndex()
        {
            if (Index >= Medias.Count - 1)
            {
                Index = 0;
            }
            else
            {
                Index = Index + 1;
            }
        }
        
        /// <summary>
        /// Closes the viewer, then switches the root tab. Gallery items (AlbumId set) open the
        /// gallery tab at GalleryPath; other items open the space tab at the album found by
        /// SetSpacePath.
        /// </summary>
        private async Task OnAlbumLink()
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                await Close();
                if (Microsoft.Maui.Controls.Application.Current?.MainPage is TabbedPage tabbedPage)
                {
                    if (AlbumId != null)
                    {
                        tabbedPage.CurrentPage = tabbedPage.Children.FirstOrDefault(x => x is NavigationPage navPage && navPage.RootPage is MyGalleryPage);
                        if (((NavigationPage?)tabbedPage.CurrentPage)?.RootPage.BindingContext is MyGalleryViewModel vm)
                        {
                            vm.SetCurrentAlbumByPath(GalleryPath);
                        }
                    }
                    else
                    {
                        tabbedPage.CurrentPage = tabbedPage.Children.FirstOrDefault(x => x is NavigationPage navPage && navPage.RootPage is MySpacePage);
                        if (((NavigationPage)tabbedPage.CurrentPage).RootPage.BindingContext is MySpaceViewModel vm)
                        {
                            await vm.NavigateToAlbum(_pathToSpaceAlbum, _spaceAlbum);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnAlbumLink", e);
            }
            finally
            {
                IsBusy = false;
            }

        }

        private void OnReloadPage()
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                var media = CurrentMedia;
                if (media == null) return;
                // An item without a UniqueId is reloaded by assigning Index to itself, which
                // reruns the info loading. Photos and videos instead reload the control bound to
                // the item.
                if (media.UniqueId == null)
                {
                    Index = Index;
                }
                else if (media.MediaType == MediaType.Photo)
                {
                    var imageControl = _imageControls.Find(x => x.BindingContext != null && x.BindingContext.Equals(media));
                    if (imageControl != null)
                    {
                        imageControl.Reload();
                    }
                }
                else
                {
                    var videoPlayer = _videoPlayers.Find(x => x.BindingContext != null && x.BindingContext.Equals(media));
                    if (videoPlayer != null)
                    {
                        videoPlayer.Reload();
                    }
                }
            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnReloadPage", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void OnKeywordTextChanged(string text)
        {
            try
            {
                // Empty text shows all rows. Otherwise only rows whose label starts with the text,
                // ignoring case, are kept, and rows without a label are left out.
                TagsSelectionFiltered = new ObservableCollection<Tuple<Tag, bool>>(TagsSelection.Where(x => 
                {
                    if (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(x.Item1?.Label))
                    {
                        return x.Item1.Label.ToLower().StartsWith(text.ToLower());
                    }
                    return string.IsNullOrEmpty(text);
                }));
            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnKeywordTextChanged", e);

            }
        }

        /// <summary>
        /// Adds or checks the tag typed in the picker box and clears the box. Empty text does
        /// nothing.
        /// </summary>
        private void OnAddNewTag(ListView listView)
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                if (string.IsNullOrEmpty(EditTextValue)) return;
                var label = EditTextValue;
                EditTextValue = "";
                // Matches an existing row ignoring case, so typing "Beach" reuses a "beach" tag.
                var tup = TagsSelection.FirstOrDefault(x => x.Item1?.Label != null && x.Item1.Label.ToLower().Equals(label.ToLower()));
                if (tup == null)
                {
                    // A row for a new tag has no TagId; ProcessTagsSelection creates the tag on
                    // validation.
                    tup = new Tuple<Tag, bool>(new Tag { Label = label }, true);
                    TagsSelection.Add(tup);
                    // The collection is rebuilt sorted by label, so the new row appears in order.
                    TagsSelection = new ObservableCollection<Tuple<Tag, bool>>(TagsSelection.OrderBy(x => x.Item1.Label));
                }
                else if (tup.Item2 == false)
                {
                    // An existing unchecked row is replaced at the same index by a checked copy;
                    // an already checked row stays as it is.
                    var index = TagsSelection.IndexOf(tup);
                    if (index >= 0)
                    {
                        tup = new Tuple<Tag, bool>(tup.Item1, true);
                        TagsSelection.RemoveAt(index);
                        TagsSelection.Insert(index, tup);
                    }
                }
                // The filter is reset to all rows and the list scrolled to the added or checked
                // row.
                TagsSelectionFiltered = new ObservableCollection<Tuple<Tag, bool>>(TagsSelection);
                listView.ScrollTo(tup, ScrollToPosition.Center, false);
            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnAddNewTag", e);

            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Reloads the user tags and builds the picker with one row per labelled tag, checked when
        /// FileTags contains its id, sorted by label. It then opens the tag popup bound to this
        /// view model.
        /// </summary>
        private async Task OnAddTags()
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                _validateAction = FullPhotoValidateAction.AddTags;

                // Clears the shared text, so the keyword filter starts empty.
                EditTextValue = null;

                UserTags = await App.GetUserTags();

                // Tag selection
                TagsSelection = new ObservableCollection<Tuple<Tag, bool>>(UserTags.Where(y => !string.IsNullOrEmpty(y.Label)).Select(x => new Tuple<Tag, bool>(x, FileTags.Where(y => y.TagId.Equals(x.TagId)).Count() > 0)).OrderBy(z => z.Item1.Label));
                TagsSelectionFiltered = new ObservableCollection<Tuple<Tag, bool>>(TagsSelection);

                // Ouverture popup
                _editTagsPopup = new EditTagsPopupPage();
                _editTagsPopup.BindingContext = this;
                await MopupService.Instance.PushAsync(_editTagsPopup);
            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnAddTags", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnEditCaption()
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                // Prefills the shared edit text with the current caption, so the popup edits
                // rather than replaces it.
                _validateAction = FullPhotoValidateAction.EditCaption;
                EditTextValue = Caption;
                EditTextMessage = CommonStrings.media_info_edit_caption;
                EditTextPlaceholder = CommonStrings.media_info_caption;
                var popup = new EditTextPopupPage();
                popup.BindingContext = this;
                await MopupService.Instance.PushAsync(popup);
            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnEditCaption", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnAddComment()
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                // Comments start from empty text and use the multi-line popup.
                _validateAction = FullPhotoValidateAction.AddComment;
                EditTextValue = "";
                EditTextMessage = CommonStrings.media_info_add_comment;
                EditTextPlaceholder = CommonStrings.media_info_comment;
                var popup = new EditMultilineTextPopup();
                popup.BindingContext = this;
                await MopupService.Instance.PushAsync(popup);

            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnAddComment", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Removes one tag chip directly, without the picker. The tag is found by the chip's Id,
        /// and the request uses the tag's own FileId. Only NoContent updates the list, through a
        /// copy so the setter announces it.
        /// </summary>
        private async Task OnRemoveFileTag(GenericObject genericObject)
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                var ct = GetCancellationToken();
                var fileTag = FileTags.Where(a => a.TagId.Equals(genericObject.Id)).FirstOrDefault();
                if (fileTag == null) return;

                var response = await App.RestClient.RemoveTagFromFile(_albumId, fileTag.FileId, fileTag.TagId, ct);
                if (!ct.IsCancellationRequested && response.StatusCode == HttpStatusCode.NoContent)
                {
                    App.Services?.GetService<IToaster>()?.ShowSuccess(CommonStrings.media_info_tag_deleted);
                    var newFileTags = new List<FileTag>(FileTags);
                    newFileTags.Remove(fileTag);
                    FileTags = newFileTags;
                }
                else
                {
                    UtilsMobile.ShowResponseError<object>(response);
                }
            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnRemoveFileTag", e);

            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Deletes one comment. On NoContent the list is rebuilt without that comment id, which
        /// also updates the counted title.
        /// </summary>
        private async Task OnDeleteComment(Comment comment)
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                var ct = GetCancellationToken();
                var response = await App.RestClient.DeleteFileComment(_albumId, CurrentMedia?.UniqueId, comment.CommentId, ct, _guestSession);
                if (response.StatusCode != HttpStatusCode.NoContent)
                {
                    UtilsMobile.ShowResponseError<object>(response);
                }
                else
                {
                    Comments = Comments?.Where(x => x.CommentId != comment.CommentId).ToList();
                }
            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnDeleteComment", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Queues the shown item's album file for download, with the album id, name and folder
        /// given to the page, after closing any popup.
        /// </summary>
        private async Task OnDownload()
        {
            if (IsBusy) return;
            if (MopupService.Instance.PopupStack.Count > 0)
            {
                await MopupService.Instance.PopAsync(false);
            }

            IsBusy = true;
            try
            {
                var file = CurrentMedia?.AlbumFile;
                await App.TransferManager.AddPhotosToDownload(new List<AlbumFile>() { file }, _albumId, _albumName, _albumFolder, null);
                App.Services?.GetService<IToaster>()?.ShowSuccess(CommonStrings.media_added_download);
            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnDownload", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

		private void OnShowMoreComments()
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                // Expanding removes the cap; MaxCommentsHeight is announced so the list grows.
                _areCommentsExpanded = true;
                CanExpandComments = false;
                CanCollapseComments = true;
                OnPropertyChanged("MaxCommentsHeight");
            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnShowMoreComments", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Called when the comment list is laid out: it stores the height and sets the buttons. At
        /// 60 or more while collapsed, expand is offered; above 60 while expanded, collapse is
        /// offered; below 60 while expanded, collapse is withdrawn. Exactly 60 while expanded
        /// changes neither.
        /// </summary>
        private void OnCommentsSizeChanged(StackLayout sl)
        {
            try
            {
                _commentsHeight = sl.Height;

                if (sl.Height >= MINIMUM_COMMENTS_HEIGHT && !_areCommentsExpanded)
                {
                    CanExpandComments = true;
                    CanCollapseComments = false;
                }
                else if (sl.Height > MINIMUM_COMMENTS_HEIGHT && _areCommentsExpanded)
                {
                    CanCollapseComments = true;
                    CanExpandComments = false;
                }
                else if (sl.Height < MINIMUM_COMMENTS_HEIGHT && _areCommentsExpanded)
                {
                    CanCollapseComments = false;
                }

                // Announced in every case, because the stored height feeds MaxCommentsHeight.
                OnPropertyChanged("MaxCommentsHeight");

            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnCommentsSizeChanged", e);
            }
        }

        private void OnSwipeUp()
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                OnStopPresentation();

                // Details open only in portrait, together with LockOrientationMessage(true).
                if (!ShowDetails && DeviceDisplay.MainDisplayInfo.Width < DeviceDisplay.MainDisplayInfo.Height)
                {
                    WeakReferenceMessenger.Default.Send(new LockOrientationMessage(true));
                    ShowDetails = true;
                }
            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnSwipeUp", e);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnBack()
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                // Stops video and presentation before closing.
                CurrentVideoPlayer?.Stop();
                OnStopPresentation();
                await Close();
            }
            catch (Exception e)
            {
                App.Analytics.LogException("FullPhotoViewModel.OnBack", e);
            }
            finally
            {
                IsBusy = false;
            }
        }
        
        /// <summary>
        /// Subscribes to cast events and reads the current state; if the cast service throws, all
        /// cast flags are turned off. It also registers for the carousel-swipe and image-moved
        /// messages. OnDisappearing undoes these subscriptions.
        /// </summary>
        public override void OnAppearing()
        {
            base.OnAppearing();
            if (_chromecast != null)
            {
                try
                {
                    _chromecast.FinishedPlaying += Chromecast_FinishedPlaying;
                    _chromecast.AvailabilityChanged += Chromecast_AvailabilityChanged;
                    ChromeCastAvailable = _chromecast.IsAvailable;
                    ChromeCastConnected = _chromecast.IsConnected;
                    ChromeCastConnecting = false;
                }
                catch (Exception)
                {
                    ChromeCastAvailable = false;
                    ChromeCastConnected = false;
                    ChromeCastConnecting = false;
                }
            }
            WeakReferenceMessenger.Default.Send(new LockOrientationMessage(false));
            WeakReferenceMessenger.Default.Register<DisableCarouselSwipeMessage>(this, (r, m) =>
            {
                // The message carries whether swipes are disabled, so its value is inverted.
                SwipeEnabled = !m.Value;
            });
            WeakReferenceMessenger.Default.Register<UserMovedImageMessage>(this, (r, m) =>
            {
                // Moving an image by hand stops a running presentation.
                OnStopPresentation();
            });
        }

        private void Chromecast_AvailabilityChanged(object? sender, ChromeCastState state)
        {
            // Connecting counts as available as well as connecting; only Connected sets the
            // connected flag.
            ChromeCastAvailable = state == ChromeCastState.Available || state == ChromeCastState.Connecting;
            ChromeCastConnected = state == ChromeCastState.Connected;
            ChromeCastConnecting = state == ChromeCastState.Connecting;
        }

        /// <summary>
        /// Reverses OnAppearing: it drops the cast handlers and message registrations, stops sound
        /// and the presentation, clears the tracked video players and sends
        /// LockOrientationMessage(true).
        /// </summary>
        public override void OnDisappearing()
        {
            base.OnDisappearing();

            if(_chromecast != null)
            {
                _chromecast.FinishedPlaying -= Chromecast_FinishedPlaying;
                _chromecast.AvailabilityChanged -= Chromecast_AvailabilityChanged;
            }
            _audioPlayer?.Stop();
            _ctsPresentation?.Cancel();
            _videoPlayers?.Clear();
            WeakReferenceMessenger.Default.Send(new LockOrientationMessage(true));
            WeakReferenceMessenger.Default.Unregister<DisableCarouselSwipeMessage>(this);
            WeakReferenceMessenger.Default.Unregister<UserMovedImageMessage>(this);

        }


    }
}
