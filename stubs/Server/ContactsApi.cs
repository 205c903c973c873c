// Stands in for the Lorvevo backend: contacts, groups, bookmarked spaces (networks), messages and sharing with rights.
// Messages and invitations go to outbox.jsonl in the data folder instead of e-mail.
using Lorvevo.Models.Rest;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Lorvevo.Server;

public partial class Api
{
    void MapContacts(WebApplication app)
    {
        Route(app, "GET", "contacts", c =>
        {
            OwnerOnly(c);
            return Json(Page(Db.Contacts.Where(x => x.UserId == c.Owner.Id).OrderBy(x => x.Created).Select(ToContact), 0, -1));
        });

        Route(app, "POST", "contacts", c =>
        {
            OwnerOnly(c);
            var rec = new ContactRec { Id = Store.NewId(), UserId = c.Owner.Id, Created = Store.Now() };
            SetContact(c, rec, c.Json<Contact>());
            Db.Contacts.Add(rec);
            S.Save();
            return Json(ToContact(rec), 201);
        });

        Route(app, "PUT", "contacts/{id}", c =>
        {
            OwnerOnly(c);
            var rec = OwnContact(c, c.R("id"));
            SetContact(c, rec, c.Json<Contact>());
            S.Save();
            return Json(ToContact(rec));
        });

        Route(app, "DELETE", "contacts/{id}", c =>
        {
            OwnerOnly(c);
            var rec = OwnContact(c, c.R("id"));
            Db.Contacts.Remove(rec);
            foreach (var g in Db.Groups) g.ContactIds.Remove(rec.Id);
            Db.Shares.RemoveAll(s => s.ContactId == rec.Id);
            Db.Sessions.RemoveAll(s => s.ContactId == rec.Id);
            S.Save();
            return NoContent();
        });

        Route(app, "POST", "contacts/{id}/messages", c =>
        {
            OwnerOnly(c);
            var req = c.Json<SendEmailRequest>();
            var rec = OwnContact(c, c.R("id"));
            if (!IsEmail(rec.Email)) throw Err(400, 632, "this contact has no e-mail address");
            SendMessage(c, new[] { rec }, req.Subject, req.Message, req.Copy, "message");
            return Json(new { }, 201);
        });

        Route(app, "GET", "groups", c =>
        {
            OwnerOnly(c);
            return Json(Page(Db.Groups.Where(g => g.UserId == c.Owner.Id).OrderBy(g => g.Created).Select(ToGroup), 0, -1));
        });

        Route(app, "POST", "groups", c =>
        {
            OwnerOnly(c);
            string label = GroupLabel(c, c.Json<ContactGroup>().Label, null);
            var g = new GroupRec { Id = Store.NewId(), UserId = c.Owner.Id, Label = label, Created = Store.Now() };
            Db.Groups.Add(g);
            S.Save();
            return Json(ToGroup(g), 201);
        });

        Route(app, "PUT", "groups/{id}", c =>
        {
            OwnerOnly(c);
            var g = OwnGroup(c, c.R("id"));
            g.Label = GroupLabel(c, c.Json<ContactGroup>().Label, g);
            S.Save();
            return Json(ToGroup(g));
        });

        Route(app, "DELETE", "groups/{id}", c =>
        {
            OwnerOnly(c);
            var g = OwnGroup(c, c.R("id"));
            Db.Groups.Remove(g);
            Db.Shares.RemoveAll(s => s.GroupId == g.Id);
            S.Save();
            return NoContent();
        });

        Route(app, "GET", "groups/{id}/contacts", c =>
        {
            OwnerOnly(c);
            var g = OwnGroup(c, c.R("id"));
            return Json(Page(Db.Contacts.Where(x => g.ContactIds.Contains(x.Id)).Select(ToContact), 0, -1));
        });

        Route(app, "PUT", "groups/{id}/contacts/{cid}", c =>
        {
            OwnerOnly(c);
            var g = OwnGroup(c, c.R("id"));
            var rec = OwnContact(c, c.R("cid"));
            if (!g.ContactIds.Contains(rec.Id)) g.ContactIds.Add(rec.Id);
            S.Save();
            return Json(new AddContactToGroupResponse { GroupId = g.Id, ContactId = rec.Id });
        });

        Route(app, "DELETE", "groups/{id}/contacts/{cid}", c =>
        {
            OwnerOnly(c);
            var g = OwnGroup(c, c.R("id"));
            if (!g.ContactIds.Remove(c.R("cid"))) throw NotFound(623);
            S.Save();
            return NoContent();
        });

        Route(app, "POST", "groups/{id}/messages", c =>
        {
            OwnerOnly(c);
            var req = c.Json<SendEmailRequest>();
            var g = OwnGroup(c, c.R("id"));
            SendMessage(c, Db.Contacts.Where(x => g.ContactIds.Contains(x.Id) && IsEmail(x.Email)), req.Subject, req.Message, req.Copy, "message");
            return Json(new { }, 201);
        });

        Route(app, "GET", "networks", c =>
        {
            OwnerOnly(c);
            var list = Db.Contacts.Where(x => x.UserId != c.Owner.Id && Same(x.Email, c.Owner.Email) && x.NetworkStatus != 0 && SharesOf(x).Any()).ToList()
                .Select(x =>
                {
                    var owner = Db.Users.First(u => u.Id == x.UserId);
                    var info = ToUserInfo(c, owner);
                    return new Network
                    {
                        Contact = ToContact(x), Userid = owner.Id, Status = x.NetworkStatus, SpaceName = owner.SpaceName, FirstName = owner.FirstName,
                        LastName = owner.LastName, Email = owner.Email, LangCode = owner.LangCode, Avatars = info.Avatars, Covers = info.Covers,
                        privateURL = info.PrivateURL, Stats = new Stats { Albums = Db.Albums.Count(a => a.UserId == owner.Id && AlbumRights(x, a) != null) }
                    };
                });
            return Json(Page(list, 0, -1));
        });

        Route(app, "PUT", "networks/{space}/{cid}", c =>
        {
            OwnerOnly(c);
            var owner = Db.Users.FirstOrDefault(u => Same(u.SpaceName, c.R("space"))) ?? throw NotFound(661);
            var rec = Db.Contacts.FirstOrDefault(x => x.Id == c.R("cid") && x.UserId == owner.Id && Same(x.Email, c.Owner.Email)) ?? throw NotFound(623);
            rec.NetworkStatus = c.Json<UpdateNetworkRequest>().Status;
            S.Save();
            return Json(new { });
        });

        foreach (string kind in new[] { "albums", "folders" })
        {
            string target = kind.TrimEnd('s');
            Route(app, "GET", kind + "/{id}/contacts", c =>
            {
                string id = SharedTarget(c, kind);
                var shares = Db.Shares.Where(s => s.Kind == target && s.TargetId == id && s.ContactId != null).ToList();
                return Json(Page(shares.Select(s =>
                {
                    var contact = ToContact(Db.Contacts.First(x => x.Id == s.ContactId));
                    if (kind == "albums") contact.AlbumAccessRules = ToRights(s); else contact.FolderAccessRules = ToRights(s);
                    return contact;
                }), 0, -1));
            });

            Route(app, "GET", kind + "/{id}/groups", c =>
            {
                string id = SharedTarget(c, kind);
                var shares = Db.Shares.Where(s => s.Kind == target && s.TargetId == id && s.GroupId != null).ToList();
                return Json(Page(shares.Select(s =>
                {
                    var group = ToGroup(Db.Groups.First(x => x.Id == s.GroupId));
                    if (kind == "albums") group.AlbumAccessRules = ToRights(s); else group.FolderAccessRules = ToRights(s);
                    return group;
                }), 0, -1));
            });

            Route(app, "PUT", kind + "/{id}/contacts/{cid}", c =>
            {
                string id = SharedTarget(c, kind);
                var rec = OwnContact(c, c.R("cid"));
                var s = Share(c, target, id, rec.Id, null);
                Invite(c, new[] { rec }, target, id, c.Json<ShareToContactRequest>());
                return Json(new ShareToContactResponse
                {
                    AlbumId = id, ContactId = rec.Id, AllowDownload = s.Download, AllowUpload = s.Upload, AllowPrintOrder = s.Print, AllowComments = s.Comments
                });
            });

            Route(app, "PUT", kind + "/{id}/groups/{gid}", c =>
            {
                string id = SharedTarget(c, kind);
                var g = OwnGroup(c, c.R("gid"));
                var s = Share(c, target, id, null, g.Id);
                Invite(c, Db.Contacts.Where(x => g.ContactIds.Contains(x.Id)).ToList(), target, id, c.Json<ShareToContactRequest>());
                return Json(new ShareToContactGroupResponse
                {
                    AlbumId = id, GroupId = g.Id, AllowDownload = s.Download, AllowUpload = s.Upload, AllowPrintOrder = s.Print, AllowComments = s.Comments
                });
            });

            Route(app, "DELETE", kind + "/{id}/contacts/{cid}", c =>
            {
                string id = SharedTarget(c, kind);
                if (Db.Shares.RemoveAll(s => s.Kind == target && s.TargetId == id && s.ContactId == c.R("cid")) == 0) throw NotFound(623);
                S.Save();
                return NoContent();
            });

            Route(app, "DELETE", kind + "/{id}/groups/{gid}", c =>
            {
                string id = SharedTarget(c, kind);
                if (Db.Shares.RemoveAll(s => s.Kind == target && s.TargetId == id && s.GroupId == c.R("gid")) == 0) throw NotFound(640);
                S.Save();
                return NoContent();
            });
        }
    }

    ContactRec OwnContact(Call c, string id) => Db.Contacts.FirstOrDefault(x => x.Id == id && x.UserId == c.Owner.Id) ?? throw NotFound(623);

    GroupRec OwnGroup(Call c, string id) => Db.Groups.FirstOrDefault(x => x.Id == id && x.UserId == c.Owner.Id) ?? throw NotFound(640);

    string GroupLabel(Call c, string label, GroupRec self)
    {
        if (string.IsNullOrWhiteSpace(label)) throw Err(400, 81, "label required");
        if (Db.Groups.Any(g => g != self && g.UserId == c.Owner.Id && Same(g.Label, label.Trim()))) throw Err(409, 639, "group name exists");
        return label.Trim();
    }

    /// <summary>Contact fields from the request; onlyUserPass contacts have a login and password but no e-mail.</summary>
    void SetContact(Call c, ContactRec rec, Contact req)
    {
        bool onlyUserPass = c.Q("onlyUserPass") == "true";
        string email = string.IsNullOrWhiteSpace(req.Email) ? null : req.Email.Trim();
        string login = string.IsNullOrWhiteSpace(req.Login) ? email : req.Login.Trim();
        if (onlyUserPass ? string.IsNullOrEmpty(login) : !IsEmail(email)) throw Err(400, 83, onlyUserPass ? "login required" : "valid e-mail required");
        if (Db.Contacts.Any(x => x != rec && x.UserId == c.Owner.Id && ((email != null && Same(x.Email, email)) || Same(x.Login, login))))
        {
            throw Err(409, 622, "a contact with this e-mail or login exists");
        }
        rec.Email = email;
        rec.Login = login;
        rec.Firstname = req.Firstname ?? rec.Firstname;
        rec.Lastname = req.Lastname ?? rec.Lastname;
        rec.Password = string.IsNullOrEmpty(req.Password) ? rec.Password ?? Store.NewGuestPassword() : req.Password;
        rec.Type = onlyUserPass ? 1 : 0;
    }

    string SharedTarget(Call c, string kind)
    {
        OwnerOnly(c);
        string id = c.R("id");
        bool found = kind == "albums" ? Db.Albums.Any(a => a.Id == id && a.UserId == c.Owner.Id) : Db.Folders.Any(f => f.Id == id && f.UserId == c.Owner.Id);
        if (!found) throw NotFound(kind == "albums" ? 638 : 636);
        return id;
    }

    ShareRec Share(Call c, string kind, string id, string contactId, string groupId)
    {
        var req = c.Json<ShareToContactRequest>();
        var s = Db.Shares.FirstOrDefault(x => x.Kind == kind && x.TargetId == id && x.ContactId == contactId && x.GroupId == groupId);
        if (s == null) Db.Shares.Add(s = new ShareRec { Kind = kind, TargetId = id, ContactId = contactId, GroupId = groupId, Created = Store.Now() });
        s.Download = req.AllowDownload;
        s.Upload = req.AllowUpload;
        s.Print = req.AllowPrintOrder;
        s.Comments = req.AllowComments;
        S.Save();
        return s;
    }

    static AlbumAccessRights ToRights(ShareRec s) => new()
    {
        AllowDownload = s.Download, AllowUpload = s.Upload, AllowPrintOrder = s.Print, AllowComments = s.Comments
    };

    /// <summary>An invitation carries what the guest log-in needs: space name, user and password.</summary>
    void Invite(Call c, IEnumerable<ContactRec> contacts, string kind, string id, ShareToContactRequest req)
    {
        if (req.Subject == null && req.Message == null) return;
        string label = kind == "album" ? Db.Albums.First(a => a.Id == id).Label : Db.Folders.First(f => f.Id == id).Label;
        foreach (var x in contacts.Where(x => IsEmail(x.Email)))
        {
            string text = $"{req.Message}\n\n{c.Owner.Email} shares the {kind} \"{label}\" with you.\nSpace: {c.Owner.SpaceName}\nUser: {x.Login}\nPassword: {x.Password}\n{c.Base}/users/{c.Owner.SpaceName}";
            S.Send(c.Owner.Email, x.Email, req.Subject ?? $"{label}", text, "invitation");
        }
        if (req.Copy) S.Send(c.Owner.Email, c.Owner.Email, req.Subject ?? label, req.Message, "invitation-copy");
    }

    void SendMessage(Call c, IEnumerable<ContactRec> contacts, string subject, string message, bool copy, string kind)
    {
        foreach (var x in contacts) S.Send(c.Owner.Email, x.Email, subject, message, kind);
        if (copy) S.Send(c.Owner.Email, c.Owner.Email, subject, message, kind + "-copy");
    }
}
