/*
 * Exercises the personal space screens (folders, albums, media, sorting, selection, copy and move,
 * sharing and guest browsing) through the launcher process. SpaceFixture, shared by every test in
 * the MySpace collection, registers a sharing account once in its constructor; each test then
 * calls NewSpace for a fresh account with its own standard space, and Launch runs one scripted
 * session on a new or given phone folder. Tests read the printed screens with LauncherOutput.After
 * and Line, and a few query the server directly through Send to check what changed there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Lorvevo.Core.Resources;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lorvevo.Tests.LauncherOutput;

namespace Lorvevo.Tests
{
    /// <summary>The server stand-in for the My Space and album jobs. Each test gets its own space (a new member with the folders
    /// Trips > Italy and Work, the albums Holidays (4 photos, 1 video), Family, and Rome in Trips) and a phone whose camera
    /// holds three photos; bob shares his folder Garden and his album Ski (not Private) with every member.</summary>
    public sealed class SpaceFixture : JobsServerFixture
    {
        /// <summary>
        /// Session id of the sharing account, returned by Register and passed to Send for every
        /// request made as that account.
        /// </summary>
        private readonly string _bob;

        /// <summary>
        /// Runs once for the whole collection, so the sharing account with its folder and albums
        /// exists before any test; Private is created but never shared, which lets the guest tests
        /// check it stays hidden.
        /// </summary>
        public SpaceFixture() : base("jobs10")
        {
            _bob = Register("bob@example.org", "bob-pass1");
            // Send returns the parsed JSON reply; the new folder's id is read from its "folderid"
            // field and used to place Roses inside it.
            string garden = (string)Send(HttpMethod.Post, "folders/root/folders", new { label = "Garden" }, _bob)["folderid"];
            Send(HttpMethod.Post, "albums", new { label = "Roses", folderid = garden }, _bob);
            Send(HttpMethod.Post, "albums", new { label = "Ski" }, _bob);
            Send(HttpMethod.Post, "albums", new { label = "Private" }, _bob);
        }

        /// <summary>A new member with the standard space; returns their email (password "secret-1").</summary>
        public string NewSpace()
        {
            // The "N" format gives 32 hex digits without hyphens, so every call registers a
            // distinct address and each test works in its own space while sharing one server.
            string email = $"u{Guid.NewGuid():N}@example.org";
            string sid = Register(email, "secret-1");
            string trips = (string)Send(HttpMethod.Post, "folders/root/folders", new { label = "Trips" }, sid)["folderid"];
            Send(HttpMethod.Post, "folders/root/folders", new { label = "Work" }, sid);
            Send(HttpMethod.Post, $"folders/{trips}/folders", new { label = "Italy" }, sid);
            string holidays = (string)Send(HttpMethod.Post, "albums", new { label = "Holidays" }, sid)["albumid"];
            Send(HttpMethod.Post, "albums", new { label = "Family" }, sid);
            Send(HttpMethod.Post, "albums", new { label = "Rome", folderid = trips }, sid);
            // Each file's content is its name repeated 40 times, e.g. "beach.jpg" (9 characters)
            // gives 360 bytes, so all five differ; boat.mp4 is the one the album tests count as a
            // video.
            foreach (string name in new[] { "beach.jpg", "sunset.jpg", "hotel.jpg", "dinner.jpg", "boat.mp4" })
                Upload(sid, holidays, name, Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat(name, 40))));

            // bob shares with the new member, who sees bob in Contacts
            string contact = (string)Send(HttpMethod.Post, "contacts", new { firstname = "Member", email }, _bob)["contactid"];
            var bobAlbums = (JArray)Send(HttpMethod.Get, "albums?folderid=root&limit=-1", null, _bob)["list"];
            // Takes the first folder the sharing account lists at its root.
            var garden = (string)((JArray)Send(HttpMethod.Get, "folders/root/folders", null, _bob)["list"])[0]["folderid"];
            // allowDownload is the only right granted, for the folder and for Ski; the guest menu
            // test relies on delete and add staying absent.
            Send(HttpMethod.Put, $"folders/{garden}/contacts/{contact}", new { allowDownload = true }, _bob);
            // Ski is found by label among the sharing account's root albums; Private is left out,
            // so a guest never sees it.
            Send(HttpMethod.Put, $"albums/{bobAlbums.First(a => (string)a["label"] == "Ski")["albumid"]}/contacts/{contact}", new { allowDownload = true }, _bob);
            return email;
        }

        /// <summary>Starts the app on a phone (data folder; a new one unless given), signs in when asked, types the commands,
        /// quits; returns what the launcher printed.</summary>
        public string Launch(string email, string commands, string phone = null)
        {
            // A new phone folder per launch unless a test passes one to keep app data between
            // launches; the device storage sits beside it with a "-device" suffix.
            phone ??= Path.Combine(Dir, "phone-" + Guid.NewGuid().ToString("N"));
            string camera = Directory.CreateDirectory(Path.Combine(phone + "-device", "DCIM", "Camera")).FullName;
            // Seeds IMG_001.jpg to IMG_003.jpg, each 500 copies of one letter: i = 1 gives 'b' and
            // i = 3 gives 'd', so the three files differ. They are rewritten on every launch.
            for (int i = 1; i <= 3; i++)
                File.WriteAllBytes(Path.Combine(camera, $"IMG_00{i}.jpg"), Encoding.UTF8.GetBytes(new string((char)('a' + i), 500)));
            // With a null email no sign-in commands are added, for a relaunch on a phone folder
            // that is already signed in.
            string login = email == null ? "" : SignIn(email, "secret-1");
            // The script is split on '\n' and Run trims each line and then types "quit", which is
            // why tests can write their commands as indented verbatim strings.
            return LauncherProcess.Run(["--data", phone, "--device", phone + "-device", "--server", Server.BaseUrl], (login + commands).Split('\n')).Output;
        }
    }

    /// <summary>
    /// One SpaceFixture instance serves every test here, and this collection does not run in
    /// parallel with others.
    /// </summary>
    [CollectionDefinition("MySpace", DisableParallelization = true)]
    public class MySpaceCollection : ICollectionFixture<SpaceFixture>
    {
    }

    [Collection("MySpace")]
    public class MySpaceTests
    {
        /// <summary>
        /// These tap images by file name; the plain word "back" in some scripts is a separate
        /// command.
        /// </summary>
        private const string Menu = "tap image menu.png";
        private const string Back = "tap image back.png";
        private readonly SpaceFixture _f;

        public MySpaceTests(SpaceFixture fixture) => _f = fixture;

        [Fact]
        public void BrowseFoldersAlbumsAndBreadcrumb()
        {
            // "tap > Trips" taps the breadcrumb entry, and home_primary.png returns to the root.
            var output = _f.Launch(_f.NewSpace(), "show\ntap Trips\ntap Italy\ntap > Trips\ntap image home_primary.png");
            string root = After(output, "show");
            Assert.Contains("== MySpacePage ==", root);
            // Line picks the row holding "Add a folder", so the regex checks the folders appear on
            // it in that order.
            Assert.Matches("Add a folder .*Trips .*Work", Line(root, "Add a folder"));
            Assert.Matches("Add an album .*Holidays .*Family", Line(root, "Add an album"));
            string trips = After(output, "tap Trips");
            Assert.Contains("[ > Trips]", trips);
            Assert.Contains("Italy", trips);
            Assert.Contains("Rome", trips);
            // Holidays sits at the root, not in Trips.
            Assert.DoesNotContain("Holidays", trips);
            string italy = After(output, "tap Italy");
            Assert.Contains(CommonStrings.gallery_no_files_title, italy);
            Assert.Contains(CommonStrings.add_album, italy);
            Assert.Contains("Rome", After(output, "tap > Trips"));
            Assert.Contains("Holidays", After(output, "tap image home_primary.png"));
        }

        [Fact]
        public void SortFoldersByNameThenDescending()
        {
            var output = _f.Launch(_f.NewSpace(), $"tap image sort.png\ntap {CommonStrings.sort_by_name}\ntap image sort.png\ntap {CommonStrings.sort_by_descending}");
            // The first sort tap opens the folder sorting popup; n defaults to 1, so this reads
            // the first of the two sort.png steps.
            Assert.Contains("popup SortingFoldersOptionsPage", After(output, "tap image sort.png"));
            Assert.Matches("Trips .*Work", Line(After(output, "tap " + CommonStrings.sort_by_name), "Add a folder"));
            Assert.Matches("Work .*Trips", Line(After(output, "tap " + CommonStrings.sort_by_descending), "Add a folder"));
        }

        [Fact]
        public void CreateFolderNeedsAName()
        {
            // The first validate, with the title empty, must be refused and leave the page open;
            // After with n = 2 then reads the second validate.
            var output = _f.Launch(_f.NewSpace(), $"{Menu}\ntap {CommonStrings.new_folder}\ntap {CommonStrings.validate}\ntype {CommonStrings.create_folder_title} = Summer\ntap {CommonStrings.validate}");
            string empty = After(output, "tap " + CommonStrings.validate);
            Assert.Contains(CommonStrings.toast_error_enter_folder_name, empty);
            Assert.Contains("== CreateFolderPage ==", empty);
            string created = After(output, "tap " + CommonStrings.validate, 2);
            Assert.Contains(CommonStrings.create_folder_create_success, created);
            // The new folder is listed after the two existing ones.
            Assert.Matches("Trips .*Work .*Summer", Line(created, "Add a folder"));
        }

        [Fact]
        public void CreateAlbumWithPhotosFromTheDevice()
        {
            // pick 1 and pick 3 choose the first and third camera photos; wait 2 lets the upload
            // run before the album is opened; the last two commands start a second album to check
            // the picks were cleared.
            var output = _f.Launch(_f.NewSpace(), $@"tap {CommonStrings.add_album}
                tap {CommonStrings.validate}
                type {CommonStrings.create_album_album_title} = Picnic
                tap {CommonStrings.create_album_add_photos}
                pick 1
                pick 3
                tap {CommonStrings.validate}
                wait 2
                tap Picnic
                {Back}
                tap {CommonStrings.add_album}
                tap {CommonStrings.create_album_add_photos}");
            Assert.Contains(CommonStrings.toast_error_enter_album_name, After(output, "tap " + CommonStrings.validate));
            string picked = After(output, "pick 3");
            Assert.Contains("2 " + CommonStrings.photos_selected, picked);
            // A picked photo is printed as "[x]" with the check image before its file name.
            Assert.Contains("[x] (image check_on_primary.png) | IMG_003.jpg", picked);
            Assert.Contains(CommonStrings.create_album_create_success, After(output, "tap " + CommonStrings.validate, 2));
            string album = After(output, "tap Picnic");
            Assert.Contains("2 " + CommonStrings.my_space_photos, album);
            Assert.Contains("IMG_001.jpg", album);
            Assert.Contains("IMG_003.jpg", album);
            // the next new album starts with nothing picked
            string next = After(output, "tap " + CommonStrings.create_album_add_photos, 2);
            Assert.Contains("0 " + CommonStrings.photos_selected, next);
            Assert.DoesNotContain("[x]", next);
        }

        [Fact]
        public void DeleteFolderWithItsContent()
        {
            // The folder deletion is chosen inside Trips, so the Rome album it holds must vanish
            // with it.
            var output = _f.Launch(_f.NewSpace(), $"tap Trips\n{Menu}\ntap {CommonStrings.my_space_options_delete_folder}\ntap {CommonStrings.validate}\ntap {CommonStrings.add_album}");
            Assert.Contains(CommonStrings.confirm_delete_folder, After(output, "tap " + CommonStrings.my_space_options_delete_folder));
            string root = After(output, "tap " + CommonStrings.validate);
            Assert.Contains(CommonStrings.folder_delete_success, root);
            Assert.DoesNotContain("Trips", root);
            Assert.DoesNotContain("Rome", root);
        }

        // The folder only; its albums and folders move up to the parent
        [Fact]
        public void DeleteFolderOnlyKeepsItsAlbums()
        {
            // Italy moves up into the root folder row after Work, and Rome moves to the root
            // albums.
            var output = _f.Launch(_f.NewSpace(), $"tap Trips\n{Menu}\ntap {CommonStrings.my_space_options_delete_folder_only}\ntap {CommonStrings.validate}");
            string root = After(output, "tap " + CommonStrings.validate);
            Assert.DoesNotContain("Trips", root);
            Assert.Matches("Work .*Italy", Line(root, "Add a folder"));
            Assert.Contains("Rome", root);
        }

        [Fact]
        public void AlbumLongPressMenu()
        {
            var output = _f.Launch(_f.NewSpace(), $@"longpress Family
                tap {CommonStrings.my_space_album_options_open_web}
                longpress Holidays
                tap {CommonStrings.my_space_album_options_download}
                tap {CommonStrings.validate}
                tab {CommonStrings.bottom_bar_my_space}
                longpress Family
                tap {CommonStrings.my_space_album_options_delete}
                tap {CommonStrings.validate}
                longpress Holidays
                tap {CommonStrings.my_space_album_options_open_album}");
            // The long press on Family must list each of the seven options below.
            string menu = After(output, "longpress Family");
            foreach (string entry in new[] { CommonStrings.my_space_album_options_open_album, CommonStrings.my_space_album_options_copy_album,
                CommonStrings.my_space_album_options_download, CommonStrings.my_space_album_options_add_media, CommonStrings.my_space_album_options_share,
                CommonStrings.my_space_album_options_open_web, CommonStrings.my_space_album_options_delete })
                Assert.Contains(entry, menu);
            Assert.Matches("OPEN https://private.albums.example/users/[^/]+/albums/[0-9a-f-]+\\?sessionid=", After(output, "tap " + CommonStrings.my_space_album_options_open_web));
            // The first validate confirms downloading Holidays and lands on the transfers page;
            // the second confirms deleting Family after returning to the space tab.
            string transfers = After(output, "tap " + CommonStrings.validate);
            Assert.Contains("TransfersPage", transfers);
            Assert.Contains("↓ beach.jpg", transfers);
            string deleted = After(output, "tap " + CommonStrings.validate, 2);
            Assert.Contains(CommonStrings.album_delete_success, deleted);
            Assert.DoesNotContain("Family", deleted);
            Assert.Contains("== MySpaceAlbumPage ==", After(output, "tap " + CommonStrings.my_space_album_options_open_album));
        }

        [Fact]
        public void PasteCopiedAlbumInAnotherFolder()
        {
            var output = _f.Launch(_f.NewSpace(), $@"longpress Holidays
                tap {CommonStrings.my_space_album_options_copy_album}
                {Menu}
                back
                tap Trips
                {Menu}
                tap {CommonStrings.my_space_options_paste_album}
                tap {CommonStrings.copy}
                tap Holidays
                {Back}
                tap image home_primary.png
                longpress Family
                tap {CommonStrings.my_space_album_options_copy_album}
                tap Work
                {Menu}
                tap {CommonStrings.my_space_options_paste_album}
                tap {CommonStrings.move}
                tap image home_primary.png");
            // After copying, the menu at the root has no paste entry, while the second menu,
            // inside Trips, offers it; back between them closes the first menu.
            Assert.DoesNotContain(CommonStrings.my_space_options_paste_album, After(output, Menu));
            Assert.Contains(CommonStrings.my_space_options_paste_album, After(output, Menu, 2));
            // The duplicate lands in Trips after Rome, and the copy opened next still holds the
            // four photos.
            Assert.Matches("Rome .*Holidays", Line(After(output, "tap " + CommonStrings.copy), "Add an album"));
            Assert.Contains("4 " + CommonStrings.my_space_photos, After(output, "tap Holidays"));
            // Move takes Family out of the root into Work, and the screen after the move still
            // lists it; the second home tap shows the root keeps Holidays and no longer has
            // Family.
            string moved = After(output, "tap " + CommonStrings.move);
            Assert.Contains(CommonStrings.move_album_success, moved);
            Assert.Contains("Family", moved);
            string root = After(output, "tap image home_primary.png", 2);
            Assert.Contains("Holidays", root);
            Assert.DoesNotContain("Family", root);
        }

        [Fact]
        public void ShareFolderOpensTheSharingPage()
        {
            // The menu at the root lacks the share-folder entry; inside Trips it is offered.
            var output = _f.Launch(_f.NewSpace(), $"{Menu}\nback\ntap Trips\n{Menu}\ntap {CommonStrings.my_space_options_share_folder}");
            Assert.DoesNotContain(CommonStrings.my_space_options_share_folder, After(output, Menu));
            Assert.Contains("ManageSharingPage", After(output, "tap " + CommonStrings.my_space_options_share_folder));
        }

        [Fact]
        public void TabHintsShowOneAfterTheOther()
        {
            // A fixed phone folder is reused so the second launch, with a null email and no
            // sign-in, starts from the data the first one left.
            string email = _f.NewSpace(), phone = Path.Combine(_f.Dir, "phone-hints");
            var first = _f.Launch(email, "show\ntap image cancel_circle_white.png", phone);
            Assert.Contains(CommonStrings.gallery_hint_gallery, After(first, "show"));
            // Closing the gallery hint removes it, and on the next launch the space tab shows its
            // own hint.
            Assert.DoesNotContain(CommonStrings.gallery_hint_gallery, After(first, "tap image cancel_circle_white.png"));
            var second = _f.Launch(null, $"tab {CommonStrings.bottom_bar_my_space}", phone);
            Assert.Contains(CommonStrings.gallery_hint_space, After(second, "tab " + CommonStrings.bottom_bar_my_space));
        }

        [Fact]
        public void ContactSharedSpaceInGuestMode()
        {
            // The eye image opens the contact's shared space as a guest.
            var output = _f.Launch(_f.NewSpace(), $"tab {CommonStrings.bottom_bar_contact}\ntap image eye.png\ntap Garden\ntap Roses\n{Back}\ntap image cancel_white.png");
            string guest = After(output, "tap image eye.png");
            Assert.Contains("SPACE OF BOB", guest);
            Assert.Contains("Garden", guest);
            Assert.Contains("Ski", guest);
            // Private was never shared, and a guest gets no add-album entry at the root.
            Assert.DoesNotContain("Private", guest);
            Assert.DoesNotContain(CommonStrings.add_album, guest);
            Assert.Contains("Roses", After(output, "tap Garden"));
            string album = After(output, "tap Roses");
            Assert.Contains("== MySpaceAlbumPage ==", album);
            // Without upload rights the album page hides the small add-photos tile.
            Assert.DoesNotContain(CommonStrings.create_album_add_photos_small, album);
            Assert.Contains("ContactsPage", After(output, "tap image cancel_white.png"));
        }

        // Where bob's share lets the member add, an album created in bob's space goes there
        [Fact]
        public void CreateAlbumInAContactsSharedFolder()
        {
            string email = _f.NewSpace();
            // The fixture keeps the sharing account's session private, so the test signs in again
            // to get one.
            string bob = (string)_f.Send(HttpMethod.Post, "auth/login", new { login = "bob@example.org", password = "bob-pass1" })["sessionid"];
            string shed = (string)_f.Send(HttpMethod.Post, "folders/root/folders", new { label = "Shed" }, bob)["folderid"];
            _f.Send(HttpMethod.Post, "albums", new { label = "Tools", folderid = shed }, bob);
            // The contact is found by the member's address in the sharing account's list, where
            // NewSpace created it.
            string contact = (string)((JArray)_f.Send(HttpMethod.Get, "contacts", null, bob)["list"]).First(c => (string)c["email"] == email)["contactid"];
            // Only upload is granted here, which is what lets the member add an album inside Shed.
            _f.Send(HttpMethod.Put, $"folders/{shed}/contacts/{contact}", new { allowUpload = true }, bob);
            var output = _f.Launch(email, $@"tab {CommonStrings.bottom_bar_contact}
                tap image eye.png
                tap Shed
                tap {CommonStrings.add_album}
                type {CommonStrings.create_album_album_title} = Pond
                tap {CommonStrings.validate}");
            Assert.Contains(CommonStrings.create_album_create_success, After(output, "tap " + CommonStrings.validate));
            // Checks on the server, not on the screen, that Pond was created inside Shed.
            var albums = (JArray)_f.Send(HttpMethod.Get, $"albums?folderid={shed}&limit=-1", null, bob)["list"];
            Assert.Contains("Pond", albums.Select(a => (string)a["label"]));
        }

        [Fact]
        public void OpenAlbumShowsItsPhotosAndCounts()
        {
            var output = _f.Launch(_f.NewSpace(), "tap Holidays\nwait 1");
            string album = After(output, "tap Holidays");
            Assert.Contains("Holidays", album);
            // The counts come from the fixture's four jpg files and one mp4.
            Assert.Contains("4 " + CommonStrings.my_space_photos + " - 1 " + CommonStrings.my_space_videos, album);
            Assert.Contains(CommonStrings.my_space_published, album);
            // The add-photos tile takes the first cell of row 1, so beach and sunset complete it
            // and the other three files make row 2.
            Assert.Matches(CommonStrings.create_album_add_photos_small + " .*beach.jpg .*sunset.jpg", Line(album, "1. "));
            Assert.Matches("hotel.jpg .*dinner.jpg .*boat.mp4", Line(album, "2. "));
        }

        // An album of more than 100 files loads the rest when its last row appears
        [Fact]
        public void LongAlbumScrolledToItsEndShowsItsLastFile()
        {
            // Registers a bare account without NewSpace, so Big is its only album.
            string email = $"u{Guid.NewGuid():N}@example.org";
            string sid = _f.Register(email, "secret-1");
            string big = (string)_f.Send(HttpMethod.Post, "albums", new { label = "Big" }, sid)["albumid"];
            // Names run p001.jpg to p101.jpg through the "000" format, one file past the hundred
            // the first load holds.
            for (int i = 1; i <= 101; i++)
                _f.Upload(sid, big, $"p{i:000}.jpg", Encoding.UTF8.GetBytes("photo " + i));
            var output = _f.Launch(email, "tap Big\nscroll");
            // The first screen stops before p101; scroll brings the last row into view and loads
            // the rest.
            Assert.DoesNotContain("p101.jpg", After(output, "tap Big"));
            Assert.Contains("p101.jpg", After(output, "scroll"));
        }

        [Fact]
        public void SortAlbumMediaByName()
        {
            // Ascending by name gives beach, boat, dinner, hotel, sunset, so row 1 after the add
            // tile holds beach and boat; descending starts sunset, hotel.
            var output = _f.Launch(_f.NewSpace(), $"tap Holidays\ntap {CommonStrings.sort_by}\ntap {CommonStrings.sort_by_name}\ntap {CommonStrings.sort_by}\ntap {CommonStrings.sort_by_descending}");
            Assert.Contains("popup SortingMediaOptionsPage", After(output, "tap " + CommonStrings.sort_by));
            Assert.Matches("beach.jpg .*boat.mp4", Line(After(output, "tap " + CommonStrings.sort_by_name), "1. "));
            Assert.Matches("sunset.jpg .*hotel.jpg", Line(After(output, "tap " + CommonStrings.sort_by_descending), "1. "));
        }

        [Fact]
        public void MultiSelectByLongPressAndTaps()
        {
            // Long press starts selection with beach; dinner adds one (2); tapping beach again
            // removes it (1); cancel leaves selection mode; the menu's select entry starts it
            // again with nothing chosen.
            var output = _f.Launch(_f.NewSpace(), $"tap Holidays\nlongpress beach.jpg\ntap dinner.jpg\ntap beach.jpg\ntap {CommonStrings.cancel}\n{Menu}\ntap {CommonStrings.my_space_album_options_select}");
            string one = After(output, "longpress beach.jpg");
            Assert.Contains("1 " + CommonStrings.photo_selected, one);
            Assert.Contains("beach.jpg | [x]", one);
            Assert.Contains("2 " + CommonStrings.photos_selected, After(output, "tap dinner.jpg"));
            Assert.Contains("1 " + CommonStrings.photo_selected, After(output, "tap beach.jpg"));
            Assert.DoesNotContain(CommonStrings.photo_selected, After(output, "tap " + CommonStrings.cancel));
            Assert.Contains("0 " + CommonStrings.photos_selected, After(output, "tap " + CommonStrings.my_space_album_options_select));
        }

        [Fact]
        public void DeleteSelectedMedia()
        {
            // Selects beach.jpg and boat.mp4, so deleting leaves 3 photos and 0 videos, the counts
            // asserted below.
            var output = _f.Launch(_f.NewSpace(), $"tap Holidays\nlongpress beach.jpg\ntap boat.mp4\ntap {CommonStrings.full_photo_delete_file}\ntap {CommonStrings.validate}");
            Assert.Contains(CommonStrings.confirm_delete_album_files, After(output, "tap " + CommonStrings.full_photo_delete_file));
            string album = After(output, "tap " + CommonStrings.validate);
            Assert.Contains("2 " + CommonStrings.gallery_delete_files_success, album);
            Assert.Contains("3 " + CommonStrings.my_space_photos + " - 0 " + CommonStrings.my_space_videos, album);
            Assert.DoesNotContain("beach.jpg", album);
        }

        [Fact]
        public void DownloadSelectedMediaToTheDevice()
        {
            string phone = Path.Combine(_f.Dir, "phone-" + Guid.NewGuid().ToString("N"));
            // The phone folder is fixed here so the test can search its device folder afterwards.
            var output = _f.Launch(_f.NewSpace(), $"tap Holidays\nlongpress hotel.jpg\ntap {CommonStrings.full_photo_download_file}\ntap {CommonStrings.validate}\nwait 2", phone);
            Assert.Contains(CommonStrings.confirm_download, After(output, "tap " + CommonStrings.full_photo_download_file));
            Assert.Contains("↓ hotel.jpg", After(output, "wait 2"));
            var downloaded = Directory.GetFiles(phone + "-device", "hotel.jpg", SearchOption.AllDirectories);
            // The downloaded copy must sit under a directory named after the app somewhere below
            // the device folder.
            Assert.Contains(downloaded, x => x.Contains(Path.DirectorySeparatorChar + "Lorvevo" + Path.DirectorySeparatorChar));
        }

        [Fact]
        public void CopySelectedFilesAndPasteThemElsewhere()
        {
            var output = _f.Launch(_f.NewSpace(), $@"tap Holidays
                longpress sunset.jpg
                tap hotel.jpg
                tap {CommonStrings.copy}
                {Menu}
                back
                {Back}
                tap Family
                {Menu}
                tap {CommonStrings.my_space_album_options_paste}
                tap {CommonStrings.move}
                {Back}
                tap Holidays");
            // The added "\n" means only the paste text at the end of a printed line counts.
            Assert.DoesNotContain(CommonStrings.my_space_album_options_paste + "\n", After(output, Menu));
            Assert.Contains("ChoosePastePopupPage", After(output, "tap " + CommonStrings.my_space_album_options_paste));
            // Moving sunset and hotel leaves Family with 2 photos and Holidays with 2 photos and
            // still 1 video.
            string family = After(output, "tap " + CommonStrings.move);
            Assert.Contains("2 " + CommonStrings.my_space_photos, family);
            Assert.Contains("sunset.jpg", family);
            Assert.Contains("2 " + CommonStrings.my_space_photos + " - 1", After(output, "tap Holidays", 2));
        }

        [Fact]
        public void AddMediaFromTheDeviceToAnAlbum()
        {
            // The small add-photos tile opens the album page without its title field; validating
            // with nothing picked keeps it open; pick 2 then adds IMG_002.jpg.
            var output = _f.Launch(_f.NewSpace(), $"tap Family\ntap {CommonStrings.create_album_add_photos_small}\ntap {CommonStrings.validate}\ntap {CommonStrings.create_album_add_photos}\npick 2\ntap {CommonStrings.validate}\nwait 2\n{Back}\ntap Family");
            string page = After(output, "tap " + CommonStrings.create_album_add_photos_small);
            Assert.Contains("== CreateAlbumPage ==", page);
            Assert.DoesNotContain(CommonStrings.create_album_album_title, page);
            Assert.Contains("== CreateAlbumPage ==", After(output, "tap " + CommonStrings.validate));
            string album = After(output, "tap Family", 2);
            Assert.Contains("1 " + CommonStrings.my_space_photos, album);
            Assert.Contains("IMG_002.jpg", album);
        }

        [Fact]
        public void StartSlideshow()
        {
            var output = _f.Launch(_f.NewSpace(), $"tap Holidays\n{Menu}\ntap {CommonStrings.my_space_album_options_start_presentation}");
            Assert.Contains("== FullPhotoPage ==", After(output, "tap " + CommonStrings.my_space_album_options_start_presentation));
        }

        [Fact]
        public void OpenAlbumOnTheWeb()
        {
            var output = _f.Launch(_f.NewSpace(), $"tap Holidays\n{Menu}\ntap {CommonStrings.my_space_album_options_open_web}");
            // The address must end with a non-empty session id of hex digits and hyphens after the
            // album id.
            Assert.Matches("OPEN https://private.photospace.example/users/[^/]+/albums/[0-9a-f-]+\\?sessionid=[0-9a-f-]+", After(output, "tap " + CommonStrings.my_space_album_options_open_web));
        }

        [Fact]
        public void CopyThenDeleteThisAlbum()
        {
            // Copies Holidays from its own menu, pastes the copy into Trips, opens it and deletes
            // it; deleting from inside an album returns to the folder that held it.
            var output = _f.Launch(_f.NewSpace(), $@"tap Holidays
                {Menu}
                tap {CommonStrings.my_space_album_options_copy_album}
                {Back}
                tap Trips
                {Menu}
                tap {CommonStrings.my_space_options_paste_album}
                tap {CommonStrings.copy}
                tap Holidays
                {Menu}
                tap {CommonStrings.my_space_album_options_delete}
                tap {CommonStrings.validate}");
            Assert.Contains(CommonStrings.copy_album_success, After(output, "tap " + CommonStrings.copy));
            Assert.Contains("4 " + CommonStrings.my_space_photos + " - 1", After(output, "tap Holidays", 2));
            Assert.Contains(CommonStrings.confirm_delete_whole_album, After(output, "tap " + CommonStrings.my_space_album_options_delete));
            string trips = After(output, "tap " + CommonStrings.validate);
            Assert.Contains(CommonStrings.album_delete_success, trips);
            Assert.Contains("[ > Trips]", trips);
            Assert.DoesNotContain("Holidays", trips);
        }

        [Fact]
        public void ShareThisAlbumOpensTheSharingPage()
        {
            var output = _f.Launch(_f.NewSpace(), $"tap Family\n{Menu}\ntap {CommonStrings.my_space_album_options_share}");
            Assert.Contains("ManageSharingPage", After(output, "tap " + CommonStrings.my_space_album_options_share));
        }

        // The direction of a custom order can't change: it is the order the member gave on the web
        [Fact]
        public void CustomOrderIgnoresTheDirection()
        {
            // Without choosing a field the order stays custom, so tapping descending must leave
            // its row unchecked.
            var output = _f.Launch(_f.NewSpace(), $"tap image sort.png\ntap {CommonStrings.sort_by_descending}");
            string after = After(output, "tap " + CommonStrings.sort_by_descending);
            Assert.Contains("popup SortingFoldersOptionsPage", after);
            Assert.Contains("[ ] (image circle_light.png)", after);
        }

        // A guest can't delete, download, add or order prints without the rights the owner gave
        [Fact]
        public void GuestMenusFollowTheSharedRights()
        {
            // Ski was shared with download only, so its guest menu offers download but neither
            // delete nor add media.
            var output = _f.Launch(_f.NewSpace(), $"tab {CommonStrings.bottom_bar_contact}\ntap image eye.png\nlongpress Ski");
            string menu = After(output, "longpress Ski");
            Assert.Contains(CommonStrings.my_space_album_options_download, menu);
            Assert.DoesNotContain(CommonStrings.my_space_album_options_delete, menu);
            Assert.DoesNotContain(CommonStrings.my_space_album_options_add_media, menu);
        }
    }
}
