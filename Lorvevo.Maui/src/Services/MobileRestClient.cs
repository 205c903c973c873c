/*
 * Endpoint methods turn their arguments into a relative path, a query string and an optional JSON
 * body, then hand them to Send. Send resolves the base address, attaches a session, and converts
 * every outcome, exceptions and cancellation included, into a ResponseResultGeneric instead of
 * throwing. Failure turns error bodies into a message, an internal code and a show-to-user flag.
 * Uploads need two calls in order: InitUpload parks the upload id and URL in _initUploads, and
 * UploadFile claims them. Downloads stream into a side file, checked against an MD5 when one is
 * known. Login writes the preferences that later calls read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lorvevo.Models;
using Lorvevo.Models.Auth;
using Lorvevo.Models.Database;
using Lorvevo.Models.Rest;
using Contact = Lorvevo.Models.Rest.Contact;
using Settings = Microsoft.Maui.Storage.Preferences;
using Newtonsoft.Json;

namespace Lorvevo.Services
{
    /// <summary>
    /// Client of the Lorvevo REST API (v1). JSON bodies are the Lorvevo.Models.Rest models; the session goes in the
    /// X-Lorvevo-Session header. The server address is the "api_base_url" preference, else the LORVEVO_API_URL variable.
    /// </summary>
    public class MobileRestClient
    {
        /// <summary>
        /// Preference key that BaseUrl reads before the environment variable below; an empty value
        /// counts as unset.
        /// </summary>
        public const string BaseUrlKey = "api_base_url";
        public const string BaseUrlVariable = "LORVEVO_API_URL";
        /// <summary>
        /// Header that carries the session id; NewRequest adds it to each request, since the shared
        /// client has no per-user defaults.
        /// </summary>
        public const string SessionHeader = "X-Lorvevo-Session";
        /// <summary>
        /// 1,048,576 bytes, the largest body a single PUT in UploadFile sends: a 2,500,000-byte
        /// file goes out as chunks of 1,048,576, 1,048,576 and 402,848 bytes.
        /// </summary>
        public const int ChunkSize = 1024 * 1024;
        /// <summary>
        /// Page length of GetAlbumFiles and the default limit of GetFileComments.
        /// </summary>
        public const int PageSize = 100;

        /// <summary>
        /// Static, so every instance shares one client and its connections. The ten-minute timeout
        /// applies to each SendAsync call; when it fires, the cancellation is not the caller's, so
        /// Send and DownloadWithProgress log it and report ServiceUnavailable.
        /// </summary>
        private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromMinutes(10) };

        private readonly AnalyticsService _analytics;
        /// <summary>
        /// Links InitUpload to UploadFile: filled by InitUpload under UploadKey and emptied only
        /// when UploadFile removes the matching entry. It is concurrent so parallel transfers can
        /// add and remove entries.
        /// </summary>
        private readonly ConcurrentDictionary<string, InitUploadResponse> _initUploads = new ConcurrentDictionary<string, InitUploadResponse>();

        /// <summary>
        /// analytics may be null; every use below goes through ?..
        /// </summary>
        public MobileRestClient(AnalyticsService analytics)
        {
            _analytics = analytics;
        }

        /// <summary>
        /// Re-read at every access, so a changed preference takes effect on the next request; null
        /// when neither the preference nor the variable is set.
        /// </summary>
        public static string BaseUrl
        {
            get
            {
                string url = Settings.Default.Get(BaseUrlKey, "");
                if (string.IsNullOrEmpty(url))
                    url = Environment.GetEnvironmentVariable(BaseUrlVariable);
                // Trailing slashes are dropped so that a base ending in "/" followed by
                // "/api/v1/..." doesn't give a double slash.
                return url?.TrimEnd('/');
            }
        }

        #region Session / account

        public async Task<ResponseResultGeneric<bool>> Login(string login, string password, string spaceName, CancellationToken ct)
        {
            // The empty session id keeps any stored session out of the login request; credentials
            // and the optional space name go in the JSON body.
            var res = await Send<LoginResponse>(HttpMethod.Post, "auth/login", new LoginRequest { Login = login, Password = password, SpaceName = spaceName }, ct, "");
            // A response without a session id counts as failure even with status 200. The status,
            // headers, message, code and show-to-user flag are copied so the caller sees the
            // server's reason.
            if (res.Result?.SessionId == null)
                return new ResponseResultGeneric<bool>(res.StatusCode, false, res.Headers, res.ErrorMessage, res.ErrorCode, res.ShowToUser);

            // A session is treated as guest when it was opened on a named space or the server
            // reports SessionType 1.
            bool guest = !string.IsNullOrEmpty(spaceName) || res.Result.SessionType == 1;
            // These preferences are shared state: NewRequest reads "session_id" for every later
            // call that passes no session of its own.
            Settings.Default.Set("session_id", res.Result.SessionId);
            Settings.Default.Set("user_email", login);
            Settings.Default.Set("space_name", res.Result.SpaceName);
            Settings.Default.Set("login_type", guest ? "guest" : "account");
            return new ResponseResultGeneric<bool>(res.StatusCode, true, res.Headers);
        }

        /// <summary>
        /// Also sent with an empty session id, so no stored session goes with the registration.
        /// </summary>
        public Task<ResponseResultGeneric<RegisterResponse>> RegisterUser(string email, string password, bool newsletter, string langCode, CancellationToken ct) =>
            Send<RegisterResponse>(HttpMethod.Post, "auth/register", new RegisterRequest { Email = email, Password = password, Newsletter = newsletter, LanguageCode = langCode }, ct, "");

        /// <summary>
        /// Checks the given session, not the stored one. A null id turns into "", which sends no
        /// header and escapes to an empty path segment.
        /// </summary>
        public Task<ResponseResultGeneric<SessionInfo>> GetSessionInfo(string sessionId, CancellationToken ct = default) =>
            Send<SessionInfo>(HttpMethod.Get, $"sessions/{Esc(sessionId)}", null, ct, sessionId ?? "");

        /// <summary>
        /// Uses the stored session; the space name and contact id go in the body.
        /// </summary>
        public Task<ResponseResultGeneric<BookmarkSessionResponse>> GetBookmarkSession(string spaceName, string contactId, CancellationToken ct) =>
            Send<BookmarkSessionResponse>(HttpMethod.Post, "sessions/bookmark", new BookmarkSessionRequest { SpaceName = spaceName, ContactId = contactId }, ct);

        public Task<ResponseResultGeneric<UserInfoResponse>> GetUserInfo(CancellationToken ct) => Send<UserInfoResponse>(HttpMethod.Get, "me", null, ct);

        public Task<ResponseResultGeneric<SubscriptionResponse>> GetSubscription(CancellationToken ct) => Send<SubscriptionResponse>(HttpMethod.Get, "me/subscription", null, ct);

        public Task<ResponseResultGeneric<StorageResponse>> GetStorage(CancellationToken ct) => Send<StorageResponse>(HttpMethod.Get, "me/storage", null, ct);

        public Task<ResponseResultGeneric<object>> RequestDeleteAccount(DeleteAccountRequest request, CancellationToken ct) =>
            Send<object>(HttpMethod.Post, "me/deletion", request, ct);

        #endregion

        #region Folders / albums

        /// <summary>
        /// A given SessionInfo replaces the stored session for this call; with null, the stored one
        /// is used. Example: parent null, sort 1, direction 0 gives
        /// "folders/root/folders?sort=name&amp;direction=ascending".
        /// </summary>
        public Task<ResponseResultGeneric<ListOf<FolderDetail>>> GetFolders(string parentFolderId, FoldersSorting sort, SortDirection direction, CancellationToken ct, SessionInfo session = null) =>
            Send<ListOf<FolderDetail>>(HttpMethod.Get, $"folders/{FolderKey(parentFolderId)}/folders?{Sorting(sort, direction)}", null, ct, session?.SessionId);

        /// <summary>
        /// The new folder's name goes in the body; the parent goes through FolderKey, so "-1" means
        /// root.
        /// </summary>
        public Task<ResponseResultGeneric<FolderDetail>> CreateFolder(string label, string parentFolderId, CancellationToken ct, SessionInfo session = null) =>
            Send<FolderDetail>(HttpMethod.Post, $"folders/{FolderKey(parentFolderId)}/folders", new CreateFolderRequest { Label = label }, ct, session?.SessionId);

        /// <summary>Deletes a folder with its sub-folders and albums, or the folder only (its content moves to its parent).</summary>
        public Task<ResponseResultGeneric<object>> DeleteFolder(string folderId, bool withContent, CancellationToken ct) =>
            Send<object>(HttpMethod.Delete, $"folders/{FolderKey(folderId)}?withContent={(withContent ? "true" : "false")}", null, ct);

        public Task<ResponseResultGeneric<FolderDetail>> GetFolderInfo(string folderId, CancellationToken ct) =>
            Send<FolderDetail>(HttpMethod.Get, $"folders/{FolderKey(folderId)}", null, ct);

        public Task<ResponseResultGeneric<ListOf<FolderDetail>>> GetFolderPath(string folderId, CancellationToken ct) =>
            Send<ListOf<FolderDetail>>(HttpMethod.Get, $"folders/{FolderKey(folderId)}/path", null, ct);

        /// <summary>Albums of a folder ("", null or "-1" = root), or the album holding fileId; limit -1 = all.</summary>
        public Task<ResponseResultGeneric<ListOf<AlbumDetail>>> GetLastAlbums(int limit, string folderId, string fileId, FoldersSorting sort, SortDirection direction, CancellationToken ct, SessionInfo session = null)
        {
            // A non-empty fileId wins and folderId is ignored: fileId "f1" gives "fileid=f1"
            // whatever the folder. Otherwise the filter is "folderid=root" or the escaped folder
            // id.
            string filter = string.IsNullOrEmpty(fileId) ? $"folderid={FolderKey(folderId)}" : $"fileid={Esc(fileId)}";
            // limit goes through unchanged, so -1 reaches the server as "limit=-1".
            return Send<ListOf<AlbumDetail>>(HttpMethod.Get, $"albums?{filter}&limit={limit}&{Sorting(sort, direction)}", null, ct, session?.SessionId);
        }

        /// <summary>
        /// The folder id in the body also goes through FolderKey, so an album at the root carries
        /// "root".
        /// </summary>
        public Task<ResponseResultGeneric<AlbumDetail>> CreateAlbum(string label, string folderId, CancellationToken ct, SessionInfo session = null) =>
            Send<AlbumDetail>(HttpMethod.Post, "albums", new CreateAlbumRequest { Label = label, Folderid = FolderKey(folderId) }, ct, session?.SessionId);

        /// <summary>
        /// Sends the AlbumUpdate object as the JSON body of a PUT, under the stored session.
        /// </summary>
        public Task<ResponseResultGeneric<AlbumDetail>> UpdateAlbum(string albumId, AlbumUpdate update, CancellationToken ct) =>
            Send<AlbumDetail>(HttpMethod.Put, $"albums/{Esc(albumId)}", update, ct);

        /// <summary>
        /// Same session rule as GetFolders: a given session overrides the stored one.
        /// </summary>
        public Task<ResponseResultGeneric<object>> DeleteAlbum(string albumId, CancellationToken ct, SessionInfo session = null) =>
            Send<object>(HttpMethod.Delete, $"albums/{Esc(albumId)}", null, ct, session?.SessionId);

        public Task<ResponseResultGeneric<AlbumDetail>> GetAlbumStats(string albumId, CancellationToken ct, SessionInfo session = null) =>
            Send<AlbumDetail>(HttpMethod.Get, $"albums/{Esc(albumId)}", null, ct, session?.SessionId);

        public Task<ResponseResultGeneric<string>> GetAlbumPath(string albumId, CancellationToken ct) =>
            Send<string>(HttpMethod.Get, $"albums/{Esc(albumId)}/path", null, ct);

        #endregion

        #region Files

        /// <summary>
        /// One page of at most PageSize files. offset counts the files skipped, so pages are
        /// fetched at 0, 100, 200 and so on.
        /// </summary>
        public Task<ResponseResultGeneric<ListOf<AlbumFile>>> GetAlbumFiles(string albumId, MediaSorting sort, SortDirection direction, int offset, CancellationToken ct, SessionInfo session = null) =>
            Send<ListOf<AlbumFile>>(HttpMethod.Get, $"albums/{Esc(albumId)}/files?offset={offset}&limit={PageSize}&{Sorting(sort, direction)}", null, ct, session?.SessionId);

        /// <summary>
        /// limit=-1 asks for every file in one response.
        /// </summary>
        public Task<ResponseResultGeneric<ListOf<AlbumFile>>> GetAllAlbumFiles(string albumId, MediaSorting sort, SortDirection direction, CancellationToken ct, SessionInfo session = null) =>
            Send<ListOf<AlbumFile>>(HttpMethod.Get, $"albums/{Esc(albumId)}/files?offset=0&limit=-1&{Sorting(sort, direction)}", null, ct, session?.SessionId);

        /// <summary>Copies a file of originAlbumId (seen through originSession, else the stored session) into destAlbumId of the stored session's space.</summary>
        public Task<ResponseResultGeneric<AddFileToAlbumResponse>> CopyFileToAlbum(string fileName, string fileId, string originAlbumId, string destAlbumId, CancellationToken ct, SessionInfo originSession = null) =>
            Send<AddFileToAlbumResponse>(HttpMethod.Post, $"albums/{Esc(destAlbumId)}/files/copy",
                new CopyFileToAlbumRequest { FileId = fileId, AlbumId = originAlbumId, Sessionid = originSession?.SessionId }, ct);

        public Task<ResponseResultGeneric<object>> DeleteFile(string albumId, string fileId, CancellationToken ct, SessionInfo session = null) =>
            Send<object>(HttpMethod.Delete, $"albums/{Esc(albumId)}/files/{Esc(fileId)}", null, ct, session?.SessionId);

        public Task<ResponseResultGeneric<AlbumFile>> GetFile(string fileId, CancellationToken ct) =>
            Send<AlbumFile>(HttpMethod.Get, $"files/{Esc(fileId)}", null, ct);

        /// <summary>All the files of the space, to find the ones deleted on the server.</summary>
        public Task<ResponseResultGeneric<GetFilesResponse>> GetFiles(CancellationToken ct = default) =>
            Send<GetFilesResponse>(HttpMethod.Get, "files", null, ct);

        /// <summary>Files already uploaded with one of these MD5 checksums, in albumId or (null) anywhere in the space.</summary>
        public Task<ResponseResultGeneric<CheckForMultipleFilesResponse>> GetUploadedFiles(List<string> checksums, string albumId, CancellationToken ct) =>
            Send<CheckForMultipleFilesResponse>(HttpMethod.Post, "files/checksums", new { checksums, albumid = albumId }, ct);

        /// <summary>
        /// The new caption goes in the body of a PUT.
        /// </summary>
        public Task<ResponseResultGeneric<AlbumFile>> ChangeCaption(string albumId, string fileId, string caption, CancellationToken ct) =>
            Send<AlbumFile>(HttpMethod.Put, $"albums/{Esc(albumId)}/files/{Esc(fileId)}/caption", new EditCaptionRequest { Caption = caption }, ct);

        /// <summary>
        /// Always the first page: offset is fixed at 0 and only the page length can change.
        /// </summary>
        public Task<ResponseResultGeneric<ListOf<Comment>>> GetFileComments(string albumId, string fileId, CancellationToken ct, SessionInfo session = null, int pageSize = PageSize) =>
            Send<ListOf<Comment>>(HttpMethod.Get, $"albums/{Esc(albumId)}/files/{Esc(fileId)}/comments?offset=0&limit={pageSize}", null, ct, session?.SessionId);

        public Task<ResponseResultGeneric<Comment>> AddFileComment(string albumId, string fileId, string text, CancellationToken ct, SessionInfo session = null) =>
            Send<Comment>(HttpMethod.Post, $"albums/{Esc(albumId)}/files/{Esc(fileId)}/comments", new Comment { Text = text }, ct, session?.SessionId);

        public Task<ResponseResultGeneric<object>> DeleteFileComment(string albumId, string fileId, string commentId, CancellationToken ct, SessionInfo session = null) =>
            Send<object>(HttpMethod.Delete, $"albums/{Esc(albumId)}/files/{Esc(fileId)}/comments/{Esc(commentId)}", null, ct, session?.SessionId);

        public Task<ResponseResultGeneric<ListOf<Tag>>> GetUserTags(CancellationToken ct = default, PageInfo page = null)
        {
            // Without a page, every tag is requested (limit -1); with one, its offset, size and
            // direction are used, sorted by name. Example: offset 20, size 10, direction 1 gives
            // "offset=20&limit=10&sort=name&direction=descending".
            string query = page == null ? "offset=0&limit=-1"
                : $"offset={page.Offset}&limit={page.Size}&sort=name&direction={Direction(page.SortDirection)}";
            return Send<ListOf<Tag>>(HttpMethod.Get, "tags?" + query, null, ct);
        }

        public Task<ResponseResultGeneric<Tag>> CreateUserTag(string label, CancellationToken ct) =>
            Send<Tag>(HttpMethod.Post, "tags", new Tag { Label = label }, ct);

        public Task<ResponseResultGeneric<ListOf<FileTag>>> GetFileTags(string albumId, string fileId, CancellationToken ct = default) =>
            Send<ListOf<FileTag>>(HttpMethod.Get, $"albums/{Esc(albumId)}/files/{Esc(fileId)}/tags", null, ct);

        /// <summary>
        /// PUT with no body: the tag and file ids in the path are the whole request.
        /// </summary>
        public Task<ResponseResultGeneric<FileTag>> AddTagToFile(string albumId, string fileId, string tagId, CancellationToken ct) =>
            Send<FileTag>(HttpMethod.Put, $"albums/{Esc(albumId)}/files/{Esc(fileId)}/tags/{Esc(tagId)}", null, ct);

        public Task<ResponseResultGeneric<object>> RemoveTagFromFile(string albumId, string fileId, string tagId, CancellationToken ct) =>
            Send<object>(HttpMethod.Delete, $"albums/{Esc(albumId)}/files/{Esc(fileId)}/tags/{Esc(tagId)}", null, ct);

        public Task<ResponseResultGeneric<Sound>> GetSound(string soundId, CancellationToken ct) =>
            Send<Sound>(HttpMethod.Get, $"sounds/{Esc(soundId)}", null, ct);

        #endregion

        #region Transfers

        /// <summary>Opens an upload into albumId; a Duplicate result means the album already holds this file.</summary>
        public async Task<ResponseResultGeneric<InitUploadResponse>> InitUpload(string folderId, string albumId, string fileName, long fileSize, CancellationToken ct, string sessionId = null)
        {
            // Everything goes in the query string. A null sessionId means the stored session, and
            // size is the byte count UploadFile later sends.
            var res = await Send<InitUploadResponse>(HttpMethod.Post,
                $"uploads?folderid={FolderKey(folderId)}&albumid={Esc(albumId)}&filename={Esc(fileName)}&size={fileSize}", null, ct, sessionId);
            // Only an answer with an upload id is parked; a second InitUpload for the same
            // session, name and size replaces the first entry.
            if (res.Result?.Uploadid != null)
                _initUploads[UploadKey(sessionId, fileName, fileSize)] = res.Result;
            return res;
        }

        /// <summary>Sends the file in chunks (Content-Range) to the upload opened by InitUpload and checks the MD5 the server computed.</summary>
        public async Task<ResponseResultGeneric<UploadResponse>> UploadFile(TransferItemExt upload, Action<bool> progress, CancellationToken ct)
        {
            // The key must rebuild exactly what InitUpload received: upload.SessionId, FileName
            // and FileSize, e.g. "|IMG_1.jpg|2048" when both session ids are null. The entry is
            // removed on use; without one, an UploadId and UploadUrl already on the item are used.
            if (_initUploads.TryRemove(UploadKey(upload.SessionId, upload.FileName, upload.FileSize), out var init))
            {
                upload.UploadId = init.Uploadid;
                upload.UploadUrl = init.UploadUrl;
            }
            // With no upload URL at all, the answer is BadRequest before any network call.
            if (string.IsNullOrEmpty(upload.UploadUrl))
                return new ResponseResultGeneric<UploadResponse>(HttpStatusCode.BadRequest, errorMessage: "No upload opened for this file (InitUpload)");
            try
            {
                using Stream source = File.Exists(upload.FilePath) ? File.OpenRead(upload.FilePath) : await upload.MediaLoader.GetImageStream(true);
                // MD5 over exactly the bytes sent, compared below with the server's checksum.
                using var md5 = IncrementalHash.CreateHash(HashAlgorithmName.MD5);
                long total = upload.FileSize, sent = 0;
                // The buffer is the smaller of one chunk and the file size, at least 1 byte: a
                // 2,048-byte file gets a 2,048-byte buffer, a 5,000,000-byte file a 1,048,576-byte
                // one.
                byte[] buffer = new byte[(int)Math.Min(ChunkSize, Math.Max(total, 1))];
                ResponseResultGeneric<UploadResponse> res;
                do
                {
                    int n = 0, read;
                    // The last chunk is cut to the bytes still announced, so nothing past FileSize
                    // is sent even from a longer stream.
                    int wanted = (int)Math.Min(buffer.Length, total - sent);
                    // ReadAsync may return fewer bytes than asked, so reading repeats until the
                    // chunk is full or the stream ends.
                    while (n < wanted && (read = await source.ReadAsync(buffer.AsMemory(n, wanted - n), ct)) > 0)
                        n += read;
                    // An empty read means the stream ended before the announced size was reached.
                    if (n == 0)
                        return new ResponseResultGeneric<UploadResponse>(HttpStatusCode.BadRequest, errorMessage: "The file is shorter than its announced size");
                    md5.AppendData(buffer, 0, n);
                    var content = new ByteArrayContent(buffer, 0, n);
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                    // Bytes are numbered from 0 and the end is inclusive: the second chunk of a
                    // 2,500,000-byte file is "bytes 1048576-2097151/2500000".
                    content.Headers.ContentRange = new ContentRangeHeaderValue(sent, sent + n - 1, total);
                    // UploadUrl starts with "http", so Send uses it as is, and the chunk content
                    // replaces any JSON body.
                    res = await Send<UploadResponse>(HttpMethod.Put, upload.UploadUrl, null, ct, upload.SessionId, content);
                    // Any non-200 answer or empty body stops the upload and is returned as the
                    // server gave it; the progress reached so far stays on the item.
                    if (res.StatusCode != HttpStatusCode.OK || res.Result == null)
                        return res;
                    sent += n;
                    // Progress is a fraction: after the first chunk of a 2,500,000-byte file it is
                    // 1048576 / 2500000 ≈ 0.42. The progress callback gets true only once the last
                    // chunk is accepted.
                    res.Result.UploadedBytes = sent;
                    upload.TransferedSize = sent;
                    upload.Progress = (double)sent / total;
                    progress?.Invoke(sent >= total);
                } while (sent < total);

                // Lower-case hex; the comparison below ignores case anyway.
                string checksum = Convert.ToHexString(md5.GetHashAndReset()).ToLowerInvariant();
                // Skipped for a duplicate. Otherwise a differing server checksum turns the last
                // 200 into 422 with internal code 649, keeping the server's result.
                if (!res.Result.Duplicate && !string.Equals(res.Result.Checksum, checksum, StringComparison.OrdinalIgnoreCase))
                    return new ResponseResultGeneric<UploadResponse>(HttpStatusCode.UnprocessableEntity, res.Result, res.Headers, "Checksum mismatch after upload", 649);
                return res;
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // Cancellation through the caller's token is reported as status 0 and not logged.
                return new ResponseResultGeneric<UploadResponse>(0, errorMessage: "Cancelled");
            }
            catch (Exception e)
            {
                // Other failures, file or network, are logged and reported as ServiceUnavailable
                // with the exception message.
                _analytics?.LogException("MobileRestClient.UploadFile", e);
                return new ResponseResultGeneric<UploadResponse>(HttpStatusCode.ServiceUnavailable, errorMessage: e.Message);
            }
        }

        /// <summary>
        /// Attaches an uploaded file to an album: the id is sent as UploadId with Synchronous set,
        /// and bucket and cdn go in the query.
        /// </summary>
        public Task<ResponseResultGeneric<AddFileToAlbumResponse>> SaveToAlbum(string albumId, string fileId, string bucket, string cdn, CancellationToken ct, string sessionId = null) =>
            Send<AddFileToAlbumResponse>(HttpMethod.Post, $"albums/{Esc(albumId)}/files?bucket={Esc(bucket)}&cdn={Esc(cdn)}",
                new AddFileToAlbumRequest { UploadId = fileId, Synchronous = true }, ct, sessionId);

        /// <summary>Downloads the original of download.RemoteId to filePath, updating TransferedSize, and checks its MD5.</summary>
        public async Task<ResponseResultGeneric<string>> DownloadWithProgress(TransferItemExt download, string filePath, Action progress, CancellationToken ct)
        {
            // Data goes to a side file and replaces filePath only after the checksum step, so
            // filePath never holds a partial download.
            string part = filePath + ".part";
            try
            {
                // A DownloadUrl on the item wins; otherwise the original is requested from the API
                // by RemoteId.
                string url = !string.IsNullOrEmpty(download.DownloadUrl) ? download.DownloadUrl : $"{BaseUrl}/api/v1/files/{Esc(download.RemoteId)}/content?size=original";
                // Built directly rather than through Send, so the body can be streamed instead of
                // read into one string; the session rules are those of NewRequest.
                using var request = NewRequest(HttpMethod.Get, url, download.SessionId);
                // ResponseHeadersRead returns as soon as the headers arrive, leaving the body on
                // the network stream.
                using var response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct);
                // Error answers are mapped by Failure, as in Send.
                if (!response.IsSuccessStatusCode)
                    return Failure<string>(response.StatusCode, await response.Content.ReadAsStringAsync(ct), response.Headers);
                // An unknown size (0 or less) is taken from Content-Length when the server gives
                // one.
                if (download.FileSize <= 0 && response.Content.Headers.ContentLength > 0)
                    download.FileSize = response.Content.Headers.ContentLength.Value;

                using var md5 = IncrementalHash.CreateHash(HashAlgorithmName.MD5);
                // Reset so progress counts this attempt only.
                download.TransferedSize = 0;
                await using (var source = await response.Content.ReadAsStreamAsync(ct))
                await using (var target = File.Create(part))
                {
                    byte[] buffer = new byte[81920];
                    int n;
                    // Each block is written, hashed and counted in the same pass; progress fires
                    // once per block of up to 81,920 bytes.
                    while ((n = await source.ReadAsync(buffer, ct)) > 0)
                    {
                        await target.WriteAsync(buffer.AsMemory(0, n), ct);
                        md5.AppendData(buffer, 0, n);
                        download.TransferedSize += n;
                        progress?.Invoke();
                    }
                }
                string checksum = Convert.ToHexString(md5.GetHashAndReset()).ToLowerInvariant();
                // The expected MD5 is the X-Checksum-MD5 header if present, else the checksum
                // stored on the item; with neither, no check is made.
                response.Headers.TryGetValues("X-Checksum-MD5", out var sent);
                string expected = System.Linq.Enumerable.FirstOrDefault(sent ?? Array.Empty<string>()) ?? download.Checksum;
                if (!string.IsNullOrEmpty(expected) && !string.Equals(expected, checksum, StringComparison.OrdinalIgnoreCase))
                {
                    // A mismatching file is deleted and reported as 422 with code 649, as for
                    // uploads.
                    File.Delete(part);
                    return new ResponseResultGeneric<string>(HttpStatusCode.UnprocessableEntity, null, response.Headers, "Checksum mismatch after download", 649);
                }
                // Overwrites any existing file at filePath.
                File.Move(part, filePath, true);
                return new ResponseResultGeneric<string>(HttpStatusCode.OK, filePath, response.Headers);
            }
            catch (Exception e)
            {
                // Any failure, cancellation included, removes the side file.
                if (File.Exists(part))
                    File.Delete(part);
                // Only the caller's own cancellation gives status 0; everything else is logged and
                // reported as ServiceUnavailable.
                if (e is OperationCanceledException && ct.IsCancellationRequested)
                    return new ResponseResultGeneric<string>(0, errorMessage: "Cancelled");
                _analytics?.LogException("MobileRestClient.DownloadWithProgress", e);
                return new ResponseResultGeneric<string>(HttpStatusCode.ServiceUnavailable, errorMessage: e.Message);
            }
        }

        #endregion

        #region Contacts / groups / networks

        public Task<ResponseResultGeneric<ListOf<Contact>>> GetContacts(CancellationToken ct = default) => Send<ListOf<Contact>>(HttpMethod.Get, "contacts", null, ct);

        /// <summary>
        /// onlyUserPass goes in the query as "true" or "false"; the contact object is the body.
        /// </summary>
        public Task<ResponseResultGeneric<Contact>> CreateContact(Contact contact, CancellationToken ct, bool onlyUserPass = false) =>
            Send<Contact>(HttpMethod.Post, $"contacts?onlyUserPass={(onlyUserPass ? "true" : "false")}", contact, ct);

        /// <summary>
        /// The contact id in the path comes from the object itself, which is also the body.
        /// </summary>
        public Task<ResponseResultGeneric<Contact>> UpdateContact(Contact contact, CancellationToken ct, bool onlyUserPass = false) =>
            Send<Contact>(HttpMethod.Put, $"contacts/{Esc(contact.Contactid)}?onlyUserPass={(onlyUserPass ? "true" : "false")}", contact, ct);

        public Task<ResponseResultGeneric<object>> DeleteContact(string contactId, CancellationToken ct) =>
            Send<object>(HttpMethod.Delete, $"contacts/{Esc(contactId)}", null, ct);

        public Task<ResponseResultGeneric<ListOf<ContactGroup>>> GetContactGroups(CancellationToken ct) => Send<ListOf<ContactGroup>>(HttpMethod.Get, "groups", null, ct);

        public Task<ResponseResultGeneric<ContactGroup>> CreateContactGroup(ContactGroup group, CancellationToken ct) =>
            Send<ContactGroup>(HttpMethod.Post, "groups", group, ct);

        public Task<ResponseResultGeneric<ContactGroup>> UpdateContactGroup(ContactGroup group, CancellationToken ct) =>
            Send<ContactGroup>(HttpMethod.Put, $"groups/{Esc(group.GroupId)}", group, ct);

        public Task<ResponseResultGeneric<object>> DeleteContactGroup(string groupId, CancellationToken ct) =>
            Send<object>(HttpMethod.Delete, $"groups/{Esc(groupId)}", null, ct);

        public Task<ResponseResultGeneric<ListOf<Contact>>> GetContactsForGroup(string groupId, CancellationToken ct) =>
            Send<ListOf<Contact>>(HttpMethod.Get, $"groups/{Esc(groupId)}/contacts", null, ct);

        /// <summary>
        /// PUT with no body: the link is expressed by the two ids in the path.
        /// </summary>
        public Task<ResponseResultGeneric<AddContactToGroupResponse>> AddContactToGroup(string contactId, string groupId, CancellationToken ct) =>
            Send<AddContactToGroupResponse>(HttpMethod.Put, $"groups/{Esc(groupId)}/contacts/{Esc(contactId)}", null, ct);

        public Task<ResponseResultGeneric<object>> RemoveContactFromGroup(string contactId, string groupId, CancellationToken ct) =>
            Send<object>(HttpMethod.Delete, $"groups/{Esc(groupId)}/contacts/{Esc(contactId)}", null, ct);

        /// <summary>The other spaces shared with this account (bookmarks).</summary>
        public Task<ResponseResultGeneric<ListOf<Network>>> GetNetworks(CancellationToken ct) => Send<ListOf<Network>>(HttpMethod.Get, "networks", null, ct);

        /// <summary>
        /// enabled becomes Status 1 and disabled 0, for the space and contact in the path.
        /// </summary>
        public Task<ResponseResultGeneric<object>> UpdateNetwork(string contactId, string spaceName, bool enabled, CancellationToken ct) =>
            Send<object>(HttpMethod.Put, $"networks/{Esc(spaceName)}/{Esc(contactId)}", new UpdateNetworkRequest { Status = enabled ? 1 : 0 }, ct);

        /// <summary>The "Contact us" form, sent to the support team.</summary>
        public Task<ResponseResultGeneric<object>> SendContactUs(string subject, string message, CancellationToken ct = default) =>
            Send<object>(HttpMethod.Post, "support/messages", new SendEmailRequest { Subject = subject, Message = message }, ct);

        /// <summary>
        /// copy goes in the body next to subject and message.
        /// </summary>
        public Task<ResponseResultGeneric<object>> SendMessageToContact(string contactId, string subject, string message, bool copy, CancellationToken ct = default) =>
            Send<object>(HttpMethod.Post, $"contacts/{Esc(contactId)}/messages", new SendEmailRequest { Subject = subject, Message = message, Copy = copy }, ct);

        public Task<ResponseResultGeneric<object>> SendMessageToContactGroup(string groupId, string subject, string message, bool copy, CancellationToken ct = default) =>
            Send<object>(HttpMethod.Post, $"groups/{Esc(groupId)}/messages", new SendEmailRequest { Subject = subject, Message = message, Copy = copy }, ct);

        #endregion

        #region Sharing

        public Task<ResponseResultGeneric<ListOf<Contact>>> GetContactsForAlbum(string albumId, CancellationToken ct) =>
            Send<ListOf<Contact>>(HttpMethod.Get, $"albums/{Esc(albumId)}/contacts", null, ct);

        public Task<ResponseResultGeneric<ListOf<Contact>>> GetContactsForFolder(string folderId, CancellationToken ct) =>
            Send<ListOf<Contact>>(HttpMethod.Get, $"folders/{Esc(folderId)}/contacts", null, ct);

        public Task<ResponseResultGeneric<ListOf<ContactGroup>>> GetContactGroupsForAlbum(string albumId, CancellationToken ct) =>
            Send<ListOf<ContactGroup>>(HttpMethod.Get, $"albums/{Esc(albumId)}/groups", null, ct);

        public Task<ResponseResultGeneric<ListOf<ContactGroup>>> GetContactGroupsForFolder(string folderId, CancellationToken ct) =>
            Send<ListOf<ContactGroup>>(HttpMethod.Get, $"folders/{Esc(folderId)}/groups", null, ct);

        /// <summary>Shares with rights; with a subject or message the contact gets an invitation holding the space, user and password.</summary>
        public Task<ResponseResultGeneric<ShareToContactResponse>> ShareAlbumToContact(string albumId, string contactId, bool allowDownload, bool allowUpload, bool allowPrint, bool allowComments,
            string subject = null, string message = null, bool copy = false, CancellationToken ct = default) =>
            Send<ShareToContactResponse>(HttpMethod.Put, $"albums/{Esc(albumId)}/contacts/{Esc(contactId)}", ShareRequest(allowDownload, allowUpload, allowPrint, allowComments, subject, message, copy), ct);

        public Task<ResponseResultGeneric<ShareToContactResponse>> ShareFolderToContact(string folderId, string contactId, bool allowDownload, bool allowUpload, bool allowPrint, bool allowComments,
            string subject = null, string message = null, bool copy = false, CancellationToken ct = default) =>
            Send<ShareToContactResponse>(HttpMethod.Put, $"folders/{Esc(folderId)}/contacts/{Esc(contactId)}", ShareRequest(allowDownload, allowUpload, allowPrint, allowComments, subject, message, copy), ct);

        public Task<ResponseResultGeneric<ShareToContactGroupResponse>> ShareAlbumToContactGroup(string albumId, string groupId, bool allowDownload, bool allowUpload, bool allowPrint, bool allowComments,
            string subject = null, string message = null, bool copy = false, CancellationToken ct = default) =>
            Send<ShareToContactGroupResponse>(HttpMethod.Put, $"albums/{Esc(albumId)}/groups/{Esc(groupId)}", ShareRequest(allowDownload, allowUpload, allowPrint, allowComments, subject, message, copy), ct);

        public Task<ResponseResultGeneric<ShareToContactGroupResponse>> ShareFolderToContactGroup(string folderId, string groupId, bool allowDownload, bool allowUpload, bool allowPrint, bool allowComments,
            string subject = null, string message = null, bool copy = false, CancellationToken ct = default) =>
            Send<ShareToContactGroupResponse>(HttpMethod.Put, $"folders/{Esc(folderId)}/groups/{Esc(groupId)}", ShareRequest(allowDownload, allowUpload, allowPrint, allowComments, subject, message, copy), ct);

        public Task<ResponseResultGeneric<object>> RemoveContactFromAlbum(string contactId, string albumId, CancellationToken ct) =>
            Send<object>(HttpMethod.Delete, $"albums/{Esc(albumId)}/contacts/{Esc(contactId)}", null, ct);

        public Task<ResponseResultGeneric<object>> RemoveContactGroupFromAlbum(string groupId, string albumId, CancellationToken ct) =>
            Send<object>(HttpMethod.Delete, $"albums/{Esc(albumId)}/groups/{Esc(groupId)}", null, ct);

        public Task<ResponseResultGeneric<object>> RemoveContactFromFolder(string contactId, string folderId, CancellationToken ct) =>
            Send<object>(HttpMethod.Delete, $"folders/{Esc(folderId)}/contacts/{Esc(contactId)}", null, ct);

        public Task<ResponseResultGeneric<object>> RemoveContactGroupFromFolder(string groupId, string folderId, CancellationToken ct) =>
            Send<object>(HttpMethod.Delete, $"folders/{Esc(folderId)}/groups/{Esc(groupId)}", null, ct);

        /// <summary>
        /// One body for all four share calls. print maps to AllowPrintOrder, and subject, message
        /// and copy stay null or false unless given.
        /// </summary>
        private static ShareToContactRequest ShareRequest(bool download, bool upload, bool print, bool comments, string subject, string message, bool copy) => new ShareToContactRequest
        {
            AllowDownload = download, AllowUpload = upload, AllowPrintOrder = print, AllowComments = comments, Subject = subject, Message = message, Copy = copy
        };

        #endregion

        #region HTTP

        /// <summary>
        /// Null becomes "", so a null id gives an empty segment, e.g. "albums//files".
        /// </summary>
        private static string Esc(string value) => Uri.EscapeDataString(value ?? "");

        /// <summary>The root folder is spelled "", null or "-1" by the callers.</summary>
        private static string FolderKey(string folderId) => string.IsNullOrEmpty(folderId) || folderId == "-1" ? "root" : Esc(folderId);

        /// <summary>
        /// Example: session "s1", file "a.jpg" and 2048 bytes give "s1|a.jpg|2048".
        /// </summary>
        private static string UploadKey(string sessionId, string fileName, long size) => $"{sessionId}|{fileName}|{size}";

        /// <summary>
        /// Only the value 1 means descending; every other value is ascending.
        /// </summary>
        private static string Direction(SortDirection direction) => (int)direction == 1 ? "descending" : "ascending";

        /// <summary>
        /// Example: sort 2 with direction 1 gives "sort=date&amp;direction=descending"; any sort
        /// value other than 1 or 2 is custom.
        /// </summary>
        private static string Sorting(FoldersSorting sort, SortDirection direction) =>
            $"sort={(int)sort switch { 1 => "name", 2 => "date", _ => "custom" }}&direction={Direction(direction)}";

        /// <summary>
        /// Same scheme, with shooting date as 2 and date as 3; values other than 1 to 3 are custom.
        /// </summary>
        private static string Sorting(MediaSorting sort, SortDirection direction) =>
            $"sort={(int)sort switch { 1 => "name", 2 => "shootingdate", 3 => "date", _ => "custom" }}&direction={Direction(direction)}";

        /// <summary>A request carrying sessionId, or the stored session when sessionId is null ("" = none).</summary>
        private static HttpRequestMessage NewRequest(HttpMethod method, string url, string sessionId)
        {
            var request = new HttpRequestMessage(method, url);
            // null falls back to the stored session; "" is kept, so no header is added.
            string session = sessionId ?? Settings.Default.Get("session_id", "");
            if (!string.IsNullOrEmpty(session))
                request.Headers.Add(SessionHeader, session);
            return request;
        }

        private async Task<ResponseResultGeneric<T>> Send<T>(HttpMethod method, string path, object body, CancellationToken ct, string sessionId = null,
            HttpContent content = null, [CallerMemberName] string caller = null)
        {
            try
            {
                // Read once per call, so one request sees one address.
                string baseUrl = BaseUrl;
                // Without an address, only absolute URLs such as upload URLs can still be sent.
                if (string.IsNullOrEmpty(baseUrl) && !path.StartsWith("http"))
                    return new ResponseResultGeneric<T>(HttpStatusCode.ServiceUnavailable, errorMessage: $"No server address: set the '{BaseUrlKey}' preference or {BaseUrlVariable}");
                using var request = NewRequest(method, path.StartsWith("http") ? path : $"{baseUrl}/api/v1/{path}", sessionId);
                // Ready-made content wins over body; a null body sends no content.
                request.Content = content ?? (body == null ? null : new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
                // The default completion option buffers the whole response before returning.
                using var response = await _http.SendAsync(request, ct);
                // Read before the status check so Failure can parse an error body.
                string text = await response.Content.ReadAsStringAsync(ct);
                if (!response.IsSuccessStatusCode)
                    return Failure<T>(response.StatusCode, text, response.Headers);
                // An empty or whitespace body gives default(T), null for classes, with the success
                // status kept, as for a DELETE with nothing to return.
                T result = string.IsNullOrWhiteSpace(text) ? default : JsonConvert.DeserializeObject<T>(text);
                return new ResponseResultGeneric<T>(response.StatusCode, result, response.Headers);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                return new ResponseResultGeneric<T>(0, errorMessage: "Cancelled");
            }
            catch (Exception e)
            {
                // CallerMemberName names the public method that called Send, e.g.
                // "MobileRestClient.GetFolders".
                _analytics?.LogException($"MobileRestClient.{caller}", e);
                return new ResponseResultGeneric<T>(HttpStatusCode.ServiceUnavailable, errorMessage: e.Message);
            }
        }

        /// <summary>Maps the server's error body (ReponseError) onto the result the callers read.</summary>
        private static ResponseResultGeneric<T> Failure<T>(HttpStatusCode status, string text, HttpResponseHeaders headers)
        {
            ErrorContent error = null;
            // A body that isn't JSON leaves error null instead of throwing.
            try
            {
                error = JsonConvert.DeserializeObject<ReponseError>(text)?.Error;
            }
            catch (JsonException)
            {
            }
            // Without a parsed error, the raw body is the message, or the status name such as
            // "NotFound" when the body is blank.
            if (error == null)
                return new ResponseResultGeneric<T>(status, default, headers, string.IsNullOrWhiteSpace(text) ? status.ToString() : text);
            // The end-user message is preferred, and only its presence sets the show-to-user flag;
            // otherwise the internal message is used.
            return new ResponseResultGeneric<T>(status, default, headers, error.EndUserMessage ?? error.InternalMessage, error.InternalCode, error.EndUserMessage != null);
        }

        #endregion
    }
}
