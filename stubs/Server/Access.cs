// Stands in for the Lorvevo backend: who may see or change what (owner, or guest through shares) and the 001 models answered.
using Lorvevo.Models.Rest;

namespace Lorvevo.Server;

public partial class Api
{
    public sealed class Rights { public bool Download, Upload, Print, Comments, Owner; }
    static readonly Rights Full = new() { Download = true, Upload = true, Print = true, Comments = true, Owner = true };

    IEnumerable<ShareRec> SharesOf(ContactRec guest)
    {
        var groups = Db.Groups.Where(g => g.ContactIds.Contains(guest.Id)).Select(g => g.Id).ToHashSet();
        return Db.Shares.Where(s => s.ContactId == guest.Id || (s.GroupId != null && groups.Contains(s.GroupId)));
    }

    static Rights Union(IEnumerable<ShareRec> shares)
    {
        Rights r = null;
        foreach (var s in shares)
        {
            r ??= new Rights();
            r.Download |= s.Download; r.Upload |= s.Upload; r.Print |= s.Print; r.Comments |= s.Comments;
        }
        return r;
    }

    /// <summary>The folder and its ancestors.</summary>
    HashSet<string> Chain(string folderId)
    {
        var set = new HashSet<string>();
        while (!IsRoot(folderId) && set.Add(folderId))
        {
            folderId = Db.Folders.FirstOrDefault(f => f.Id == folderId)?.ParentId;
        }
        return set;
    }

    Rights FolderRights(ContactRec guest, string folderId)
    {
        if (guest == null) return Full;
        var chain = Chain(folderId);
        return Union(SharesOf(guest).Where(s => s.Kind == "folder" && chain.Contains(s.TargetId)));
    }

    Rights AlbumRights(ContactRec guest, AlbumRec a)
    {
        if (guest == null) return Full;
        var chain = Chain(a.FolderId);
        return Union(SharesOf(guest).Where(s => (s.Kind == "album" && s.TargetId == a.Id) || (s.Kind == "folder" && chain.Contains(s.TargetId))));
    }

    FolderRec Folder(Call c, string id)
    {
        var f = Db.Folders.FirstOrDefault(x => x.Id == id && x.UserId == c.Owner.Id) ?? throw NotFound(636);
        if (FolderRights(c.Guest, f.Id) == null) throw NotFound(636);
        return f;
    }

    AlbumRec Album(Call c, string id, out Rights rights)
    {
        var a = Db.Albums.FirstOrDefault(x => x.Id == id && x.UserId == c.Owner.Id) ?? throw NotFound(638);
        rights = AlbumRights(c.Guest, a) ?? throw Err(403, 630, "album not shared with this session");
        return a;
    }

    FileRec FileIn(AlbumRec a, string fileId) => Db.Files.FirstOrDefault(f => f.Id == fileId && f.AlbumId == a.Id) ?? throw NotFound(633);

    static AccessRules ToRules(Rights r) => new()
    {
        Download = r.Download, Upload = r.Upload, PrintOrder = r.Print, Comment = r.Comments, Edit = r.Owner, Delete = r.Owner
    };

    FolderDetail ToFolder(Call c, FolderRec f) => new()
    {
        FolderId = f.Id, Label = f.Label, ParentId = IsRoot(f.ParentId) ? "" : f.ParentId,
        CreatedDate = f.Created, UpdatedDate = f.Updated,
        HasChild = Db.Folders.Any(x => x.ParentId == f.Id) || Db.Albums.Any(a => a.FolderId == f.Id),
        AccessRules = ToRules(FolderRights(c.Guest, f.Id) ?? new Rights())
    };

    AlbumDetail ToAlbum(Call c, AlbumRec a, Rights r)
    {
        var files = Db.Files.Where(f => f.AlbumId == a.Id).ToList();
        var cover = files.Where(f => f.Type == "image").OrderBy(f => f.Created).FirstOrDefault();
        string Cover(string size) => cover == null ? $"{c.Base}/api/v1/placeholder.png" : FileLink(c, cover, size);
        return new AlbumDetail
        {
            Albumid = a.Id, Label = a.Label, Folderid = IsRoot(a.FolderId) ? "" : a.FolderId,
            SortingKey = a.SortingKey, SortingType = a.SortingType, Date = a.Date,
            CreatedDate = a.Created, UpdatedDate = a.Updated, SoundId = a.SoundId,
            Shared = Db.Shares.Any(s => s.Kind == "album" && s.TargetId == a.Id),
            AccessRules = ToRules(r),
            AllowDownload = r.Download, AllowUpload = r.Upload, AllowPrintOrder = r.Print, AllowSendComments = r.Comments,
            Covers = new Covers { Tiny = Cover("tiny"), Small = Cover("small"), Medium = Cover("medium"), Large = Cover("large"), Default = Cover("default") },
            Stats = new AlbumStats
            {
                ImageCount = files.Count(f => f.Type == "image"), VideoCount = files.Count(f => f.Type == "video"),
                RawCount = files.Count(f => f.Type == "raw"), FileCount = files.Count(f => f.Type == "file"), TotalCount = files.Count
            }
        };
    }

    static string FileLink(Call c, FileRec f, string size) => $"{c.Base}/api/v1/files/{f.Id}/content?size={size}&sessionid={c.Session.Id}";

    AlbumFile ToFile(Call c, FileRec f)
    {
        bool video = f.Type == "video";
        var comments = Db.Comments.Where(x => x.FileId == f.Id).ToList();
        return new AlbumFile
        {
            FileId = f.Id, LorvevoType = f.Type, Name = f.Name, Size = f.Size, Caption = f.Caption,
            ShootingDate = f.ShootingDate, PublicationDate = f.Created, UserId = f.UserId, ContactId = f.ContactId,
            Checksum = new Checksum { FileId = f.Id, Type = "md5", ChecksumStr = f.Checksum, CreatedDate = f.Created, UpdatedDate = f.Created },
            Comments = new FileComments { Count = comments.Count, UpdatedDate = comments.Count == 0 ? 0 : comments.Max(x => x.Created) },
            Links = new Lorvevo.Models.Rest.Links
            {
                Tiny = FileLink(c, f, "tiny"), Small = FileLink(c, f, "small"), Medium = FileLink(c, f, "medium"),
                Large = FileLink(c, f, "large"), Default = FileLink(c, f, "default"), Original = FileLink(c, f, "original"),
                Video240p = video ? FileLink(c, f, "video240p") : null, Video480p = video ? FileLink(c, f, "video480p") : null,
                Video720p = video ? FileLink(c, f, "video720p") : null, Video1080p = video ? FileLink(c, f, "video1080p") : null
            }
        };
    }

    static UserInfoResponse ToUserInfo(Call c, UserRec u)
    {
        string space = $"{c.Base}/api/v1/spaces/{Uri.EscapeDataString(u.SpaceName)}";
        return new UserInfoResponse
        {
            UserId = u.Id, Email = u.Email, SpaceName = u.SpaceName, FirstName = u.FirstName, LastName = u.LastName,
            LangCode = u.LangCode, Newsletter = u.Newsletter, DateCreated = (int)u.Created, DateLastVisit = (int)u.LastVisit,
            PrivateURL = $"{c.Base}/users/{u.SpaceName}", Avatars = new Avatars { Default = space + "/avatar" },
            Covers = new Covers { Tiny = space + "/cover", Small = space + "/cover", Medium = space + "/cover", Large = space + "/cover", Default = space + "/cover" }
        };
    }

    static Contact ToContact(ContactRec x) => new()
    {
        Contactid = x.Id, Firstname = x.Firstname, Lastname = x.Lastname, Login = x.Login, Email = x.Email,
        Password = x.Password, Type = x.Type, CreatedDate = x.Created, LastVisitDate = x.LastVisit
    };

    static ContactGroup ToGroup(GroupRec g) => new() { GroupId = g.Id, Label = g.Label, UserId = g.UserId, CreatedDate = g.Created };

    long SpaceUsed(string userId) => Db.Files.Where(f => f.UserId == userId).Sum(f => f.Size);

    public const long DiskSpaceMb = 5 * 1024;
}
