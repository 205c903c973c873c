/*
 * Integration tests that drive MobileRestClient against a real LorvevoServer, which ServerFixture
 * starts once for the whole "RestClient" collection. Each test first calls NewAccount. NewAccount
 * registers a unique user and logs in, which leaves session_id, user_email, space_name and
 * login_type in MAUI Preferences. The tests switch identity by logging in again or by writing
 * another session_id into those preferences. Because the server and these preference keys are
 * shared, the collection turns off parallel runs, so one test's login cannot overwrite another's
 * session in the middle of a call.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Lorvevo.Models.Database;
using Lorvevo.Models.Rest;
using Lorvevo.Server;
using Lorvevo.Services;
using Xunit;
using Settings = Microsoft.Maui.Storage.Preferences;

namespace Lorvevo.Tests
{
    /// <summary>Starts the stand-in server on 127.0.0.1 (free port, temporary data folder) and points the client at it.</summary>
    public sealed class ServerFixture : IDisposable
    {
        /// <summary>
        /// The Guid "N" format gives 32 hex digits without hyphens, so each fixture gets its own
        /// data folder under the temp path; Dispose deletes it recursively.
        /// </summary>
        public string DataDir { get; } = Path.Combine(Path.GetTempPath(), "lorvevo-rest-" + Guid.NewGuid().ToString("N"));
        public LorvevoServer Server { get; }

        public ServerFixture()
        {
            // Each test class constructor copies BaseUrl into the client's base URL preference, so
            // tests never hard-code the port.
            Server = LorvevoServer.Start(0, DataDir);
        }

        public void Dispose()
        {
            // Clears the base URL and every preference key that login writes, so the host's
            // preferences keep no test server address or session after the run.
            foreach (string key in new[] { MobileRestClient.BaseUrlKey, "session_id", "user_email", "space_name", "login_type" })
                Settings.Default.Remove(key);
            // The server is stopped before its data folder is deleted, so the folder is not
            // removed while the server can still write to it.
            Server.Dispose();
            Directory.Delete(DataDir, true);
        }
    }

    /// <summary>
    /// xUnit creates one ServerFixture for every class in this collection, before its first test,
    /// and disposes it after its last test.
    /// </summary>
    [CollectionDefinition("RestClient", DisableParallelization = true)]
    public class RestClientCollection : ICollectionFixture<ServerFixture>
    {
    }

    [Collection("RestClient")]
    public class RestClientTests
    {
        private readonly ServerFixture _fixture;
        /// <summary>
        /// xUnit builds a new RestClientTests instance for each test, so each test gets a fresh
        /// client while sharing the fixture's server.
        /// </summary>
        private readonly MobileRestClient _client = new MobileRestClient(new AnalyticsService(null));
        private readonly CancellationToken _ct = CancellationToken.None;

        public RestClientTests(ServerFixture fixture)
        {
            _fixture = fixture;
            // This runs before every test, so the client always targets this fixture's server even
            // if another run changed the preference.
            Settings.Default.Set(MobileRestClient.BaseUrlKey, fixture.Server.BaseUrl);
        }

        /// <summary>
        /// A Guid in the address keeps registrations unique on the shared server, where a repeated
        /// address would be refused. The password "secret-1" is reused when a test logs back in as
        /// an earlier account. Passing null as the space logs in to the user's own account.
        /// </summary>
        private async Task<string> NewAccount()
        {
            string email = $"user{Guid.NewGuid():N}@example.org";
            var registered = await _client.RegisterUser(email, "secret-1", false, "en", _ct);
            Assert.Equal(HttpStatusCode.Created, registered.StatusCode);
            Assert.True((await _client.Login(email, "secret-1", null, _ct)).Result);
            return email;
        }

        /// <summary>
        /// Creates a new top-level "Trips" folder on every call, with "" as the parent. Tests that
        /// expect a single folder therefore call this only once per account. Returns the id of the
        /// album created inside that folder.
        /// </summary>
        private async Task<string> NewAlbum(string label)
        {
            var folder = await _client.CreateFolder("Trips", "", _ct);
            var album = await _client.CreateAlbum(label, folder.Result.FolderId, _ct);
            Assert.Equal(HttpStatusCode.Created, album.StatusCode);
            return album.Result.Albumid;
        }

        /// <summary>
        /// The Guid prefix keeps temp paths unique and keeps the original name, including its
        /// extension, at the end.
        /// </summary>
        private static string TempFile(string name, byte[] content)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "-" + name);
            File.WriteAllBytes(path, content);
            return path;
        }

        /// <summary>
        /// Upload is two steps: InitUpload reports whether the server already holds the content,
        /// then UploadFile sends the bytes.
        /// </summary>
        private async Task<(Lorvevo.Models.ResponseResultGeneric<InitUploadResponse> init, Lorvevo.Models.ResponseResultGeneric<UploadResponse> upload)> Upload(
            string albumId, string name, byte[] content)
        {
            var init = await _client.InitUpload(null, albumId, name, content.Length, _ct);
            // `!= false` is true when Result is null or Duplicate is null or true. In all of those
            // cases no bytes are sent and the upload half is null. Only an explicit false
            // continues to the transfer.
            if (init.Result?.Duplicate != false)
                return (init, null);
            var item = new TransferItemExt { FilePath = TempFile(name, content), FileName = name, FileSize = content.Length };
            return (init, await _client.UploadFile(item, null, _ct));
        }

        [Fact]
        public async Task Register_then_login_then_user_info()
        {
            string email = await NewAccount();

            Assert.Equal(email, Settings.Default.Get("user_email", ""));
            Assert.Equal("account", Settings.Default.Get("login_type", ""));
            var info = await _client.GetUserInfo(_ct);
            Assert.Equal(HttpStatusCode.OK, info.StatusCode);
            Assert.Equal(email, info.Result.Email);
            Assert.Equal(Settings.Default.Get("space_name", ""), info.Result.SpaceName);
            var session = await _client.GetSessionInfo(Settings.Default.Get("session_id", ""), _ct);
            Assert.Equal(0, session.Result.SessionType);
            Assert.True(session.Result.AccessRules.AllowCreateAlbum);
        }

        [Fact]
        public async Task Folder_album_chunked_upload_list_and_download_keep_the_checksum()
        {
            await NewAccount();
            string albumId = await NewAlbum("Summer");
            var folders = await _client.GetFolders("", FoldersSorting.Name, SortDirection.Ascending, _ct);
            Assert.Equal("Trips", Assert.Single(folders.Result.List).Label);

            // Two full chunks plus 12345 bytes, so the upload must cross two chunk boundaries and
            // end with a partial third chunk.
            byte[] content = RandomNumberGenerator.GetBytes(MobileRestClient.ChunkSize * 2 + 12345);
            // Lower-case hex, which is the form the server returns in Checksum and ChecksumStr.
            string md5 = Convert.ToHexString(MD5.HashData(content)).ToLowerInvariant();
            var (init, upload) = await Upload(albumId, "beach.jpg", content);
            Assert.Equal(HttpStatusCode.OK, upload.StatusCode);
            Assert.Equal(md5, upload.Result.Checksum);
            // Saving needs the bucket and cdn from the init response together with the file id
            // from the upload response.
            var saved = await _client.SaveToAlbum(albumId, upload.Result.Fileid, init.Result.Bucket, init.Result.Cdn, _ct);
            Assert.Equal(HttpStatusCode.OK, saved.StatusCode);

            var files = await _client.GetAlbumFiles(albumId, MediaSorting.Name, SortDirection.Ascending, 0, _ct);
            var file = Assert.Single(files.Result.List);
            Assert.Equal(md5, file.Checksum.ChecksumStr);
            Assert.Equal(1, (await _client.GetAlbumStats(albumId, _ct)).Result.Stats.ImageCount);

            // The download item carries the expected checksum and size. After the download,
            // TransferedSize must equal the full length.
            var download = new TransferItemExt { RemoteId = file.FileId, Checksum = md5, FileSize = content.Length };
            string target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
            // The empty lambda is the progress callback; this test does not track progress.
            var downloaded = await _client.DownloadWithProgress(download, target, () => { }, _ct);
            Assert.Equal(HttpStatusCode.OK, downloaded.StatusCode);
            Assert.Equal(content, File.ReadAllBytes(downloaded.Result));
            Assert.Equal(content.Length, download.TransferedSize);
        }

        [Fact]
        public async Task Album_shared_to_a_group_with_rights_opens_to_the_guest_login()
        {
            await NewAccount();
            // Saved before the guest login below overwrites session_id and space_name in
            // preferences.
            string ownerSession = Settings.Default.Get("session_id", "");
            string space = Settings.Default.Get("space_name", "");
            string albumId = await NewAlbum("Wedding");
            var contact = (await _client.CreateContact(new Contact { Firstname = "Guest", Email = $"g{Guid.NewGuid():N}@example.org" }, _ct)).Result;
            var group = (await _client.CreateContactGroup(new ContactGroup { Label = "Family" }, _ct)).Result;
            Assert.Equal(HttpStatusCode.OK, (await _client.AddContactToGroup(contact.Contactid, group.GroupId, _ct)).StatusCode);

            // The boolean flags are checked through the rights read back from
            // GetContactGroupsForAlbum: download and comments allowed, upload refused.
            var shared = await _client.ShareAlbumToContactGroup(albumId, group.GroupId, true, false, false, true, "Photos", "Have a look");
            Assert.Equal(HttpStatusCode.OK, shared.StatusCode);
            var rights = Assert.Single((await _client.GetContactGroupsForAlbum(albumId, _ct)).Result.List).AlbumAccessRules;
            Assert.True(rights.AllowDownload && rights.AllowComments && !rights.AllowUpload);
            // The server writes outgoing mail to OutboxPath. The contact's password must appear
            // there, because the guest logs in with it.
            Assert.Contains(contact.Password, File.ReadAllText(_fixture.Server.OutboxPath));

            // Logging in with a space name opens a guest session in that space, unlike the null
            // space used by NewAccount.
            Assert.True((await _client.Login(contact.Login, contact.Password, space, _ct)).Result);
            Assert.Equal("guest", Settings.Default.Get("login_type", ""));
            string guestSession = Settings.Default.Get("session_id", "");
            // The guest sees only the album shared with the group.
            var albums = await _client.GetLastAlbums(-1, "", null, FoldersSorting.Name, SortDirection.Ascending, _ct);
            Assert.Equal("Wedding", Assert.Single(albums.Result.List).Label);
            Assert.True((await _client.GetSessionInfo(guestSession, _ct)).Result.AccessRules.AllowCreateComment);
            // Guest rights do not include deleting the album, so the server answers 403.
            Assert.Equal(HttpStatusCode.Forbidden, (await _client.DeleteAlbum(albumId, _ct)).StatusCode);

            // Restores the owner's session by rewriting the preference, because only the owner may
            // withdraw the share.
            Settings.Default.Set("session_id", ownerSession);
            Assert.Equal(HttpStatusCode.NoContent, (await _client.RemoveContactGroupFromAlbum(group.GroupId, albumId, _ct)).StatusCode);
            // Passing a SessionInfo sends this call with the guest session while the stored
            // preference still holds the owner's session. After removal the guest loses access and
            // gets 403.
            var afterRemoval = await _client.GetAlbumStats(albumId, _ct, new SessionInfo { SessionId = guestSession });
            Assert.Equal(HttpStatusCode.Forbidden, afterRemoval.StatusCode);
        }

        [Fact]
        public async Task Caption_comments_tags_copy_and_delete_work_on_a_file()
        {
            await NewAccount();
            string albumId = await NewAlbum("Source");
            // A null folder id creates an album outside any folder.
            string otherId = (await _client.CreateAlbum("Target", null, _ct)).Result.Albumid;
            byte[] content = RandomNumberGenerator.GetBytes(3000);
            var (init, upload) = await Upload(albumId, "cat.png", content);
            string fileId = (await _client.SaveToAlbum(albumId, upload.Result.Fileid, init.Result.Bucket, init.Result.Cdn, _ct)).Result.Fileid;

            Assert.Equal("Purr", (await _client.ChangeCaption(albumId, fileId, "Purr", _ct)).Result.Caption);
            var comment = await _client.AddFileComment(albumId, fileId, "Nice", _ct);
            Assert.Equal(HttpStatusCode.Created, comment.StatusCode);
            Assert.Equal("Nice", Assert.Single((await _client.GetFileComments(albumId, fileId, _ct)).Result.List).Text);
            Assert.Equal(HttpStatusCode.NoContent, (await _client.DeleteFileComment(albumId, fileId, comment.Result.CommentId, _ct)).StatusCode);
            var tag = await _client.CreateUserTag("pets", _ct);
            // A second tag with the same label is refused with 409 Conflict.
            Assert.Equal(HttpStatusCode.Conflict, (await _client.CreateUserTag("pets", _ct)).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await _client.AddTagToFile(albumId, fileId, tag.Result.TagId, _ct)).StatusCode);
            Assert.Equal("pets", Assert.Single((await _client.GetFileTags(albumId, fileId, _ct)).Result.List).Label);
            Assert.Equal(HttpStatusCode.NoContent, (await _client.RemoveTagFromFile(albumId, fileId, tag.Result.TagId, _ct)).StatusCode);

            // The copy is a second file record with the same content, so the lookup by MD5 below
            // finds 2 entries.
            Assert.Equal(HttpStatusCode.Created, (await _client.CopyFileToAlbum("cat.png", fileId, albumId, otherId, _ct)).StatusCode);
            string md5 = Convert.ToHexString(MD5.HashData(content)).ToLowerInvariant();
            Assert.Equal(2, (await _client.GetUploadedFiles(new() { md5 }, null, _ct)).Result.List.Count);
            // After the original is deleted, one file remains. The storage used equals one copy of
            // the 3000 bytes.
            Assert.Equal(HttpStatusCode.NoContent, (await _client.DeleteFile(albumId, fileId, _ct)).StatusCode);
            Assert.Equal(1, (await _client.GetFiles(_ct)).Result.TotalCount);
            Assert.Equal(content.Length, (await _client.GetStorage(_ct)).Result.TotalSpaceUsed);
        }

        [Fact]
        public async Task A_space_shared_with_my_e_mail_is_a_bookmark_opening_a_guest_session()
        {
            // The first account becomes the "friend". The second call logs in as the owner who
            // shares with the friend's e-mail.
            string friend = await NewAccount();
            await NewAccount();
            string space = Settings.Default.Get("space_name", "");
            string albumId = await NewAlbum("Party");
            var contact = (await _client.CreateContact(new Contact { Email = friend }, _ct)).Result;
            // The share result is not checked here; the friend's network list below shows whether
            // it worked.
            await _client.ShareAlbumToContact(albumId, contact.Contactid, false, true, false, false);

            // Logging back in as the friend with a null space gives an account session. That
            // session lists the owner's space as a network.
            Assert.True((await _client.Login(friend, "secret-1", null, _ct)).Result);
            var network = Assert.Single((await _client.GetNetworks(_ct)).Result.List);
            Assert.Equal(space, network.SpaceName);
            var bookmark = await _client.GetBookmarkSession(space, network.Contact.Contactid, _ct);
            Assert.Equal(HttpStatusCode.Created, bookmark.StatusCode);
            // A bookmark session reports SessionType 1, while the account session in the first
            // test reports 0.
            Assert.Equal(1, (await _client.GetSessionInfo(bookmark.Result.SessionId, _ct)).Result.SessionType);
            // Updating the network with false removes it, so the list comes back empty.
            Assert.Equal(HttpStatusCode.OK, (await _client.UpdateNetwork(network.Contact.Contactid, space, false, _ct)).StatusCode);
            Assert.Empty((await _client.GetNetworks(_ct)).Result.List);
        }
    }
}
