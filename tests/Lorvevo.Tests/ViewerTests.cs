/*
 * End-to-end tests of the full-screen media viewer, run through the launcher process. Each test
 * first builds fresh server data with NewSpace, which must come before Launch because Launch signs
 * in with the email it returns and the password secret-1. Launch then makes a new phone and device
 * folder, puts the sign-in and the way to Holidays in front of the test's commands, runs the app
 * and hands back what it printed. Tests cut that output with After at a command, with a count for
 * repeated commands, and assert on the screens printed there. All tests share one ViewerFixture
 * and do not run in parallel with other collections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Lorvevo.Core.Resources;
using Xunit;
using static Lorvevo.Tests.LauncherOutput;

namespace Lorvevo.Tests
{
    /// <summary>The server stand-in for the full-screen viewer jobs. Each test gets its own member whose album Holidays holds
    /// beach.jpg (caption, comment, keyword Beach), sea.jpg, sunset.jpg and a 6-second clip.mp4 (keyword Summer unused), and a
    /// phone whose device album Holidays holds two photos; cast devices are listed in the device's cast_devices.txt.</summary>
    public sealed class ViewerFixture : JobsServerFixture
    {

        public ViewerFixture() : base("jobs11")
        {
        }

        /// <summary>A new member with the album Holidays; returns their email (password "secret-1").</summary>
        public string NewSpace()
        {
            // The N format is 32 hex digits without dashes, so each call registers a new member
            // and no test sees another's albums, comments or keywords.
            string email = $"v{Guid.NewGuid():N}@example.org";
            // Register's result is the session id passed to every Send and Upload below.
            string sid = Register(email, "secret-1");
            string album = (string)Send(HttpMethod.Post, "albums", new { label = "Holidays" }, sid)["albumid"];
            // The upload order matches the carousel positions the tests expect: beach 1, sea 2,
            // sunset 3, clip 4 of 4. Each photo's bytes are its own name repeated 40 times, so the
            // three contents differ; beach.jpg gives 9 × 40 = 360 bytes.
            var files = new[] { "beach.jpg", "sea.jpg", "sunset.jpg" }
                .Select(name => Upload(sid, album, name, Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat(name, 40))))).ToList();
            // 6000 ms gives the 00:06 duration that PlayPauseAndMuteAVideo looks for.
            Upload(sid, album, "clip.mp4", Mp4(6000));
            // files[0] is beach.jpg: only it gets the caption, the comment and the Beach keyword,
            // which is why the details tests swipe right twice from sunset.jpg to reach it.
            Send(HttpMethod.Put, $"albums/{album}/files/{files[0]}/caption", new { caption = "First day" }, sid);
            Send(HttpMethod.Post, $"albums/{album}/files/{files[0]}/comments", new { comment = "What a view!" }, sid);
            string beach = (string)Send(HttpMethod.Post, "tags", new { label = "Beach" }, sid)["tagid"];
            // Summer is created but never attached, so the keyword chooser lists it unchecked.
            Send(HttpMethod.Post, "tags", new { label = "Summer" }, sid);
            // Attaching a keyword is a PUT with no body.
            Send(HttpMethod.Put, $"albums/{album}/files/{files[0]}/tags/{beach}", null, sid);
            return email;
        }

        /// <summary>A playable MP4 as the device reads it: the movie header (duration) and one video track (640x360).</summary>
        public static byte[] Mp4(int durationMs)
        {
            // An MP4 box is a 4-byte big-endian size counting the 8 header bytes plus the payload,
            // the 4-letter type, then the payload; the 84-byte tkhd payload becomes a 92-byte box.
            // ReverseEndianness before the native-order BitConverter.GetBytes yields big-endian
            // bytes on little-endian machines.
            static byte[] Box(string type, byte[] payload) =>
                BitConverter.GetBytes(System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(8 + payload.Length)).Concat(Encoding.ASCII.GetBytes(type)).Concat(payload).ToArray();
            // A 4-byte big-endian integer, built the same way as the box size.
            static byte[] Be(int v) => BitConverter.GetBytes(System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(v));
            // Version 0 movie header: 4 bytes of version and flags, creation and modification
            // times 0, timescale 1000 so the duration counts milliseconds, the duration, then 80
            // zero bytes for the rest of the 100-byte header.
            byte[] mvhd = new byte[4].Concat(Be(0)).Concat(Be(0)).Concat(Be(1000)).Concat(Be(durationMs)).Concat(new byte[80]).ToArray();
            // A version 0 track header is 84 bytes; every field stays zero except width and
            // height.
            byte[] tkhd = new byte[84];
            // Width and height are 16.16 fixed point at offsets 76 and 80, so 640 is written as
            // 640 << 16.
            Be(640 << 16).CopyTo(tkhd, 76);
            Be(360 << 16).CopyTo(tkhd, 80);
            // ftyp comes first with its major brand, minor version and compatible brands, then
            // moov holding mvhd and a trak with only its tkhd; there is no media data box.
            return Box("ftyp", Encoding.ASCII.GetBytes("isom\0\0\u0002\0isommp41"))
                .Concat(Box("moov", Box("mvhd", mvhd).Concat(Box("trak", Box("tkhd", tkhd))).ToArray())).ToArray();
        }

        /// <summary>Starts the app on a new phone, signs in, opens My space > Holidays, types the commands, quits; returns what
        /// the launcher printed and the phone's device folder.</summary>
        public (string Output, string Device) Launch(string email, string commands, params string[] castDevices)
        {
            // The phone's data folder is new for each launch under the fixture's Dir; the device
            // folder sits beside it with a -device suffix.
            string phone = Path.Combine(Dir, "phone-" + Guid.NewGuid().ToString("N"));
            string device = phone + "-device";
            // CreateDirectory also creates DCIM, and FullName gives the folder the photos are
            // written to.
            string holidays = Directory.CreateDirectory(Path.Combine(device, "DCIM", "Holidays")).FullName;
            for (int i = 1; i <= 2; i++)
            {
                // i = 1 and 2 give IMG_0001.jpg and IMG_0002.jpg.
                string file = Path.Combine(holidays, $"IMG_000{i}.jpg");
                // 500 copies of 'b' for the first photo and of 'c' for the second, so the two
                // files differ.
                File.WriteAllBytes(file, Encoding.UTF8.GetBytes(new string((char)('a' + i), 500)));
                // Dated 9 and 8 days before now, in UTC.
                File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddDays(i - 10));
            }
            // With no cast device names the file is not written, which
            // ViewPhotosFullScreenSwipeTapAndClose checks as the missing CastButton.
            if (castDevices.Length > 0) File.WriteAllLines(Path.Combine(device, "cast_devices.txt"), castDevices);

            // After the sign-in script the app switches to the My space tab and opens Holidays, so
            // a test's first command, such as tap sunset.jpg, acts on that album page.
            string login = SignIn(email, "secret-1") + $"tab {CommonStrings.bottom_bar_my_space}\ntap Holidays\n";
            // The joined script is split into one command per line, and the 4-minute timeout
            // covers the whole session. The device folder is returned so a test can check files on
            // disk afterwards.
            return (LauncherProcess.Run(["--data", phone, "--device", device, "--server", Server.BaseUrl], (login + commands).Split('\n'), timeout: TimeSpan.FromMinutes(4)).Output, device);
        }
    }

    /// <summary>
    /// Tests in this collection share one ViewerFixture instance and do not run in parallel with
    /// other collections.
    /// </summary>
    [CollectionDefinition("Viewer", DisableParallelization = true)]
    public class ViewerCollection : ICollectionFixture<ViewerFixture>
    {
    }

    [Collection("Viewer")]
    public class ViewerTests
    {
        /// <summary>
        /// Launcher commands used both as script lines and as the marker passed to After.
        /// </summary>
        private const string Options = "tap OptionsButton";
        private const string Details = "tap ShowDetailsButton";
        private readonly ViewerFixture _f;

        public ViewerTests(ViewerFixture fixture) => _f = fixture;

        /// <summary>
        /// A fresh space for each test keeps the shared fixture's server data from carrying over
        /// between tests; only the output is kept.
        /// </summary>
        private string Run(string commands, params string[] castDevices) => _f.Launch(_f.NewSpace(), commands, castDevices).Output;

        [Fact]
        public void ViewPhotosFullScreenSwipeTapAndClose()
        {
            // sunset.jpg is 3 of 4; one swipe left reaches the video at 4 of 4, then two swipes
            // right go back to 2 of 4.
            var output = Run("tap sunset.jpg\nswipe left\nswipe right\nswipe right\ntap Photo\ntap Photo\ntap CloseButton");
            string opened = After(output, "tap sunset.jpg");
            Assert.Contains("== FullPhotoPage ==", opened);
            Assert.Contains("carousel: 3 of 4", opened);
            Assert.Contains("[#CloseButton]", opened);
            // no cast device on the network: no cast button
            Assert.DoesNotContain("CastButton", opened);
            // (the login swipes left twice through the onboarding) the last media is a video: its player shows instead of a photo
            Assert.Contains("carousel: 4 of 4", After(output, "swipe left", 3));
            Assert.Contains("(area #Video)", After(output, "swipe left", 3));
            Assert.Contains("carousel: 2 of 4", After(output, "swipe right", 2));
            // The first tap on the photo hides the bar and its close button, the second brings
            // them back.
            string fullScreen = After(output, "tap Photo");
            Assert.DoesNotContain("[#CloseButton]", fullScreen);
            Assert.Contains("[#CloseButton]", After(output, "tap Photo", 2));
            Assert.Contains("== MySpaceAlbumPage ==", After(output, "tap CloseButton"));
        }

        [Fact]
        public void PlayPauseAndMuteAVideo()
        {
            // Mute is tapped while the player is stopped after autoplay, so the replay started by
            // PlayButton stays muted until UnmuteButton.
            var output = Run("tap clip.mp4\ntap MuteButton\ntap PlayButton\ntap UnmuteButton");
            // autoplay runs the 6-second clip to its end, then the player waits at the start with the play button
            string opened = After(output, "tap clip.mp4");
            Assert.Contains("[#PlayButton]", opened);
            Assert.Contains("00:06", opened);
            Assert.Contains("[#UnmuteButton]", After(output, "tap MuteButton"));
            string replayed = After(output, "tap PlayButton");
            Assert.Contains("[#PlayButton]", replayed);
            Assert.Contains("[#UnmuteButton]", replayed);
            Assert.Contains("[#MuteButton]", After(output, "tap UnmuteButton"));
        }

        // A video first in its album: its controls show too
        [Fact]
        public void VideoOpenedAsTheFirstMediaHasItsControls()
        {
            // NewSpace returns only the email, so a session is opened here through auth/login to
            // add the Clips album with a 3-second clip as its only media.
            string email = _f.NewSpace();
            string sid = (string)_f.Send(HttpMethod.Post, "auth/login", new { login = email, password = "secret-1" })["sessionid"];
            _f.Upload(sid, (string)_f.Send(HttpMethod.Post, "albums", new { label = "Clips" }, sid)["albumid"], "short.mp4", ViewerFixture.Mp4(3000));
            // Launch ends on Holidays, so the back image is tapped before opening Clips.
            string opened = After(_f.Launch(email, "tap image back.png\ntap Clips\ntap short.mp4").Output, "tap short.mp4");
            Assert.Contains("carousel: 1 of 1", opened);
            Assert.Contains("[#PlayButton]", opened);
        }

        [Fact]
        public void DetailsShowNameDatesSizePathsCommentsAndKeywords()
        {
            // Two swipes right from sunset.jpg (3 of 4) land on beach.jpg, the one photo with a
            // caption, a comment and a keyword.
            var output = Run($"tap sunset.jpg\nswipe right\nswipe right\n{Details}\ntap HideDetailsButton");
            string details = After(output, Details);
            Assert.Contains($"{CommonStrings.media_details_name}: beach.jpg", details);
            // The upload date is today in local time, written M/d/yyyy.
            Assert.Contains($"{CommonStrings.media_details_upload_date}: {DateTime.Now:M/d/yyyy}", details);
            Assert.Contains(" MB", details);
            // Holidays shows twice: as the phone's gallery album and as the My space album.
            Assert.Contains($"{CommonStrings.gallery_title}: Holidays", details);
            Assert.Contains($"{CommonStrings.bottom_bar_my_space}: Holidays", details);
            Assert.Contains("First day", details);
            Assert.Contains($"{CommonStrings.media_info_keywords} (1)", details);
            Assert.Contains($"{CommonStrings.media_info_comments} (1)", details);
            Assert.Contains("What a view!", details);
            Assert.Contains("[#ShowDetailsButton]", After(output, "tap HideDetailsButton"));
        }

        [Fact]
        public void EditTheCaptionThenHideCaptions()
        {
            // sunset.jpg starts without a caption; it is set to Golden hour, then cleared by
            // validating an empty entry.
            var output = Run($@"tap sunset.jpg
                {Details}
                tap EditCaptionButton
                type {CommonStrings.media_info_caption} = Golden hour
                tap {CommonStrings.validate}
                tap EditCaptionButton
                type {CommonStrings.media_info_caption} =
                tap {CommonStrings.validate}
                tap HideDetailsButton
                {Options}
                tap {CommonStrings.full_photo_hide_caption}
                {Options}");
            Assert.Contains("popup EditTextPopupPage", After(output, "tap EditCaptionButton"));
            Assert.Contains("Golden hour", After(output, "tap " + CommonStrings.validate));
            // an empty caption removes it
            Assert.Contains(CommonStrings.media_info_no_caption, After(output, "tap " + CommonStrings.validate, 2));
            // The options menu offers hide caption first, then show caption once captions are
            // hidden.
            Assert.Contains(CommonStrings.full_photo_hide_caption, After(output, Options));
            Assert.Contains(CommonStrings.full_photo_show_caption, After(output, Options, 2));
        }

        // Started from the options menu (which closes)
        [Fact]
        public void SlideshowAdvancesUntilStopped()
        {
            // The slideshow starts on beach.jpg at 1 of 4 and must have moved on after 5 seconds.
            var output = Run($"tap sunset.jpg\nswipe right\nswipe right\n{Options}\ntap {CommonStrings.full_photo_start_slideshow}\nwait 5\ntap Photo\ntap StopPresentationButton\nwait 5");
            Assert.Contains("[#StopPresentationButton]", After(output, "tap " + CommonStrings.full_photo_start_slideshow));
            string advanced = After(output, "wait 5");
            Assert.DoesNotContain("carousel: 1 of 4", advanced);
            // full screen hides the bar; a tap shows it again with the stop button
            Assert.DoesNotContain("[#CloseButton]", advanced);
            string stopped = After(output, "tap StopPresentationButton");
            Assert.Contains("[#PlayPresentationButton]", stopped);
            // The first carousel line after the stop, such as carousel: 3 of 4, must still be
            // printed after a second 5-second wait, showing the slideshow stopped.
            string position = stopped.Split('\n').First(x => x.Contains("carousel:"));
            Assert.Contains(position, After(output, "wait 5", 2));
        }

        [Fact]
        public void AddAndDeleteComments()
        {
            // Again on beach.jpg, which starts with one comment.
            var output = Run($@"tap sunset.jpg
                swipe right
                swipe right
                {Details}
                tap AddCommentButton
                tap {CommonStrings.validate}
                tap AddCommentButton
                type {CommonStrings.media_info_comment} = Lovely light
                tap {CommonStrings.validate}
                tap DeleteComment");
            Assert.Contains("popup EditMultilineTextPopup", After(output, "tap AddCommentButton"));
            // an empty comment is refused by the server: an error, no new comment
            string empty = After(output, "tap " + CommonStrings.validate);
            Assert.Contains("toast", empty);
            Assert.Contains($"{CommonStrings.media_info_comments} (1)", empty);
            string added = After(output, "tap " + CommonStrings.validate, 2);
            Assert.Contains($"{CommonStrings.media_info_comments} (2)", added);
            Assert.Contains("Lovely light", added);
            // DeleteComment removes the existing comment, What a view!, so the count goes from 2
            // back to 1.
            string deleted = After(output, "tap DeleteComment");
            Assert.Contains($"{CommonStrings.media_info_comments} (1)", deleted);
            Assert.DoesNotContain("What a view!", deleted);
        }

        [Fact]
        public void AddExistingAndNewKeywordsThenRemoveOne()
        {
            // On beach.jpg: open the keyword chooser, press add with nothing typed, check Summer,
            // add the new keyword Sea, validate, remove one keyword in the details, then swipe to
            // sea.jpg and set its caption.
            var output = Run($@"tap sunset.jpg
                swipe right
                swipe right
                {Details}
                tap AddTagsButton
                tap image add_circle_primary.png
                tap Summer
                type {CommonStrings.media_info_add_tag_placeholder} = Sea
                tap image add_circle_primary.png
                tap {CommonStrings.validate}
                tap image cancel_circle_small_white.png
                swipe left
                tap EditCaptionButton
                type {CommonStrings.media_info_caption} = Golden hour
                tap {CommonStrings.validate}");
            string chooser = After(output, "tap AddTagsButton");
            Assert.Contains("popup EditTagsPopupPage", chooser);
            Assert.Contains("[x] (image check_on_primary.png) | Beach", chooser);
            Assert.Contains("[ ] (image circle.png) | Summer", chooser);
            // no keyword typed: nothing is added
            Assert.DoesNotContain("3.", After(output, "tap image add_circle_primary.png"));
            Assert.Contains("[x] (image check_on_primary.png) | Sea", After(output, "tap image add_circle_primary.png", 2));
            // Beach, Summer and Sea give 3 keywords; removing one leaves 2.
            Assert.Contains($"{CommonStrings.media_info_keywords} (3)", After(output, "tap " + CommonStrings.validate));
            string removed = After(output, "tap image cancel_circle_small_white.png");
            Assert.Contains(CommonStrings.media_info_tag_deleted, removed);
            Assert.Contains($"{CommonStrings.media_info_keywords} (2)", removed);
            // the keyword entry, emptied after the new keyword, leaves the editing of a caption-less photo's caption working
            Assert.Contains("Golden hour", After(output, "tap " + CommonStrings.validate, 2));
        }

        [Fact]
        public void DownloadThenDeleteACloudPhoto()
        {
            // sunset.jpg is downloaded, then deleted after confirming, which leaves 3 media in the
            // carousel.
            var output = Run($@"tap sunset.jpg
                {Options}
                tap {CommonStrings.full_photo_download_file}
                {Options}
                tap {CommonStrings.full_photo_delete_file}
                tap {CommonStrings.validate}
                swipe left");
            Assert.Contains(CommonStrings.media_added_download, After(output, "tap " + CommonStrings.full_photo_download_file));
            Assert.Contains(CommonStrings.confirm_delete_album_files, After(output, "tap " + CommonStrings.full_photo_delete_file));
            string deleted = After(output, "tap " + CommonStrings.validate);
            Assert.Contains(CommonStrings.gallery_delete_file_success, deleted);
            Assert.Contains("of 3", deleted);
            // The third swipe left is the viewer's, since the login made two; it ends on the last
            // of the three remaining media.
            Assert.Contains("carousel: 3 of 3", After(output, "swipe left", 3));
        }

        // Device media
        [Fact]
        public void DeleteADevicePhoto()
        {
            // My gallery lists the device album made by Launch; IMG_0002.jpg is opened and deleted
            // from the viewer.
            var (output, device) = _f.Launch(_f.NewSpace(), $@"tab {CommonStrings.bottom_bar_my_gallery}
                tap IMG_0002.jpg
                {Options}
                tap {CommonStrings.full_photo_delete_file}
                tap {CommonStrings.validate}");
            Assert.Contains("carousel: ", After(output, "tap IMG_0002.jpg"));
            // Device media uses confirm_delete_files, where cloud media used
            // confirm_delete_album_files.
            Assert.Contains(CommonStrings.confirm_delete_files, After(output, "tap " + CommonStrings.full_photo_delete_file));
            Assert.Contains(CommonStrings.gallery_delete_file_success, After(output, "tap " + CommonStrings.validate));
            // Only IMG_0001.jpg must be left in the device's Holidays folder on disk.
            Assert.Equal(new[] { "IMG_0001.jpg" }, Directory.GetFiles(Path.Combine(device, "DCIM", "Holidays")).Select(Path.GetFileName));
        }

        [Fact]
        public void AlbumLinkOpensTheGalleryAlbum()
        {
            // The gallery album link in the details of sunset.jpg switches to My gallery, where
            // that album holds the two phone photos.
            var output = Run($"tap sunset.jpg\n{Details}\ntap {CommonStrings.gallery_title}: Holidays");
            string gallery = After(output, $"tap {CommonStrings.gallery_title}: Holidays");
            Assert.Contains($"{CommonStrings.bottom_bar_my_gallery} (current)", gallery);
            Assert.Contains("Holidays (2)", gallery);
        }

        [Fact]
        public void CastToADeviceThenStop()
        {
            // Both names go into cast_devices.txt, so the cast button shows and the chooser lists
            // them numbered in file order.
            var output = Run("tap sunset.jpg\ntap CastButton\ntap Living room TV\ntap StopCastButton", "Living room TV", "Kitchen");
            string chooser = After(output, "tap CastButton");
            Assert.Contains("popup CastDeviceChooserPopupPage", chooser);
            Assert.Contains("1. Living room TV", chooser);
            Assert.Contains("2. Kitchen", chooser);
            string connected = After(output, "tap Living room TV");
            // Connecting routes media to the chosen device and shows the stop button; stopping
            // routes back to Phone and brings back the cast button.
            Assert.Contains("media route: Living room TV", connected);
            Assert.Contains("[#StopCastButton]", connected);
            string stopped = After(output, "tap StopCastButton");
            Assert.Contains("media route: Phone", stopped);
            Assert.Contains("(area #CastButton)", stopped);
        }

        [Fact]
        public void ViewerHelpOpensAndCloses()
        {
            // Help is opened from the options menu, and its close button returns to the viewer
            // page.
            var output = Run($"tap sunset.jpg\n{Options}\ntap {CommonStrings.all_options_help}\ntap {CommonStrings.help_close}");
            string help = After(output, "tap " + CommonStrings.all_options_help);
            Assert.Contains("== FullPhotoHelpPage ==", help);
            Assert.Contains(CommonStrings.help_title_full_photo, help);
            Assert.Contains(CommonStrings.help_full_photo_chromecast, help);
            Assert.Contains("== FullPhotoPage ==", After(output, "tap " + CommonStrings.help_close));
        }
    }
}
