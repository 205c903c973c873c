/*
 * Unit tests for the shared layer that the screens use. The tests call value converters directly
 * through a local Convert helper with the invariant culture. They also cover BaseViewModel token
 * and popup-menu handling, EventToCommandBehavior, the PopUntilDestination navigation extension,
 * and helpers for e-mail checks, MD5, gallery grouping, error texts, folder sorting, hints and
 * cloud-file conversion. Two tests touch process-wide state: the menu test uses the MopupService
 * popup stack, and the hint test uses the stored "hint_to_show" preference.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lorvevo.Converters;
using Lorvevo.Extensions;
using Lorvevo.Helpers;
using Lorvevo.Models;
using Lorvevo.Models.Database;
using Lorvevo.Models.Rest;
using Lorvevo.Services;
using Lorvevo.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Xunit;

namespace Lorvevo.Tests
{
    // Règles de la couche commune (002) sur lesquelles reposent les écrans
    public class SharedLayerTests
    {
        /// <summary>
        /// Inside this class, Convert resolves to this helper rather than System.Convert. The
        /// target type is object, and the invariant culture keeps text results such as "42%" the
        /// same on every machine.
        /// </summary>
        private static object Convert(IValueConverter converter, object value, object parameter = null)
            => converter.Convert(value, typeof(object), parameter, CultureInfo.InvariantCulture);

        #region Convertisseurs booléens

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        [InlineData(null, true)]
        public void Negate_inverts_and_treats_null_as_false(bool? value, bool expected)
        {
            // The null row expects true, so null is read as false and then inverted.
            Assert.Equal(expected, Convert(new Negate(), value));
        }

        [Fact]
        public void Null_checks_drive_visibility()
        {
            // FalseIsNullOrEmpty gives false for both null and "", and true only for a non-empty
            // string.
            Assert.Equal(true, Convert(new TrueIfNull(), null));
            Assert.Equal(false, Convert(new TrueIfNull(), "x"));
            Assert.Equal(false, Convert(new TrueIfNotNull(), null));
            Assert.Equal(true, Convert(new TrueIfNotNull(), new object()));
            Assert.Equal(false, Convert(new FalseIsNullOrEmpty(), ""));
            Assert.Equal(false, Convert(new FalseIsNullOrEmpty(), null));
            Assert.Equal(true, Convert(new FalseIsNullOrEmpty(), "Anne"));
        }

        [Fact]
        public void False3True1_gives_the_column_span()
        {
            // A true flag spans 1 column and a false flag spans 3.
            Assert.Equal(1, Convert(new False3True1(), true));
            Assert.Equal(3, Convert(new False3True1(), false));
        }

        #endregion

        #region Convertisseurs de listes

        [Theory]
        [InlineData(-1, true, false, false, false)]
        [InlineData(0, false, true, false, false)]
        [InlineData(1, true, false, true, false)]
        [InlineData(2, true, false, true, true)]
        public void List_converters_follow_the_count(int count, bool nullOrHasItems, bool empty, bool hasItems, bool moreThanOne)
        {
            // A count of -1 stands for a null list. For example, -1 gives null, which counts as
            // "null or has items" but not as empty.
            List<string> list = count < 0 ? null : Enumerable.Repeat("a", count).ToList();

            Assert.Equal(nullOrHasItems, Convert(new TrueIfListNullOrHasItems(), list));
            Assert.Equal(empty, Convert(new TrueIfListEmpty(), list));
            Assert.Equal(hasItems, Convert(new TrueIfListHasItems(), list));
            Assert.Equal(moreThanOne, Convert(new TrueIfListHasMoreThanOne(), list));
        }

        [Fact]
        public void Picker_row_height_grows_with_the_items()
        {
            // Height equals the item count times ROW_HEIGHT, so 3 items give 3 × ROW_HEIGHT.
            var height = (GridLength)Convert(new ItemsToGridRowHeight(), new List<int> { 1, 2, 3 });
            Assert.Equal(3 * ItemsToGridRowHeight.ROW_HEIGHT, height.Value);
            Assert.Equal(GridLength.Auto, Convert(new HeightAutoIfNotNull(), "album"));
            // A null value collapses the row to zero height, while any non-null value gives Auto.
            Assert.Equal(0, ((GridLength)Convert(new HeightAutoIfNotNull(), null)).Value);
        }

        #endregion

        #region Convertisseurs de médias et groupes

        [Fact]
        public void Media_converters_tell_videos_apart_and_groups_chain_them()
        {
            var video = new Media { MediaType = MediaType.Video, FilePath = "/DCIM/a.mp4" };
            var photo = new Media { MediaType = MediaType.Photo, FilePath = "/DCIM/a.jpg" };
            // A ValueConverterGroup passes each converter's output to the next. Here a video gives
            // true from MediaIsVideo, and Negate turns that into false.
            var mediaIsNotVideo = new ValueConverterGroup { new MediaIsVideo(), new Negate() };

            Assert.Equal(true, Convert(new MediaIsVideo(), video));
            Assert.Equal(false, Convert(new MediaIsVideo(), photo));
            Assert.Equal(false, Convert(mediaIsNotVideo, video));
            Assert.Equal(true, Convert(mediaIsNotVideo, photo));
        }

        [Fact]
        public void Video_source_is_the_video_id_the_player_reads()
        {
            // For a video, the source is its UniqueId as a string. For a photo, the source is
            // null, so nothing is played.
            Assert.Equal("42", Convert(new MediaToVideoSource(), new Media { MediaType = MediaType.Video, UniqueId = "42" }));
            Assert.Null(Convert(new MediaToVideoSource(), new Media { MediaType = MediaType.Photo, UniqueId = "43" }));
        }

        #endregion

        #region Convertisseurs de transferts

        /// <summary>
        /// Working, InProgress and Waiting count as going. Paused and Disabled count as paused.
        /// Ready counts as neither.
        /// </summary>
        [Theory]
        [InlineData(TransferManagerState.Working, true, false)]
        [InlineData(TransferManagerState.InProgress, true, false)]
        [InlineData(TransferManagerState.Waiting, true, false)]
        [InlineData(TransferManagerState.Paused, false, true)]
        [InlineData(TransferManagerState.Ready, false, false)]
        [InlineData(TransferManagerState.Disabled, false, true)]
        public void Transfer_state_converters(TransferManagerState state, bool going, bool paused)
        {
            Assert.Equal(going, Convert(new TrueIfTransfersGoing(), state));
            Assert.Equal(paused, Convert(new TrueIfTransfersPaused(), state));
        }

        [Fact]
        public void Transfer_direction_and_progress()
        {
            var isNotUpload = new ValueConverterGroup { new TransferIsUpload(), new Negate() };
            Assert.Equal(true, Convert(new TransferIsUpload(), TransferType.Upload));
            Assert.Equal(true, Convert(isNotUpload, TransferType.Download));
            // 0.42 becomes "42%". A progress above 1, such as 1.7, is capped at "100%".
            Assert.Equal("42%", Convert(new ProgressToPercentage(), 0.42));
            Assert.Equal("100%", Convert(new ProgressToPercentage(), 1.7));
        }

        [Fact]
        public void Popup_margin_keeps_popups_above_the_navigation_bar()
        {
            // The popup margin keeps the left, right and bottom insets and drops the top:
            // (1,30,2,48) gives (1,0,2,48). The bottom margin keeps only the bottom inset.
            var margin = (Thickness)Convert(new SafeAreaToPopupMargin(), new Thickness(1, 30, 2, 48));
            Assert.Equal(new Thickness(1, 0, 2, 48), margin);
            Assert.Equal(new Thickness(0, 0, 0, 48), Convert(new SafeAreaToBottomMargin(), new Thickness(1, 30, 2, 48)));
        }

        #endregion

        #region BaseViewModel : occupé et annulation

        /// <summary>
        /// Exposes the protected OnCancel so the tests can trigger the cancel path directly.
        /// </summary>
        private class TestViewModel : BaseViewModel
        {
            public Task Cancel() => OnCancel();
        }

        [Fact]
        public void The_page_token_lives_until_cancelled_then_a_fresh_one_is_given()
        {
            var vm = new TestViewModel();
            // Repeated calls return the same page token until CancelCancellationToken cancels it.
            // The next call then hands out a new, uncancelled token.
            var first = vm.GetCancellationToken();

            Assert.Equal(first, vm.GetCancellationToken());
            Assert.Equal(first, vm.CancellationToken);

            vm.CancelCancellationToken();

            Assert.True(first.IsCancellationRequested);
            var second = vm.GetCancellationToken();
            Assert.False(second.IsCancellationRequested);
            Assert.NotEqual(first, second);
        }

        [Fact]
        public void CancelToken_cancels_the_previous_request_only()
        {
            var vm = new TestViewModel();
            var page = vm.GetCancellationToken();

            // The expected results show that CancelToken replaces the token passed by ref with a
            // new request token, and that the next CancelToken cancels the request token handed
            // out before it.
            var request1 = page;
            vm.CancelToken(ref request1);
            var request2 = vm.GetCancellationToken();
            vm.CancelToken(ref request2);

            Assert.True(request1.IsCancellationRequested);
            Assert.False(request2.IsCancellationRequested);
            // Cancelling a request never cancels the page token.
            Assert.False(page.IsCancellationRequested);

            // Cancelling the page token also cancels the current request token, so request tokens
            // are tied to the page.
            vm.CancelCancellationToken();
            Assert.True(request2.IsCancellationRequested);
        }

        [Fact]
        public async Task Menus_use_the_view_model_unless_bound_and_cancel_closes_the_top_one()
        {
            var vm = new TestViewModel();
            var own = new object();
            var menu = new Lorvevo.Views.Popups.BasePopupPage();
            var ownMenu = new Lorvevo.Views.Popups.BasePopupPage { BindingContext = own };

            // ShowMenu sets the view model as BindingContext only on a popup that has none, then
            // pushes the popup onto the Mopups stack.
            await vm.ShowMenu(menu);
            await vm.ShowMenu(ownMenu);

            Assert.Same(vm, menu.BindingContext);
            Assert.Same(own, ownMenu.BindingContext);
            Assert.Same(ownMenu, Mopups.Services.MopupService.Instance.PopupStack.Last());

            // Each cancel closes the popup on top of the stack, so ownMenu closes first and menu
            // second. The assertions check only the top of the stack and membership.
            await vm.Cancel();
            Assert.Same(menu, Mopups.Services.MopupService.Instance.PopupStack.Last());
            await vm.Cancel();
            Assert.DoesNotContain(menu, Mopups.Services.MopupService.Instance.PopupStack);
        }

        #endregion

        #region Comportements et navigation

        /// <summary>
        /// A view with one plain EventHandler event and one EventHandler&lt;string&gt; event, so
        /// the behavior can be attached to either by name.
        /// </summary>
        private class EventSource : ContentView
        {
            public event System.EventHandler Tapped;
            public event System.EventHandler<string> TextEdited;

            public void RaiseTapped() => Tapped?.Invoke(this, System.EventArgs.Empty);
            public void RaiseTextEdited(string text) => TextEdited?.Invoke(this, text);
        }

        [Fact]
        public void EventToCommand_passes_parameter_then_payload_then_sender()
        {
            var source = new EventSource();
            object received = null;
            var command = new Command<object>(p => received = p);

            // For the string event, the command receives the event payload "lac".
            var onText = new EventToCommandBehaviorProbe(source, "TextEdited", command);
            source.RaiseTextEdited("lac");
            Assert.Equal("lac", received);

            // For the plain event, whose args are EventArgs.Empty, the command receives the sender
            // instead.
            var onTap = new EventToCommandBehaviorProbe(source, "Tapped", command);
            source.RaiseTapped();
            Assert.Same(source, received);

            // Once set, a CommandParameter wins over both the payload and the sender. It affects
            // only this behavior, not the one attached to TextEdited.
            onTap.Behavior.CommandParameter = "fixed";
            source.RaiseTapped();
            Assert.Equal("fixed", received);
        }

        private class ManagePage : ContentPage { }

        /// <summary>
        /// The stack is root, ManagePage, then two plain pages. Popping until ManagePage removes
        /// the two pages above it.
        /// </summary>
        [Fact]
        public async Task PopUntilDestination_goes_back_to_the_last_page_of_that_type()
        {
            var root = new ContentPage();
            var navigationPage = new NavigationPage(root);
            var manage = new ManagePage();
            await navigationPage.Navigation.PushAsync(manage);
            await navigationPage.Navigation.PushAsync(new ContentPage());
            await navigationPage.Navigation.PushAsync(new ContentPage());

            await navigationPage.Navigation.PopUntilDestination(typeof(ManagePage));

            Assert.Equal(new Page[] { root, manage }, navigationPage.Navigation.NavigationStack);

            // When ManagePage is already on top, a second call leaves the stack at 2 pages.
            await navigationPage.Navigation.PopUntilDestination(typeof(ManagePage));
            Assert.Equal(2, navigationPage.Navigation.NavigationStack.Count);
        }

        /// <summary>
        /// Adding the behavior to the element's Behaviors attaches it, which is when it subscribes
        /// to the named event.
        /// </summary>
        private class EventToCommandBehaviorProbe
        {
            public Lorvevo.Behaviors.EventToCommandBehavior Behavior { get; } = new Lorvevo.Behaviors.EventToCommandBehavior();

            public EventToCommandBehaviorProbe(VisualElement element, string eventName, System.Windows.Input.ICommand command)
            {
                Behavior.EventName = eventName;
                Behavior.Command = command;
                element.Behaviors.Add(Behavior);
            }
        }

        #endregion

        #region Aides

        /// <summary>
        /// Surrounding spaces are accepted. A domain without a dot, a space instead of "@", the
        /// empty string and null are all rejected.
        /// </summary>
        [Theory]
        [InlineData("anne@example.org", true)]
        [InlineData(" anne@example.org ", true)]
        [InlineData("anne@example", false)]
        [InlineData("anne example.org", false)]
        [InlineData("", false)]
        [InlineData(null, false)]
        public void IsValidEmail(string email, bool expected)
        {
            Assert.Equal(expected, Utils.IsValidEmail(email));
        }

        [Fact]
        public void Md5_checksum_is_lower_case_hex()
        {
            using var stream = new MemoryStream(Encoding.ASCII.GetBytes("abc"));
            // The expected value is the lower-case hex MD5 digest of the three ASCII bytes "abc".
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Utils.GetMd5Checksum(stream));
        }

        [Fact]
        public void Gallery_is_grouped_by_month_newest_first_in_rows_of_three()
        {
            // Four photos from 1 to 4 March 2024 and one from 25 December 2023 form two month
            // groups, newest month first. March's four photos fill a row of 3 and a row of 1, and
            // the newest photo, m4, comes first.
            var medias = Enumerable.Range(1, 4).Select(d => new Media { UniqueId = "m" + d, DateTaken = new System.DateTime(2024, 3, d) })
                .Append(new Media { UniqueId = "old", DateTaken = new System.DateTime(2023, 12, 25) })
                .ToList();

            var groups = UtilsMobile.OrganizePhotos(medias);

            Assert.Equal(2, groups.Count);
            Assert.Equal(new[] { 3, 1 }, groups[0].Select(row => row.Count));
            Assert.Equal("m4", groups[0][0][0].UniqueId);
            Assert.Equal("old", groups[1].Single().Single().UniqueId);
        }

        [Fact]
        public void Response_error_text_comes_from_the_error_code_first()
        {
            // A known error code such as 82 maps to its resource text. An unknown code with
            // showToUser set falls back to the server's message. Without showToUser, the caller's
            // fallback is used, and a 401 always gives the session-expired text.
            var coded = new ResponseResultGeneric<string>(HttpStatusCode.BadRequest, errorMessage: "server text", errorCode: 82, showToUser: true);
            var shown = new ResponseResultGeneric<string>(HttpStatusCode.BadRequest, errorMessage: "server text", errorCode: 999999, showToUser: true);
            var hidden = new ResponseResultGeneric<string>(HttpStatusCode.BadRequest, errorMessage: "server text");

            Assert.Equal(Lorvevo.Core.Resources.Errors.error_82, UtilsMobile.GetResponseErrorMessage(coded, "fallback"));
            Assert.Equal("server text", UtilsMobile.GetResponseErrorMessage(shown, "fallback"));
            Assert.Equal("fallback", UtilsMobile.GetResponseErrorMessage(hidden, "fallback"));
            Assert.Equal(Lorvevo.Core.Resources.CommonStrings.error_session_expired,
                UtilsMobile.GetResponseErrorMessage(new ResponseResultGeneric<string>(HttpStatusCode.Unauthorized), "fallback"));
        }

        [Theory]
        [InlineData(FoldersSorting.Custom, SortDirection.Ascending, "b,a,c")]
        [InlineData(FoldersSorting.Name, SortDirection.Ascending, "a,b,c")]
        [InlineData(FoldersSorting.Name, SortDirection.Descending, "c,b,a")]
        [InlineData(FoldersSorting.CreationDate, SortDirection.Ascending, "c,a,b")]
        public void Folders_are_sorted_as_chosen(FoldersSorting sorting, SortDirection direction, string expected)
        {
            // Custom keeps the list order b,a,c. CreationDate ascending sorts by CreatedDate 10,
            // 20, 30, which gives c,a,b.
            var folders = new List<FolderDetail>
            {
                new FolderDetail { Label = "b", CreatedDate = 30 },
                new FolderDetail { Label = "a", CreatedDate = 20 },
                new FolderDetail { Label = "c", CreatedDate = 10 }
            };

            FolderSortHelper.SortList(folders, sorting, direction);

            Assert.Equal(expected, string.Join(",", folders.Select(f => f.Label)));
        }

        [Fact]
        public async Task Hints_are_shown_one_after_the_other_then_stop()
        {
            // Removing the stored key restarts the sequence at the first hint. This test depends
            // on the process-wide preferences.
            Microsoft.Maui.Storage.Preferences.Default.Remove("hint_to_show");
            var preferences = new Lorvevo.Services.Preferences();
            var shown = new List<int>();

            for (int i = 0; i < 6; i++)
            {
                shown.Add(await preferences.GetHintToShow());
                await preferences.SetNextHintToShow();
            }

            // Hints 1 to 4 are shown in turn. After that, 0 is returned, meaning no hint is left
            // to show.
            Assert.Equal(new[] { 1, 2, 3, 4, 0, 0 }, shown);
        }

        [Fact]
        public async Task Cloud_file_becomes_a_viewer_media()
        {
            // The Original link makes the media a web asset rather than a local file. ShootingDate
            // is read as Unix seconds in UTC. The expected size text for 3 × 1024 × 1024 bytes is
            // "3".
            var file = new AlbumFile { FileId = "f1", Name = "clip.mp4", LorvevoType = "video", Size = 3 * 1024 * 1024, ShootingDate = 1700000000, Links = new Links { Original = "http://server/f1" } };

            // The label passed in becomes the media path shown in the viewer.
            var media = file.ConvertToMedia("Space / Trips");

            Assert.True(media.IsWebAsset);
            Assert.False(media.IsLocalFile);
            Assert.Equal(MediaType.Video, media.MediaType);
            Assert.Equal(System.DateTimeOffset.FromUnixTimeSeconds(1700000000).UtcDateTime, media.GetDateTaken());
            Assert.Equal("3", await media.GetFileSize());
            Assert.Equal("Space / Trips", await media.GetMediaPath());
        }

        #endregion
    }
}
