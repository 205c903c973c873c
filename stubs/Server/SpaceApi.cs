// Stands in for the Lorvevo backend: the folder tree and the albums of a space.
using Lorvevo.Models.Rest;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Lorvevo.Server;

public partial class Api
{
    void MapSpace(WebApplication app)
    {
        Route(app, "GET", "folders/{id}/folders", c =>
        {
            string id = c.R("id");
            var g = c.Guest;
            if (!IsRoot(id)) Folder(c, id);
            var children = Db.Folders.Where(f => f.UserId == c.Owner.Id && (!IsRoot(id) ? f.ParentId == id
                : g == null ? IsRoot(f.ParentId)
                : FolderRights(g, f.Id) != null && (IsRoot(f.ParentId) || FolderRights(g, f.ParentId) == null)));
            var sorted = Sort(children, c.Q("sort"), c.Q("direction"), f => f.Label, f => f.Created, f => f.Created);
            return Json(Page(sorted.Select(f => ToFolder(c, f)), c.QInt("offset", 0), c.QInt("limit", -1)));
        });

        Route(app, "POST", "folders/{id}/folders", c =>
        {
            string parent = IsRoot(c.R("id")) ? "" : c.R("id");
            var req = c.Json<CreateFolderRequest>();
            if (string.IsNullOrWhiteSpace(req.Label)) throw Err(400, 81, "label required");
            CheckCanAdd(c, parent);
            if (Db.Folders.Any(f => f.UserId == c.Owner.Id && f.ParentId == parent && Same(f.Label, req.Label))) throw Err(409, 635, "folder name exists");
            var folder = new FolderRec { Id = Store.NewId(), UserId = c.Owner.Id, Label = req.Label.Trim(), ParentId = parent, Created = Store.Now(), Updated = Store.Now() };
            Db.Folders.Add(folder);
            S.Save();
            return Json(ToFolder(c, folder), 201);
        });

        Route(app, "GET", "folders/{id}", c => Json(ToFolder(c, Folder(c, c.R("id")))));

        Route(app, "GET", "folders/{id}/path", c =>
        {
            var f = Folder(c, c.R("id"));
            var path = new List<FolderRec>();
            for (var p = Db.Folders.FirstOrDefault(x => x.Id == f.ParentId); p != null && FolderRights(c.Guest, p.Id) != null; p = Db.Folders.FirstOrDefault(x => x.Id == p.ParentId))
            {
                path.Insert(0, p);
            }
            return Json(Page(path.Select(x => ToFolder(c, x)), 0, -1));
        });

        Route(app, "PUT", "folders/{id}", c =>
        {
            OwnerOnly(c);
            var f = Folder(c, c.R("id"));
            var req = c.Json<FolderUpdate>();
            string parent = f.ParentId;
            if (!string.IsNullOrEmpty(req.Move))
            {
                parent = IsRoot(req.ReferenceId) ? "" : Folder(c, req.ReferenceId).Id;
                if (parent != "" && Chain(parent).Contains(f.Id)) throw Err(400, 102, "a folder cannot move into itself");
            }
            string label = string.IsNullOrWhiteSpace(req.Label) ? f.Label : req.Label.Trim();
            if (Db.Folders.Any(x => x != f && x.UserId == f.UserId && x.ParentId == parent && Same(x.Label, label))) throw Err(409, 635, "folder name exists");
            f.Label = label;
            f.ParentId = parent;
            f.Updated = Store.Now();
            S.Save();
            return Json(ToFolder(c, f));
        });

        Route(app, "DELETE", "folders/{id}", c =>
        {
            OwnerOnly(c);
            var f = Folder(c, c.R("id"));
            if (c.Q("withContent") == "false")
            {
                foreach (var child in Db.Folders.Where(x => x.ParentId == f.Id)) child.ParentId = f.ParentId;
                foreach (var a in Db.Albums.Where(x => x.FolderId == f.Id)) a.FolderId = f.ParentId;
                Db.Folders.Remove(f);
                Db.Shares.RemoveAll(s => s.TargetId == f.Id);
            }
            else
            {
                var tree = Db.Folders.Where(x => x.UserId == f.UserId && Chain(x.Id).Contains(f.Id)).Select(x => x.Id).ToHashSet();
                foreach (var a in Db.Albums.Where(a => tree.Contains(a.FolderId)).ToList()) RemoveAlbum(a);
                Db.Folders.RemoveAll(x => tree.Contains(x.Id));
                Db.Shares.RemoveAll(s => tree.Contains(s.TargetId));
            }
            S.Save();
            return NoContent();
        });

        Route(app, "GET", "albums", c =>
        {
            var g = c.Guest;
            IEnumerable<AlbumRec> albums;
            string fileId = c.Q("fileid"), folderId = c.Q("folderid");
            if (!string.IsNullOrEmpty(fileId))
            {
                var file = Db.Files.FirstOrDefault(f => f.Id == fileId && f.UserId == c.Owner.Id) ?? throw NotFound(633);
                albums = Db.Albums.Where(a => a.Id == file.AlbumId && AlbumRights(g, a) != null);
            }
            else if (!IsRoot(folderId))
            {
                Folder(c, folderId);
                albums = Db.Albums.Where(a => a.FolderId == folderId);
            }
            else
            {
                albums = Db.Albums.Where(a => a.UserId == c.Owner.Id && (g == null ? IsRoot(a.FolderId)
                    : AlbumRights(g, a) != null && (IsRoot(a.FolderId) || FolderRights(g, a.FolderId) == null)));
            }
            var sorted = Sort(albums, c.Q("sort"), c.Q("direction"), a => a.Label, a => a.Created, a => a.Created);
            return Json(Page(sorted.Select(a => ToAlbum(c, a, AlbumRights(g, a))), c.QInt("offset", 0), c.QInt("limit", -1)));
        });

        Route(app, "POST", "albums", c =>
        {
            var req = c.Json<CreateAlbumRequest>();
            if (string.IsNullOrWhiteSpace(req.Label)) throw Err(400, 81, "label required");
            string folder = IsRoot(req.Folderid) ? "" : req.Folderid;
            CheckCanAdd(c, folder);
            if (Db.Albums.Any(a => a.UserId == c.Owner.Id && a.FolderId == folder && Same(a.Label, req.Label))) throw Err(409, 637, "album name exists");
            var album = new AlbumRec
            {
                Id = Store.NewId(), UserId = c.Owner.Id, Label = req.Label.Trim(), FolderId = folder, SortingKey = req.SortingKey,
                SortingType = req.SortingType, SoundId = Sounds[0].Id, Created = Store.Now(), Updated = Store.Now(), Date = Store.Now()
            };
            Db.Albums.Add(album);
            S.Save();
            return Json(ToAlbum(c, album, Full), 201);
        });

        Route(app, "GET", "albums/{id}", c =>
        {
            var a = Album(c, c.R("id"), out var r);
            return Json(ToAlbum(c, a, r));
        });

        Route(app, "PUT", "albums/{id}", c =>
        {
            var a = Album(c, c.R("id"), out var r);
            if (!r.Owner) throw Forbidden();
            var req = c.Json<AlbumUpdate>();
            string folder = req.FolderId == null ? a.FolderId : IsRoot(req.FolderId) ? "" : Folder(c, req.FolderId).Id;
            string label = string.IsNullOrWhiteSpace(req.Label) ? a.Label : req.Label.Trim();
            if (Db.Albums.Any(x => x != a && x.UserId == a.UserId && x.FolderId == folder && Same(x.Label, label))) throw Err(409, 637, "album name exists");
            a.FolderId = folder;
            a.Label = label;
            a.SortingKey = req.SortingKey ?? a.SortingKey;
            a.SortingType = req.SortingType ?? a.SortingType;
            if (req.Date != 0) a.Date = req.Date;
            a.Updated = Store.Now();
            S.Save();
            return Json(ToAlbum(c, a, r));
        });

        Route(app, "DELETE", "albums/{id}", c =>
        {
            var a = Album(c, c.R("id"), out var r);
            if (!r.Owner) throw Forbidden();
            RemoveAlbum(a);
            S.Save();
            return NoContent();
        });

        Route(app, "GET", "albums/{id}/path", c =>
        {
            var a = Album(c, c.R("id"), out _);
            var parts = new List<string> { a.Label };
            for (var f = Db.Folders.FirstOrDefault(x => x.Id == a.FolderId); f != null && FolderRights(c.Guest, f.Id) != null; f = Db.Folders.FirstOrDefault(x => x.Id == f.ParentId))
            {
                parts.Insert(0, f.Label);
            }
            return Json(string.Join(" / ", parts));
        });
    }

    /// <summary>Creating a folder or an album in a folder: the owner anywhere, a guest only where a share lets it upload.</summary>
    void CheckCanAdd(Call c, string folderId)
    {
        if (!c.IsGuest) { if (folderId != "") Folder(c, folderId); return; }
        if (folderId == "") throw Forbidden();
        Folder(c, folderId);
        if (FolderRights(c.Guest, folderId)?.Upload != true) throw Forbidden();
    }

    void RemoveAlbum(AlbumRec a)
    {
        var files = Db.Files.Where(f => f.AlbumId == a.Id).ToList();
        foreach (var f in files) RemoveFile(f);
        Db.Shares.RemoveAll(s => s.TargetId == a.Id);
        Db.Albums.Remove(a);
    }

    void RemoveFile(FileRec f)
    {
        Db.Files.Remove(f);
        Db.Comments.RemoveAll(x => x.FileId == f.Id);
        DropBlobIfUnused(f.Checksum);
    }
}
