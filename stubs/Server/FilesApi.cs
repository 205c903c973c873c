// Stands in for the Lorvevo backend: chunked uploads, files of albums, copies, captions, comments, tags, downloads and sounds.
using System.Security.Cryptography;
using Lorvevo.Models.Rest;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Lorvevo.Server;

public partial class Api
{
    public const long MaxFileSize = 2147483648L;

    static (string type, string mime) Kind(string name) => Path.GetExtension(name ?? "").ToLowerInvariant() switch
    {
        ".jpg" or ".jpeg" => ("image", "image/jpeg"),
        ".png" => ("image", "image/png"),
        ".gif" => ("image", "image/gif"),
        ".heic" => ("image", "image/heic"),
        ".webp" => ("image", "image/webp"),
        ".mp4" or ".m4v" => ("video", "video/mp4"),
        ".mov" => ("video", "video/quicktime"),
        ".3gp" => ("video", "video/3gpp"),
        ".dng" or ".cr2" or ".nef" or ".arw" or ".raf" or ".orf" => ("raw", "application/octet-stream"),
        _ => (null, null)
    };

    sealed record SoundDef(string Id, string Name, double Hz);
    static readonly SoundDef[] Sounds = { new("1", "Calm", 440), new("2", "Bright", 660), new("3", "Deep", 220) };

    void MapFiles(WebApplication app)
    {
        Route(app, "POST", "uploads", c =>
        {
            var a = Album(c, c.Q("albumid"), out var r);
            if (!r.Upload) throw Forbidden();
            string name = c.Q("filename");
            if (string.IsNullOrEmpty(name) || !long.TryParse(c.Q("size"), out long size) || size <= 0) throw Err(400, 81, "filename and size required");
            if (Kind(name).type == null) throw Err(415, 636, "unsupported media format");
            if (size > MaxFileSize) throw Err(413, 311, "file too large");
            if (SpaceUsed(c.Owner.Id) + size > DiskSpaceMb * 1024 * 1024) throw new ApiError(403, 621, "space limit reached", false);
            bool duplicate = Db.Files.Any(f => f.AlbumId == a.Id && Same(f.Name, name) && f.Size == size);
            UploadRec up = null;
            if (!duplicate)
            {
                up = new UploadRec { Id = Store.NewId(), UserId = c.Owner.Id, ContactId = c.Guest?.Id, AlbumId = a.Id, FileName = name, Size = size };
                Db.Uploads.Add(up);
                S.Save();
            }
            return Json(new InitUploadResponse
            {
                Uploadid = up?.Id, UploadUrl = up == null ? null : $"{c.Base}/api/v1/uploads/{up.Id}", Duplicate = duplicate, Bucket = "local", Cdn = c.Base
            });
        });

        Route(app, "PUT", "uploads/{id}", c =>
        {
            var up = Db.Uploads.FirstOrDefault(x => x.Id == c.R("id") && x.UserId == c.Owner.Id && x.ContactId == c.Guest?.Id) ?? throw NotFound(649);
            var range = System.Net.Http.Headers.ContentRangeHeaderValue.TryParse(c.Http.Request.Headers.ContentRange.ToString(), out var cr) ? cr : null;
            if (range?.From == null || range.To == null || range.Length != up.Size || range.To - range.From + 1 != c.Raw.Length)
            {
                throw Err(400, 649, "Content-Range 'bytes from-to/size' matching the body and the announced size required");
            }
            if (range.From != 0 && range.From != up.Received) throw Err(416, 649, $"next chunk must start at {up.Received}");
            string part = Path.Combine(S.Parts, up.Id);
            using (var fs = new FileStream(part, range.From == 0 ? FileMode.Create : FileMode.Append))
            {
                fs.Write(c.Raw);
            }
            up.Received = range.To.Value + 1;
            if (up.Received < up.Size)
            {
                S.Save();
                return Json(new UploadResponse { Uploadid = up.Id });
            }
            Db.Uploads.Remove(up);
            string md5;
            using (var fs = File.OpenRead(part)) md5 = Convert.ToHexStringLower(MD5.HashData(fs));
            if (Db.Files.Any(f => f.AlbumId == up.AlbumId && f.Checksum == md5))
            {
                File.Delete(part);
                S.Save();
                return Json(new UploadResponse { Uploadid = up.Id, Checksum = md5, Duplicate = true, ErrorCode = 645 });
            }
            if (File.Exists(BlobPath(md5))) File.Delete(part);
            else File.Move(part, BlobPath(md5));
            var (type, mime) = Kind(up.FileName);
            var file = new FileRec
            {
                Id = Store.NewId(), UserId = up.UserId, ContactId = up.ContactId, Name = up.FileName, Size = up.Size, Checksum = md5,
                Type = type, Mime = mime, Created = Store.Now(), ShootingDate = Store.Now()
            };
            Db.Files.Add(file);
            S.Save();
            long used = SpaceUsed(up.UserId);
            return Json(new UploadResponse
            {
                Uploadid = up.Id, Fileid = file.Id, Checksum = md5, UsedSpace = used, AvailableSpace = DiskSpaceMb * 1024 * 1024 - used
            });
        });

        Route(app, "POST", "albums/{id}/files", c =>
        {
            var a = Album(c, c.R("id"), out var r);
            if (!r.Upload) throw Forbidden();
            var req = c.Json<AddFileToAlbumRequest>();
            var f = Db.Files.FirstOrDefault(x => x.Id == req.UploadId && x.UserId == c.Owner.Id && x.AlbumId == null) ?? throw NotFound(633);
            if (Db.Files.Any(x => x.AlbumId == a.Id && x.Checksum == f.Checksum))
            {
                RemoveFile(f);
                S.Save();
                throw new ApiError(409, 645, "duplicate file in this album", false);
            }
            if (!string.IsNullOrEmpty(req.Filename)) f.Name = req.Filename;
            f.AlbumId = a.Id;
            a.Updated = Store.Now();
            S.Save();
            return Json(ToAdded(f));
        });

        Route(app, "POST", "albums/{id}/files/copy", c =>
        {
            var dest = Album(c, c.R("id"), out var r);
            if (!r.Upload) throw Forbidden();
            var req = c.Json<CopyFileToAlbumRequest>();
            var origin = string.IsNullOrEmpty(req.Sessionid) ? c.Session : FindSession(req.Sessionid) ?? throw new ApiError(401, 609, "origin session missing or expired");
            var originGuest = origin.ContactId == null ? null : Db.Contacts.First(x => x.Id == origin.ContactId);
            var from = Db.Albums.FirstOrDefault(x => x.Id == req.AlbumId && x.UserId == origin.UserId) ?? throw NotFound(638);
            var rights = AlbumRights(originGuest, from) ?? throw Err(403, 630, "album not shared with the origin session");
            if (origin.UserId != dest.UserId && !rights.Download) throw Forbidden();
            var f = FileIn(from, req.FileId);
            if (Db.Files.Any(x => x.AlbumId == dest.Id && x.Checksum == f.Checksum)) throw new ApiError(409, 645, "duplicate file in this album", false);
            if (origin.UserId != dest.UserId && SpaceUsed(dest.UserId) + f.Size > DiskSpaceMb * 1024 * 1024) throw new ApiError(403, 621, "space limit reached", false);
            var copy = new FileRec
            {
                Id = Store.NewId(), UserId = dest.UserId, AlbumId = dest.Id, ContactId = c.Guest?.Id, Name = f.Name, Size = f.Size,
                Checksum = f.Checksum, Type = f.Type, Mime = f.Mime, Caption = f.Caption, Created = Store.Now(), ShootingDate = f.ShootingDate
            };
            Db.Files.Add(copy);
            dest.Updated = Store.Now();
            S.Save();
            return Json(ToAdded(copy), 201);
        });

        Route(app, "DELETE", "albums/{id}/files/{fid}", c =>
        {
            var a = Album(c, c.R("id"), out var r);
            var f = FileIn(a, c.R("fid"));
            if (!r.Owner && f.ContactId != c.Guest.Id) throw Forbidden();
            RemoveFile(f);
            S.Save();
            return NoContent();
        });

        Route(app, "PUT", "albums/{id}/files/{fid}/caption", c =>
        {
            var a = Album(c, c.R("id"), out var r);
            if (!r.Owner) throw Forbidden();
            var f = FileIn(a, c.R("fid"));
            f.Caption = c.Json<EditCaptionRequest>().Caption;
            S.Save();
            return Json(ToFile(c, f));
        });

        Route(app, "GET", "albums/{id}/files", c =>
        {
            var a = Album(c, c.R("id"), out _);
            var files = Sort(Db.Files.Where(f => f.AlbumId == a.Id), c.Q("sort"), c.Q("direction"), f => f.Name,
                f => c.Q("sort") == "shootingdate" ? f.ShootingDate : f.Created, f => f.Created);
            return Json(Page(files.Select(f => ToFile(c, f)), c.QInt("offset", 0), c.QInt("limit", 100)));
        });

        Route(app, "GET", "albums/{id}/files/{fid}/comments", c =>
        {
            var f = FileIn(Album(c, c.R("id"), out _), c.R("fid"));
            var list = Db.Comments.Where(x => x.FileId == f.Id).OrderBy(x => x.Created).Select(x => new Comment
            {
                CommentId = x.Id, UserId = x.UserId, Text = x.Text, FullName = x.FullName, CreatedDate = x.Created
            });
            return Json(Page(list, c.QInt("offset", 0), c.QInt("limit", 100)));
        });

        Route(app, "POST", "albums/{id}/files/{fid}/comments", c =>
        {
            var f = FileIn(Album(c, c.R("id"), out var r), c.R("fid"));
            if (!r.Comments) throw Forbidden();
            string text = c.Json<Comment>().Text;
            if (string.IsNullOrWhiteSpace(text)) throw Err(400, 81, "comment text required");
            string author = c.IsGuest ? $"{c.Guest.Firstname} {c.Guest.Lastname}".Trim() : $"{c.Owner.FirstName} {c.Owner.LastName}".Trim();
            if (author == "") author = c.IsGuest ? c.Guest.Email ?? c.Guest.Login : c.Owner.Email;
            var rec = new CommentRec { Id = Store.NewId(), FileId = f.Id, UserId = c.Owner.Id, ContactId = c.Guest?.Id, Text = text, FullName = author, Created = Store.Now() };
            Db.Comments.Add(rec);
            S.Save();
            return Json(new Comment { CommentId = rec.Id, UserId = rec.UserId, Text = rec.Text, FullName = rec.FullName, CreatedDate = rec.Created }, 201);
        });

        Route(app, "DELETE", "albums/{id}/files/{fid}/comments/{cid}", c =>
        {
            var f = FileIn(Album(c, c.R("id"), out var r), c.R("fid"));
            var rec = Db.Comments.FirstOrDefault(x => x.Id == c.R("cid") && x.FileId == f.Id) ?? throw NotFound(633);
            if (!r.Owner && rec.ContactId != c.Guest.Id) throw Forbidden();
            Db.Comments.Remove(rec);
            S.Save();
            return NoContent();
        });

        Route(app, "GET", "tags", c =>
        {
            var tags = Sort(Db.Tags.Where(t => t.UserId == c.Owner.Id), c.Q("sort") == "createddate" ? "date" : "name", c.Q("direction"), t => t.Label, t => t.Created, t => t.Created);
            return Json(Page(tags.Select(ToTag), c.QInt("offset", 0), c.QInt("limit", -1)));
        });

        Route(app, "POST", "tags", c =>
        {
            OwnerOnly(c);
            string label = c.Json<Tag>().Label?.Trim();
            if (string.IsNullOrEmpty(label)) throw Err(400, 81, "label required");
            if (Db.Tags.Any(t => t.UserId == c.Owner.Id && Same(t.Label, label))) throw Err(409, 207, "tag exists");
            var tag = new TagRec { Id = Store.NewId(), UserId = c.Owner.Id, Label = label, Created = Store.Now(), Updated = Store.Now() };
            Db.Tags.Add(tag);
            S.Save();
            return Json(ToTag(tag), 201);
        });

        Route(app, "GET", "albums/{id}/files/{fid}/tags", c =>
        {
            var f = FileIn(Album(c, c.R("id"), out _), c.R("fid"));
            return Json(Page(f.Tags.Select(t => ToFileTag(f, t)), 0, -1));
        });

        Route(app, "PUT", "albums/{id}/files/{fid}/tags/{tid}", c =>
        {
            OwnerOnly(c);
            var f = FileIn(Album(c, c.R("id"), out _), c.R("fid"));
            if (!Db.Tags.Any(t => t.Id == c.R("tid") && t.UserId == c.Owner.Id)) throw NotFound(208);
            var ft = f.Tags.FirstOrDefault(t => t.TagId == c.R("tid"));
            if (ft == null) f.Tags.Add(ft = new FileTagRec { TagId = c.R("tid"), Date = Store.Now() });
            S.Save();
            return Json(ToFileTag(f, ft));
        });

        Route(app, "DELETE", "albums/{id}/files/{fid}/tags/{tid}", c =>
        {
            OwnerOnly(c);
            var f = FileIn(Album(c, c.R("id"), out _), c.R("fid"));
            if (f.Tags.RemoveAll(t => t.TagId == c.R("tid")) == 0) throw NotFound(208);
            S.Save();
            return NoContent();
        });

        Route(app, "GET", "files", c =>
        {
            OwnerOnly(c);
            var all = Page(Db.Files.Where(f => f.UserId == c.Owner.Id && f.AlbumId != null).OrderBy(f => f.Created).Select(f => ToFile(c, f)), c.QInt("offset", 0), c.QInt("limit", -1));
            return Json(new GetFilesResponse { Offset = all.Offset, Limit = all.Limit, TotalCount = all.TotalCount, PageCount = all.PageCount, List = all.List });
        });

        Route(app, "POST", "files/checksums", c =>
        {
            var body = JObject.Parse(c.Body);
            var sums = body["checksums"]?.ToObject<List<string>>()?.Select(x => x.ToLowerInvariant()).ToHashSet() ?? new HashSet<string>();
            string albumId = body["albumid"]?.ToString();
            var files = Db.Files.Where(f => f.UserId == c.Owner.Id && f.AlbumId != null && sums.Contains(f.Checksum)
                                            && (string.IsNullOrEmpty(albumId) || f.AlbumId == albumId)).ToList();
            files = files.Where(f => AlbumRights(c.Guest, Db.Albums.First(a => a.Id == f.AlbumId)) != null).ToList();
            return Json(new CheckForMultipleFilesResponse { List = files.Select(f => ToFile(c, f)).ToList() });
        });

        Route(app, "GET", "files/{fid}", c => Json(ToFile(c, VisibleFile(c, c.R("fid"), out _))));

        Route(app, "GET", "files/{fid}/content", c =>
        {
            var f = VisibleFile(c, c.R("fid"), out var r);
            string size = c.Q("size") ?? "original";
            if ((size == "original" || size == "default") && !r.Download) throw Forbidden();
            c.Http.Response.Headers["X-Checksum-MD5"] = f.Checksum;
            return Results.File(BlobPath(f.Checksum), f.Mime, enableRangeProcessing: true);
        });

        Route(app, "GET", "sounds/{id}", c =>
        {
            var s = Sounds.FirstOrDefault(x => x.Id == c.R("id")) ?? throw NotFound(642);
            return Json(new Sound
            {
                SoundId = s.Id, Name = s.Name, MimeType = "audio/wav", Size = Wave(s).Length, Volume = 80,
                Links = new SoundLinks { Default = $"{c.Base}/api/v1/sounds/{s.Id}/content" }
            });
        });

        Route(app, "GET", "sounds/{id}/content", c =>
        {
            var s = Sounds.FirstOrDefault(x => x.Id == c.R("id")) ?? throw NotFound(642);
            return Results.Bytes(Wave(s), "audio/wav");
        }, anonymous: true);
    }

    FileRec VisibleFile(Call c, string fileId, out Rights rights)
    {
        var f = Db.Files.FirstOrDefault(x => x.Id == fileId && x.UserId == c.Owner.Id && x.AlbumId != null) ?? throw NotFound(633);
        rights = AlbumRights(c.Guest, Db.Albums.First(a => a.Id == f.AlbumId)) ?? throw NotFound(633);
        return f;
    }

    static AddFileToAlbumResponse ToAdded(FileRec f) => new()
    {
        Fileid = f.Id, Albumid = f.AlbumId, Name = f.Name, LorvevoType = f.Type, MimeType = f.Mime, Size = (int)Math.Min(f.Size, int.MaxValue),
        CreatedDate = f.Created, ShootingDate = f.ShootingDate, PublicationDate = f.Created, IsNew = true
    };

    static Tag ToTag(TagRec t) => new() { TagId = t.Id, Label = t.Label, Category = "user", CreatedDate = t.Created, UpdatedDate = t.Updated };

    FileTag ToFileTag(FileRec f, FileTagRec t) => new()
    {
        TagId = t.TagId, FileId = f.Id, Category = "user", Label = Db.Tags.FirstOrDefault(x => x.Id == t.TagId)?.Label, AssociationDate = t.Date
    };

    static readonly Dictionary<string, byte[]> Waves = new();

    /// <summary>A three-second 8 kHz tone with a fade-out, as 8-bit mono WAV.</summary>
    static byte[] Wave(SoundDef s)
    {
        lock (Waves)
        {
            if (Waves.TryGetValue(s.Id, out var done)) return done;
        }
        const int rate = 8000, n = rate * 3;
        using var ms = new MemoryStream();
        using var w = new BinaryWriter(ms);
        w.Write("RIFF"u8); w.Write(36 + n); w.Write("WAVE"u8);
        w.Write("fmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate); w.Write((short)1); w.Write((short)8);
        w.Write("data"u8); w.Write(n);
        for (int i = 0; i < n; i++) w.Write((byte)(128 + 100 * (1.0 - (double)i / n) * Math.Sin(2 * Math.PI * s.Hz * i / rate)));
        w.Flush();
        lock (Waves) return Waves[s.Id] = ms.ToArray();
    }
}
