// Stands in for the Lorvevo backend: the data of the local replacement server, kept as JSON in its data folder.
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Lorvevo.Server;

public class UserRec
{
    public string Id, Email, Hash, Salt, SpaceName, FirstName, LastName, LangCode;
    public bool Newsletter;
    public long Created, LastVisit;
}

public class SessionRec { public string Id, UserId, ContactId; public long Created, LastUsed; }
public class FolderRec { public string Id, UserId, Label, ParentId; public long Created, Updated; }
public class AlbumRec { public string Id, UserId, Label, FolderId, SortingKey, SortingType, SoundId; public long Created, Updated, Date; }
public class FileTagRec { public string TagId; public long Date; }

public class FileRec
{
    public string Id, UserId, AlbumId, Name, Checksum, Type, Mime, Caption, ContactId;
    public long Size, Created, ShootingDate;
    public List<FileTagRec> Tags = new();
}

public class UploadRec { public string Id, UserId, ContactId, AlbumId, FileName; public long Size, Received; }
public class CommentRec { public string Id, FileId, UserId, ContactId, Text, FullName; public long Created; }
public class TagRec { public string Id, UserId, Label; public long Created, Updated; }

public class ContactRec
{
    public string Id, UserId, Firstname, Lastname, Email, Login, Password;
    public int Type, NetworkStatus = 1;
    public long Created, LastVisit;
}

public class GroupRec { public string Id, UserId, Label; public long Created; public List<string> ContactIds = new(); }

public class ShareRec
{
    public string Kind, TargetId, ContactId, GroupId;
    public bool Download, Upload, Print, Comments;
    public long Created;
}

public class Db
{
    public List<UserRec> Users = new();
    public List<SessionRec> Sessions = new();
    public List<FolderRec> Folders = new();
    public List<AlbumRec> Albums = new();
    public List<FileRec> Files = new();
    public List<UploadRec> Uploads = new();
    public List<CommentRec> Comments = new();
    public List<TagRec> Tags = new();
    public List<ContactRec> Contacts = new();
    public List<GroupRec> Groups = new();
    public List<ShareRec> Shares = new();
}

public class Store
{
    public readonly object Lock = new();
    public readonly string Dir;
    public Db Db;
    string DbPath => Path.Combine(Dir, "db.json");
    public string Blobs => Path.Combine(Dir, "blobs");
    public string Parts => Path.Combine(Dir, "uploads");
    public string Outbox => Path.Combine(Dir, "outbox.jsonl");

    public Store(string dir)
    {
        Dir = Path.GetFullPath(dir);
        Directory.CreateDirectory(Blobs);
        Directory.CreateDirectory(Parts);
        Db = File.Exists(DbPath) ? JsonConvert.DeserializeObject<Db>(File.ReadAllText(DbPath)) ?? new Db() : new Db();
    }

    public void Save()
    {
        string tmp = DbPath + ".tmp";
        File.WriteAllText(tmp, JsonConvert.SerializeObject(Db, Formatting.Indented));
        File.Move(tmp, DbPath, true);
    }

    public void Send(string from, string to, string subject, string message, string kind)
    {
        var line = JsonConvert.SerializeObject(new { date = Now(), kind, from, to, subject, message });
        File.AppendAllText(Outbox, line + "\n");
    }

    public static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    public static string NewId() => Guid.NewGuid().ToString();

    public static (string hash, string salt) HashPassword(string password, string salt = null)
    {
        byte[] s = salt == null ? RandomNumberGenerator.GetBytes(16) : Convert.FromBase64String(salt);
        byte[] h = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password ?? ""), s, 50_000, HashAlgorithmName.SHA256, 32);
        return (Convert.ToBase64String(h), Convert.ToBase64String(s));
    }

    public static bool CheckPassword(UserRec u, string password) =>
        CryptographicOperations.FixedTimeEquals(Convert.FromBase64String(HashPassword(password, u.Salt).hash), Convert.FromBase64String(u.Hash));

    public static bool SameText(string a, string b) => a != null && b != null && CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(a), Encoding.UTF8.GetBytes(b));

    public static string NewGuestPassword()
    {
        const string chars = "abcdefghjkmnpqrstuvwxyz23456789";
        return new string(Enumerable.Range(0, 8).Select(_ => chars[RandomNumberGenerator.GetInt32(chars.Length)]).ToArray());
    }
}
