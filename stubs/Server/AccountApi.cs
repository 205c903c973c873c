// Stands in for the Lorvevo backend: accounts, log-in (owner or invited guest), sessions, bookmarks, subscription, deletion.
using Lorvevo.Models.Auth;
using Lorvevo.Models.Rest;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Lorvevo.Server;

public partial class Api
{
    static bool Same(string a, string b) => a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    static bool IsEmail(string s) => !string.IsNullOrEmpty(s) && System.Net.Mail.MailAddress.TryCreate(s, out var m) && m.Address == s;

    static readonly byte[] Placeholder = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

    void MapAccount(WebApplication app)
    {
        Route(app, "POST", "auth/register", c =>
        {
            var req = c.Json<RegisterRequest>();
            if (!IsEmail(req.Email) || (req.Password ?? "").Length < 6) throw Err(400, 83, "valid e-mail and a password of 6+ characters required");
            if (Db.Users.Any(u => Same(u.Email, req.Email))) throw Err(409, 662, "an account exists for this e-mail");
            string stem = new string(req.Email.Split('@')[0].ToLowerInvariant().Where(char.IsLetterOrDigit).ToArray());
            if (stem.Length == 0) stem = "space";
            string space = stem;
            for (int i = 2; Db.Users.Any(u => Same(u.SpaceName, space)); i++) space = stem + i;
            var (hash, salt) = Store.HashPassword(req.Password);
            var user = new UserRec
            {
                Id = Store.NewId(), Email = req.Email, Hash = hash, Salt = salt, SpaceName = space,
                LangCode = req.LanguageCode, Newsletter = req.Newsletter, Created = Store.Now()
            };
            Db.Users.Add(user);
            S.Save();
            S.Send("noreply@lorvevo", user.Email, "Welcome to Lorvevo", $"Your space {space} is ready.", "welcome");
            var info = ToUserInfo(c, user);
            return Json(new RegisterResponse
            {
                UserId = user.Id, Email = user.Email, SpaceName = space, LangCode = user.LangCode, Newsletter = user.Newsletter,
                DateCreated = user.Created, Covers = info.Covers, PrivateURL = info.PrivateURL
            }, 201);
        }, anonymous: true);

        Route(app, "POST", "auth/login", c =>
        {
            var req = c.Json<LoginRequest>();
            if (string.IsNullOrEmpty(req.Login) || string.IsNullOrEmpty(req.Password)) throw Err(400, 81, "login and password required");
            UserRec owner;
            ContactRec guest = null;
            if (string.IsNullOrEmpty(req.SpaceName))
            {
                owner = Db.Users.FirstOrDefault(u => Same(u.Email, req.Login));
                if (owner == null || !Store.CheckPassword(owner, req.Password)) throw Err(401, 82, "wrong login or password");
                owner.LastVisit = Store.Now();
            }
            else
            {
                owner = Db.Users.FirstOrDefault(u => Same(u.SpaceName, req.SpaceName)) ?? throw Err(401, 661, "unknown space");
                guest = Db.Contacts.FirstOrDefault(x => x.UserId == owner.Id && (Same(x.Login, req.Login) || Same(x.Email, req.Login))
                                                        && Store.SameText(x.Password, req.Password))
                        ?? throw Err(401, 82, "wrong login or password");
                if (!SharesOf(guest).Any()) throw Err(403, 663, "nothing is shared with this contact");
                guest.LastVisit = Store.Now();
            }
            var s = NewSession(owner, guest);
            S.Save();
            return Json(new LoginResponse { SessionId = s.Id, SessionType = guest == null ? 0 : 1, SpaceName = owner.SpaceName, Admin = guest == null ? 1 : 0 });
        }, anonymous: true);

        Route(app, "GET", "sessions/{sid}", c =>
        {
            if (c.Session.Id != c.R("sid")) throw Forbidden();
            var shares = c.IsGuest ? SharesOf(c.Guest).ToList() : null;
            bool Any(Func<ShareRec, bool> p) => shares == null || shares.Any(p);
            return Json(new SessionInfo
            {
                SessionId = c.Session.Id, SessionType = c.IsGuest ? 1 : 0, SpaceName = c.Owner.SpaceName, Admin = c.IsGuest ? 0 : 1,
                User = ToUserInfo(c, c.Owner),
                AccessRules = new ActorAccessRules
                {
                    AllowCreateFolder = Any(s => s.Kind == "folder" && s.Upload), AllowCreateAlbum = Any(s => s.Kind == "folder" && s.Upload),
                    AllowCreateKeyword = !c.IsGuest, AllowCreateComment = Any(s => s.Comments), AllowDownloadOriginal = Any(s => s.Download),
                    AllowShowSpaceAndAlbumBeforeAllowingSync = !c.IsGuest
                }
            });
        });

        Route(app, "POST", "sessions/bookmark", c =>
        {
            OwnerOnly(c);
            var req = c.Json<BookmarkSessionRequest>();
            var owner = Db.Users.FirstOrDefault(u => Same(u.SpaceName, req.SpaceName)) ?? throw NotFound(661);
            var contact = Db.Contacts.FirstOrDefault(x => x.Id == req.ContactId && x.UserId == owner.Id && Same(x.Email, c.Owner.Email) && x.NetworkStatus != 0);
            if (contact == null || !SharesOf(contact).Any()) throw Forbidden();
            var s = NewSession(owner, contact);
            S.Save();
            return Json(new BookmarkSessionResponse { SessionId = s.Id, SessionType = 1, SpaceName = owner.SpaceName, Admin = 0 }, 201);
        });

        Route(app, "GET", "me", c => Json(ToUserInfo(c, c.Owner)));

        Route(app, "GET", "me/subscription", c =>
        {
            OwnerOnly(c);
            return Json(new SubscriptionResponse { DiskSpace = DiskSpaceMb, StorageType = StorageType.FixedSpace, SubscriptionType = SubscriptionType.Free });
        });

        Route(app, "GET", "me/storage", c =>
        {
            OwnerOnly(c);
            return Json(new StorageResponse { TotalSpaceUsed = SpaceUsed(c.Owner.Id) });
        });

        Route(app, "POST", "support/messages", c =>
        {
            var req = c.Json<SendEmailRequest>();
            S.Send(c.Owner.Email, "support@lorvevo", req.Subject, req.Message, "support");
            return Json(new { }, 201);
        });

        Route(app, "POST", "me/deletion", c =>
        {
            OwnerOnly(c);
            var req = c.Json<DeleteAccountRequest>();
            if (!Store.CheckPassword(c.Owner, req.Password)) throw Err(403, 102, "wrong password");
            DeleteAccount(c.Owner);
            if (req.SendConfirmationEmail) S.Send("noreply@lorvevo", c.Owner.Email, "Account deleted", $"Your space {c.Owner.SpaceName} and its content were deleted.", "deletion");
            S.Save();
            return Json(new { });
        });

        Route(app, "GET", "spaces/{space}/cover", c =>
        {
            var owner = Db.Users.FirstOrDefault(u => Same(u.SpaceName, c.R("space"))) ?? throw NotFound(661);
            var last = Db.Files.Where(f => f.UserId == owner.Id && f.AlbumId != null && f.Type == "image").OrderByDescending(f => f.Created).FirstOrDefault();
            return last == null ? Results.Bytes(Placeholder, "image/png") : Results.File(BlobPath(last.Checksum), last.Mime);
        }, anonymous: true);

        Route(app, "GET", "spaces/{space}/avatar", c => Results.Bytes(Placeholder, "image/png"), anonymous: true);
        Route(app, "GET", "placeholder.png", c => Results.Bytes(Placeholder, "image/png"), anonymous: true);
    }

    void DeleteAccount(UserRec u)
    {
        var files = Db.Files.Where(f => f.UserId == u.Id).ToList();
        var fileIds = files.Select(f => f.Id).ToHashSet();
        var contactIds = Db.Contacts.Where(x => x.UserId == u.Id).Select(x => x.Id).ToHashSet();
        var groupIds = Db.Groups.Where(x => x.UserId == u.Id).Select(x => x.Id).ToHashSet();
        var targets = Db.Folders.Where(f => f.UserId == u.Id).Select(f => f.Id).Concat(Db.Albums.Where(a => a.UserId == u.Id).Select(a => a.Id)).ToHashSet();
        Db.Files.RemoveAll(f => f.UserId == u.Id);
        Db.Comments.RemoveAll(x => fileIds.Contains(x.FileId) || x.UserId == u.Id);
        Db.Albums.RemoveAll(a => a.UserId == u.Id);
        Db.Folders.RemoveAll(f => f.UserId == u.Id);
        Db.Tags.RemoveAll(t => t.UserId == u.Id);
        Db.Shares.RemoveAll(s => targets.Contains(s.TargetId) || contactIds.Contains(s.ContactId ?? "") || groupIds.Contains(s.GroupId ?? ""));
        Db.Contacts.RemoveAll(x => x.UserId == u.Id);
        Db.Groups.RemoveAll(x => x.UserId == u.Id);
        Db.Sessions.RemoveAll(s => s.UserId == u.Id);
        foreach (var up in Db.Uploads.Where(x => x.UserId == u.Id)) File.Delete(Path.Combine(S.Parts, up.Id));
        Db.Uploads.RemoveAll(x => x.UserId == u.Id);
        Db.Users.Remove(u);
        foreach (var sum in files.Select(f => f.Checksum).Distinct()) DropBlobIfUnused(sum);
    }

    string BlobPath(string checksum) => Path.Combine(S.Blobs, checksum);

    void DropBlobIfUnused(string checksum)
    {
        if (checksum != null && !Db.Files.Any(f => f.Checksum == checksum)) File.Delete(BlobPath(checksum));
    }
}
