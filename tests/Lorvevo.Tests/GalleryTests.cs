/*
 * Drives the app's launcher end to end against a local server. GalleryFixture registers members
 * whose "Holidays" album holds one photo's bytes. Each Launch builds a fresh phone data folder and
 * a device with five photos, runs the sign-in commands followed by the test's script, and returns
 * the printed output. All tests share one fixture in a non-parallel collection, so the server
 * keeps accumulating members; any test that changes a member's space first creates its own member
 * with a random email. After, Screen and PhotoRow cut the output into the screen that follows one
 * command, and into one photo's row, which the assertions search for page names, CommonStrings
 * texts and badges.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Lorvevo.Core.Resources;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lorvevo.Tests
{
    /// <summary>The server stand-in with members (gina, and others on demand) whose album "Holidays" already holds the bytes of
    /// the phone's IMG_002; each launch gets a new phone: a data folder and a device with DCIM/Camera (3 photos) and DCIM/Screenshots (2).</summary>
    public sealed class GalleryFixture : JobsServerFixture
    {
        public const string Email = "gina@example.org";
        public const string Password = "gina-pass";
        public string Session { get; }

        /// <summary>
        /// The bytes depend only on the name, so the server's copy of IMG_002 equals the device's
        /// copy and the gallery can badge it as in the cloud. For example, "IMG_002.jpg" gives
        /// "photo IMG_002.jpg" plus 300 dots, 317 bytes.
        /// </summary>
        public static byte[] Photo(string name) => Encoding.UTF8.GetBytes("photo " + name + new string('.', 300));

        public GalleryFixture() : base("gallery")
        {
            Session = NewMember(Email);
        }

        /// <summary>Registers a member whose album "Holidays" holds the bytes of the phone's IMG_002; returns its session.</summary>
        public string NewMember(string email)
        {
            string session = Register(email, Password);
            Upload(session, "Holidays", "IMG_002.jpg");
            return session;
        }

        /// <summary>Puts the bytes of the phone's photo into a new album of the member's space.</summary>
        public void Upload(string session, string albumName, string name) =>
            Upload(session, (string)Send(HttpMethod.Post, "albums", new { label = albumName }, session)["albumid"], name, Photo(name));

        /// <summary>Names of the files in the member's space (all albums).</summary>
        public string[] ServerFiles(string session = null) => ((JArray)Send(HttpMethod.Get, "files", null, session ?? Session)["list"]).Select(f => (string)f["name"]).ToArray();

        /// <summary>A new phone: signs in (gina unless given), answers the first-use backup screen with <paramref name="firstUse"/> (Skip, or the
        /// commands given), types the commands, quits. Returns what the launcher printed and the phone's device folder.</summary>
        public (string Output, string Device) Launch(string commands, string firstUse = null, string email = Email)
        {
            // A new GUID per launch means nothing carries over between launches. The device folder
            // is the phone folder plus "-device", which
            // Relaunch_MarksPhotosBackedUpSinceTheLastRun strips off to reopen the same phone.
            string phone = Path.Combine(Dir, "phone-" + Guid.NewGuid().ToString("N")), device = phone + "-device";
            // Writes three photos to DCIM/Camera and two to DCIM/Screenshots, creating each folder
            // as needed.
            foreach (var (folder, name) in new[] { ("Camera", "IMG_001.jpg"), ("Camera", "IMG_002.jpg"), ("Camera", "IMG_003.jpg"), ("Screenshots", "shot_1.png"), ("Screenshots", "shot_2.png") })
                File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(device, "DCIM", folder)).FullName, name), Photo(name));
            // The sign-in script and the test's commands are joined and split on '\n', one
            // launcher input per line.
            return (LauncherProcess.Run(["--data", phone, "--device", device, "--server", Server.BaseUrl], (SignIn(email, Password, firstUse) + commands).Split('\n')).Output, device);
        }
    }

    /// <summary>
    /// One GalleryFixture is created for every test in this collection and disposed after the last
    /// one; the collection runs on its own, not alongside other collections.
    /// </summary>
    [CollectionDefinition("Gallery", DisableParallelization = true)]
    public class GalleryCollection : ICollectionFixture<GalleryFixture>
    {
    }

    [Collection("Gallery")]
    public class GalleryTests
    {
        /// <summary>
        /// The gallery screen is read as the output that follows "wait 2".
        /// </summary>
        private static readonly string Gallery = $"tab {CommonStrings.bottom_bar_my_gallery}\nwait 2";
        private const string Options = "tap GalleryOptions";
        private readonly GalleryFixture _f;

        public GalleryTests(GalleryFixture fixture) => _f = fixture;

        /// <summary>
        /// LastIndexOf picks the last time a command was typed, so a repeated command yields the
        /// screen after its final use. The slice skips the two-character "&gt; " prompt and the
        /// command text, so for "wait 2" it starts just past "&gt; wait 2".
        /// </summary>
        private static string After(string output, string command) => output[(output.LastIndexOf("> " + command) + command.Length + 2)..];

        /// <summary>The screen printed after the command (up to the next command).</summary>
        private static string Screen(string output, string command)
        {
            string after = After(output, command);
            // The next prompt starts on a new line, so the screen ends at the next "\n> ".
            int next = after.IndexOf("\n> ");
            return next < 0 ? after : after[..next];
        }

        /// <summary>The printed row of a photo of the gallery, up to the next photo.</summary>
        private static string PhotoRow(string screen, string name)
        {
            // Starts at the first occurrence of the name.
            string row = screen[screen.IndexOf(name)..];
            int next = row.IndexOfAny(new[] { '\n' }, 0);
            row = next < 0 ? row : row[..next];
            // A line can hold several photos. Searching from name.Length skips the name's own dot,
            // and the row ends at the next ". ", so a neighbouring photo's badge is not counted.
            int nextPhoto = row.IndexOf(". ", name.Length);
            return nextPhoto < 0 ? row : row[..nextPhoto];
        }

        [Fact]
        public void BrowseDeviceAlbums_WithTheInCloudBadge()
        {
            var (output, _) = _f.Launch($"{Gallery}\ntap {CommonStrings.all_files} (5)\ntap Camera (3)");
            // The screen printed after the wait is the whole device gallery.
            string all = Screen(output, "wait 2");
            Assert.Contains("MyGalleryPage", all);
            Assert.Contains("shot_1.png", all);
            // IMG_002 has the badge because the member's Holidays album holds identical bytes;
            // IMG_001 does not.
            Assert.Contains(CommonStrings.gallery_help_icon_cloud, PhotoRow(all, "IMG_002.jpg"));
            Assert.DoesNotContain(CommonStrings.gallery_help_icon_cloud, PhotoRow(all, "IMG_001.jpg"));
            string picker = Screen(output, $"tap {CommonStrings.all_files} (5)");
            Assert.Contains("AlbumPickerPopupPage", picker);
            Assert.Contains("Screenshots (2)", picker);
            string camera = Screen(output, "tap Camera (3)");
            Assert.Contains("IMG_003.jpg", camera);
            Assert.DoesNotContain("shot_1.png", camera);
        }

        // After a relaunch: the start-up check marks a photo put into the space since the last run
        [Fact]
        public void Relaunch_MarksPhotosBackedUpSinceTheLastRun()
        {
            string email = "r" + Guid.NewGuid().ToString("N")[..8] + "@example.org";
            string session = _f.NewMember(email);
            // The first run, with sign-in only, leaves a phone that has already seen the space;
            // IMG_003 is then put into a new album from the server side.
            var (_, device) = _f.Launch("", null, email);
            _f.Upload(session, "Web", "IMG_003.jpg");
            string phone = device[..^"-device".Length];
            // The same data and device folders are reused, so the session is kept and no sign-in
            // commands are sent.
            string output = LauncherProcess.Run(["--data", phone, "--device", device, "--server", _f.Server.BaseUrl], Gallery.Split('\n')).Output;
            Assert.Contains(CommonStrings.gallery_help_icon_cloud, PhotoRow(Screen(output, "wait 2"), "IMG_003.jpg"));
        }

        [Fact]
        public void LongPressStartsMultiSelect_TapsAddToIt_CancelEndsIt()
        {
            // The second tap goes to the options menu's select entry, which enters selection mode
            // with nothing selected.
            var (output, _) = _f.Launch($"{Gallery}\nlongpress shot_1.png\ntap shot_2.png\ntap CancelSelection\n{Options}\ntap {CommonStrings.gallery_options_select}");
            Assert.Contains("1 " + CommonStrings.photo_selected, Screen(output, "longpress shot_1.png"));
            string two = Screen(output, "tap shot_2.png");
            Assert.Contains("2 " + CommonStrings.photos_selected, two);
            // In selection mode a selected photo's row starts with a check box and the check
            // image.
            Assert.Contains("[x] (image check_on_primary.png) | shot_2.png", two);
            Assert.DoesNotContain(CommonStrings.photos_selected, Screen(output, "tap CancelSelection"));
            Assert.Contains("0 " + CommonStrings.photos_selected, Screen(output, "tap " + CommonStrings.gallery_options_select));
        }

        [Fact]
        public void ImportSelectedPhotos_IntoAnExistingAlbum()
        {
            // A new member is used because this test adds files to the space.
            string email = "i" + Guid.NewGuid().ToString("N")[..8] + "@example.org", session = _f.NewMember(email);
            var (output, _) = _f.Launch($"{Gallery}\nlongpress shot_1.png\ntap shot_2.png\ntap {CommonStrings.gallery_import_photos}\nwait 1\ntap Holidays\ntap {CommonStrings.validate}\nwait 3", email: email);
            Assert.Contains("AlbumSelectionPage", Screen(output, "wait 1"));
            Assert.Contains("2 " + CommonStrings.photos_selected, Screen(output, "tap Holidays"));
            // The server's file names are joined so the name can be found in one string.
            Assert.Contains("shot_2.png", string.Join(",", _f.ServerFiles(session)));
        }

        // With the confirm's cancel
        [Fact]
        public void DeletePhotosFromTheDevice_AfterConfirming()
        {
            // A verbatim string: each line becomes one command. The delete tap comes twice, first
            // cancelled and then confirmed.
            var (output, device) = _f.Launch($@"{Gallery}
                longpress IMG_001.jpg
                tap {CommonStrings.full_photo_delete_file}
                tap {CommonStrings.cancel}
                tap {CommonStrings.full_photo_delete_file}
                tap {CommonStrings.validate}");
            // LastIndexOf reads the screen after the second delete tap, which also shows the
            // confirmation.
            Assert.Contains(CommonStrings.confirm_delete_files, Screen(output, "tap " + CommonStrings.full_photo_delete_file));
            Assert.Contains("IMG_001.jpg", Screen(output, "tap " + CommonStrings.cancel));
            string after = Screen(output, "tap " + CommonStrings.validate);
            Assert.DoesNotContain("IMG_001.jpg", after);
            // The all-files count drops from 5 to 4.
            Assert.Contains(CommonStrings.all_files + " (4)", after);
            Assert.False(File.Exists(Path.Combine(device, "DCIM", "Camera", "IMG_001.jpg")));
        }

        [Fact]
        public void ExcludePhotosFromBackup_ThenPutThemBack()
        {
            // After DontSync, shot_1 is long-pressed again and put back on its own, while shot_2
            // stays excluded.
            var (output, _) = _f.Launch($"{Gallery}\nlongpress shot_1.png\ntap shot_2.png\ntap DontSync\nlongpress shot_1.png\ntap {CommonStrings.gallery_help_icon_reactivate}");
            string excluded = Screen(output, "tap DontSync");
            Assert.Contains(CommonStrings.gallery_help_icon_dont_sync, PhotoRow(excluded, "shot_1.png"));
            Assert.Contains(CommonStrings.gallery_help_icon_dont_sync, PhotoRow(excluded, "shot_2.png"));
            // The last long-press of shot_1 selects an excluded photo, so the reactivate button is
            // offered.
            Assert.Contains("[" + CommonStrings.gallery_help_icon_reactivate + "]", Screen(output, "longpress shot_1.png"));
            string back = Screen(output, "tap " + CommonStrings.gallery_help_icon_reactivate);
            Assert.DoesNotContain(CommonStrings.gallery_help_icon_dont_sync, PhotoRow(back, "shot_1.png"));
            Assert.Contains(CommonStrings.gallery_help_icon_dont_sync, PhotoRow(back, "shot_2.png"));
        }

        // A photo already in the space can't be excluded: the "don't back up" button only shows for photos not in the cloud
        [Fact]
        public void PhotoInTheCloud_CannotBeExcluded()
        {
            var (output, _) = _f.Launch($"{Gallery}\nlongpress IMG_002.jpg");
            string selected = Screen(output, "longpress IMG_002.jpg");
            Assert.Contains("1 " + CommonStrings.photo_selected, selected);
            // "#DontSync" would mark the exclude button in the printed screen.
            Assert.DoesNotContain("#DontSync", selected);
        }

        // "back up now" with no folder chosen is refused with a message; once a folder is chosen its photos go up
        [Fact]
        public void SyncNow_IsRefusedWithoutAFolder_ThenBacksUpTheChosenOne()
        {
            string email = "s" + Guid.NewGuid().ToString("N")[..8] + "@example.org", session = _f.NewMember(email);
            // Sync now is asked for twice: once before any folder is chosen and once after
            // Screenshots is turned on in the sync settings.
            string syncNow = $"{Options}\ntap {CommonStrings.gallery_options_sync_now}\ntap {CommonStrings.validate}";
            var (output, _) = _f.Launch($"{Gallery}\n{syncNow}\ntap preferences_white.png\ntap SyncModeSwitch\ntap Screenshots\ntap {CommonStrings.validate}\n{syncNow}\nwait 3", email: email);
            Assert.Contains(CommonStrings.confirm_sync_now, Screen(output, "tap " + CommonStrings.gallery_options_sync_now));
            // The refusal toast is searched in the whole output. The pattern allows any duration
            // in the parentheses, and Regex.Escape keeps the message literal.
            Assert.Matches(@"toast \([^)]*\): " + Regex.Escape(CommonStrings.no_folders_to_sync), output);
            string[] files = _f.ServerFiles(session);
            Assert.Contains("shot_1.png", files);
            Assert.Contains("shot_2.png", files);
            // Only Screenshots was chosen, so no Camera photo reaches the server.
            Assert.DoesNotContain("IMG_001.jpg", files);
        }

        [Fact]
        public void GalleryOptions_OpenBackupAndConnectionSettingsAndHelp()
        {
            // The options menu is opened three times; Screen reads the last one, just before help.
            var (output, _) = _f.Launch($@"{Gallery}
                {Options}
                tap {CommonStrings.gallery_options_manage_sync}
                tap {CommonStrings.cancel}
                {Options}
                tap {CommonStrings.gallery_options_connectivity}
                back
                {Options}
                tap {CommonStrings.all_options_help}");
            Assert.Contains("GalleryOptionsPage", Screen(output, Options));
            Assert.Contains("SyncSettingsPage", Screen(output, "tap " + CommonStrings.gallery_options_manage_sync));
            Assert.Contains("ConnectionSettingsPage", Screen(output, "tap " + CommonStrings.gallery_options_connectivity));
            // Back from the connection settings returns to the gallery.
            Assert.Contains("MyGalleryPage", Screen(output, "back"));
            Assert.Contains(CommonStrings.help_title_gallery, Screen(output, "tap " + CommonStrings.all_options_help));
        }
    }
}
