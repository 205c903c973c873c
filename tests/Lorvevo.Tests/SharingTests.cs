using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Lorvevo.Core.Resources;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lorvevo.Tests.LauncherOutput;

namespace Lorvevo.Tests
{
    /// <summary>The server stand-in for the sharing and contacts jobs. Each test gets its own space: the albums Summer and Winter,
    /// the folder Holidays, the contacts Alice, Bob and Carol, the group Family (Alice, Bob); its phone's address book
    /// holds Dan and Eve, and Frank whose e-mail is not valid.</summary>
    public sealed class ContactsFixture : JobsServerFixture
    {

        public ContactsFixture() : base("jobs13") { }

        /// <summary>A member's space and the ids of what it holds (Summer, Winter, Holidays, Alice, Bob, Carol, Family, session).</summary>
        public Dictionary<string, string> NewSpace()
        {
            // A unique address per call keeps spaces apart, since every test shares this fixture's
            // server.
            string email = $"u{Guid.NewGuid():N}@example.org";
            string sid = Register(email, "secret-1");
            var ids = new Dictionary<string, string> { ["email"] = email, ["session"] = sid };
            // Ids are keyed by the names the tests use, so Share can look up both sides by name.
            ids["Summer"] = (string)Send(HttpMethod.Post, "albums", new { label = "Summer" }, sid)["albumid"];
            ids["Winter"] = (string)Send(HttpMethod.Post, "albums", new { label = "Winter" }, sid)["albumid"];
            ids["Holidays"] = (string)Send(HttpMethod.Post, "folders/root/folders", new { label = "Holidays" }, sid)["folderid"];
            foreach (var (first, last) in new[] { ("Alice", "Martin"), ("Bob", "Durand"), ("Carol", "Petit") })
                ids[first] = (string)Send(HttpMethod.Post, "contacts", new { firstname = first, lastname = last, email = first.ToLower() + "@example.org" }, sid)["contactid"];
            ids["Family"] = (string)Send(HttpMethod.Post, "groups", new { label = "Family" }, sid)["groupid"];
            // Family holds Alice and Bob; Carol stays outside every group.
            Send(HttpMethod.Put, $"groups/{ids["Family"]}/contacts/{ids["Alice"]}", null, sid);
            Send(HttpMethod.Put, $"groups/{ids["Family"]}/contacts/{ids["Bob"]}", null, sid);
            return ids;
        }

        /// <summary>Shares an album or folder ("albums"/"folders") with a contact or group ("contacts"/"groups"), download only.</summary>
        public void Share(Dictionary<string, string> s, string kind, string target, string who, string name) =>
            Send(HttpMethod.Put, $"{kind}/{s[target]}/{who}/{s[name]}", new { allowDownload = true }, s["session"]);

        /// <summary>
        /// The list endpoints return their items under "list".
        /// </summary>
        public JArray List(Dictionary<string, string> s, string path) => (JArray)Send(HttpMethod.Get, path, null, s["session"])["list"];

        /// <summary>
        /// No outbox file exists until the first mail is sent, so this returns an empty array until
        /// then.
        /// </summary>
        public string[] Outbox() => File.Exists(Server.OutboxPath) ? File.ReadAllLines(Server.OutboxPath) : Array.Empty<string>();

        /// <summary>Starts the app on a new phone, signs the member in, types the commands, quits; returns what the launcher printed.</summary>
        public string Launch(Dictionary<string, string> s, string commands)
        {
            // Each launch gets fresh data and device folders, so nothing from earlier launches
            // carries over.
            string phone = Path.Combine(Dir, "phone-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(phone + "-device");
            // Dan has a phone number, Eve has none, and Frank's e-mail is not valid.
            File.WriteAllText(Path.Combine(phone + "-device", "contacts.txt"), "Dan;Moreau;dan@example.org;0600000001\nEve;Lambert;eve@example.org\nFrank;Roux;not-an-email\n");
            // The sign-in commands come before the test's own commands, and the script is split
            // into one command per line.
            return LauncherProcess.Run(["--data", phone, "--device", phone + "-device", "--server", Server.BaseUrl], (SignIn(s["email"], "secret-1") + commands).Split('\n')).Output;
        }
    }

    /// <summary>
    /// The server and its outbox are shared, and every space uses the same contact addresses, so
    /// tests running at the same time could read each other's mails.
    /// </summary>
    [CollectionDefinition("Sharing", DisableParallelization = true)]
    public class SharingCollection : ICollectionFixture<ContactsFixture>
    {
    }

    [Collection("Sharing")]
    public class SharingTests
    {
        /// <summary>
        /// Scripts that open the sharing page of Summer from the album list and of Holidays from
        /// its folder menu.
        /// </summary>
        private const string OpenSummer = "longpress Summer\ntap Share album\n";
        private const string OpenHolidays = "tap Holidays\ntap image menu.png\ntap Share folder\n";
        private readonly ContactsFixture _f;

        public SharingTests(ContactsFixture fixture) => _f = fixture;

        /// <summary>
        /// Gives null when the address is not among the recipients.
        /// </summary>
        private static JObject Recipient(JArray list, string email) => (JObject)list.FirstOrDefault(x => (string)x["email"] == email);

        [Fact]
        public void SeeWhoAnAlbumOrFolderIsSharedWith()
        {
            var s = _f.NewSpace();
            _f.Share(s, "albums", "Summer", "contacts", "Alice");
            _f.Share(s, "albums", "Summer", "groups", "Family");
            _f.Share(s, "folders", "Holidays", "contacts", "Carol");
            // The cancel image closes each sharing page before the next one is opened; Winter has
            // no shares.
            var output = _f.Launch(s, OpenSummer + "tap image cancel.png\nlongpress Winter\ntap Share album\ntap image cancel.png\n" + OpenHolidays);

            string summer = After(output, "tap Share album");
            Assert.Contains("== ManageSharingPage ==", summer);
            Assert.Contains(CommonStrings.manage_sharing_shared_with, summer);
            // Groups are listed before contacts.
            Assert.Contains("1. Family | [#options]", summer);
            Assert.Contains("2. Alice Martin | alice@example.org | [#options]", summer);
            // The second "tap Share album" opens Winter, which is not shared with anyone.
            Assert.Contains(CommonStrings.manage_sharing_empty_title, After(output, "tap Share album", 2));
            string holidays = After(output, "tap Share folder");
            Assert.Contains("Holidays", holidays);
            Assert.Contains("1. Carol Petit | carol@example.org", holidays);
        }

        // Contacts, a group and a phone contact, with the comments right; the invited contact can sign in as a guest
        [Fact]
        public void ShareAnAlbumByInvitation()
        {
            var s = _f.NewSpace();
            // CommentsButton turns comments on, which is checked on Alice's rights below.
            var output = _f.Launch(s, OpenSummer + "tap Share with contacts\npick 1\npick 4\npick 6\ntap Continue\ntap CommentsButton\ntap Continue\ntap Share\n");

            Assert.Contains("== SharingRightsPage ==", After(output, "tap Continue"));
            string invitation = After(output, "tap Continue", 2);
            Assert.Contains("'Summer' " + CommonStrings.share_invitation_default_subject, invitation);
            string shared = After(output, "tap Share");
            Assert.Contains(CommonStrings.share_invitation_success, shared);
            Assert.Contains("Family", shared);
            Assert.Contains("Dan Moreau", shared);

            var contacts = _f.List(s, $"albums/{s["Summer"]}/contacts");
            Assert.True((bool)Recipient(contacts, "alice@example.org")["albumAccessRules"]["allowComments"]);
            Assert.NotNull(Recipient(contacts, "dan@example.org"));
            Assert.Single(_f.List(s, $"albums/{s["Summer"]}/groups"));
            var mail = _f.Outbox().Last(x => x.Contains("\"to\":\"dan@example.org\""));
            // The password is the 8 characters after "Password: " in Dan's invitation mail.
            string password = mail.Split("Password: ")[1][..8];
            // A guest signs in to the space named by the local part of the owner's e-mail.
            var guest = _f.Send(HttpMethod.Post, "auth/login", new { login = "dan@example.org", password, spaceName = s["email"].Split('@')[0] });
            Assert.NotNull(guest["sessionid"]);
        }

        // A folder, with an e-mail typed in the search
        [Fact]
        public void ShareAFolderWithATypedEmail()
        {
            var s = _f.NewSpace();
            // A typed address that is in neither the contacts nor the address book can still be
            // picked.
            var output = _f.Launch(s, OpenHolidays + "tap Share with contacts\ntap image search.png\ntype Name or email = nina@example.org\npick 1\ntap Continue\ntap Continue\ntap Share\n");

            Assert.Contains(CommonStrings.share_folder_invitation_success, After(output, "tap Share"));
            Assert.Contains("nina@example.org", After(output, "tap Share"));
            Assert.NotNull(Recipient(_f.List(s, $"folders/{s["Holidays"]}/contacts"), "nina@example.org"));
            Assert.Contains(_f.Outbox(), x => x.Contains("\"to\":\"nina@example.org\"") && x.Contains("'Holidays' " + CommonStrings.share_invitation_folder_subject));
        }

        [Fact]
        public void ChangeARecipientsRights()
        {
            var s = _f.NewSpace();
            _f.Share(s, "albums", "Summer", "contacts", "Alice");
            // PrintButton turns printing on; download stays on from the earlier share.
            var output = _f.Launch(s, OpenSummer + "pick 1\ntap " + CommonStrings.contact_option_modify_rights + "\ntap PrintButton\ntap Validate\n");

            Assert.Contains(CommonStrings.sharing_rights_edit_title, After(output, "tap " + CommonStrings.contact_option_modify_rights));
            Assert.Contains(CommonStrings.sharing_modified_ok, After(output, "tap Validate"));
            var rights = Recipient(_f.List(s, $"albums/{s["Summer"]}/contacts"), "alice@example.org")["albumAccessRules"];
            Assert.True((bool)rights["allowPrintOrder"]);
            Assert.True((bool)rights["allowDownload"]);
        }

        // One recipient (after a cancelled confirmation), then everyone
        [Fact]
        public void RemoveOneRecipientThenEveryone()
        {
            var s = _f.NewSpace();
            _f.Share(s, "folders", "Holidays", "contacts", "Alice");
            _f.Share(s, "folders", "Holidays", "contacts", "Bob");
            _f.Share(s, "folders", "Holidays", "groups", "Family");
            // Family, Alice, Bob is the list order, so pick 3 is Bob.
            string removeBob = "pick 3\ntap " + CommonStrings.contact_option_remove_share + "\n";
            // The first removal is cancelled, so Bob is still listed afterwards.
            var output = _f.Launch(s, OpenHolidays + removeBob + "tap Cancel\n" + removeBob + "tap Validate\ntap image menu.png\ntap "
                + CommonStrings.manage_sharing_remove_all + "\ntap Validate\n");

            Assert.Contains("3. Bob Durand", After(output, "tap Cancel"));
            string afterOne = After(output, "tap Validate");
            Assert.Contains(CommonStrings.manage_sharing_remove_success, afterOne);
            Assert.DoesNotContain("Bob Durand", afterOne);
            // The second Validate confirms removing everyone, which leaves the empty-folder text.
            Assert.Contains(CommonStrings.manage_sharing_empty_folder_title, After(output, "tap Validate", 2));
            Assert.Empty(_f.List(s, $"folders/{s["Holidays"]}/contacts"));
            Assert.Empty(_f.List(s, $"folders/{s["Holidays"]}/groups"));
        }

        // A message to one recipient (first with no subject), then an update alert to all
        [Fact]
        public void MessageOneRecipientThenAlertAll()
        {
            var s = _f.NewSpace();
            _f.Share(s, "albums", "Summer", "contacts", "Alice");
            _f.Share(s, "albums", "Summer", "contacts", "Carol");
            // The empty subject is refused and the page stays open; the second send returns to the
            // sharing page, and the update alert then goes to every recipient.
            var output = _f.Launch(s, OpenSummer + "pick 1\ntap " + CommonStrings.contact_option_send_message + "\ntype Subject = \ntap Send\n"
                + "type Subject = Look at Summer\ntap Send\ntap image menu.png\ntap " + CommonStrings.manage_sharing_option_alert_update + "\ntap Send\n");

            Assert.Contains(CommonStrings.message_contacts_no_text, After(output, "tap Send"));
            Assert.Contains("== ManageSharingPage ==", After(output, "tap Send", 2));
            Assert.Contains(CommonStrings.manage_sharing_title_alert_update, After(output, "tap " + CommonStrings.manage_sharing_option_alert_update));
            var mails = _f.Outbox();
            Assert.Contains(mails, x => x.Contains("\"to\":\"alice@example.org\"") && x.Contains("Look at Summer"));
            Assert.DoesNotContain(mails, x => x.Contains("\"to\":\"carol@example.org\"") && x.Contains("Look at Summer"));
            string update = "'Summer' " + CommonStrings.share_invitation_album_subject_update;
            Assert.Contains(mails, x => x.Contains("\"to\":\"alice@example.org\"") && x.Contains(update));
            Assert.Contains(mails, x => x.Contains("\"to\":\"carol@example.org\"") && x.Contains(update));
        }

        // The selection and the invitation each need a recipient (the wait lets the first toast go: a toast is not repeated at once);
        // cancelling the invitation goes back past the rights and the selection to the sharing page
        [Fact]
        public void SharingNeedsARecipient()
        {
            var s = _f.NewSpace();
            var output = _f.Launch(s, OpenSummer + "tap Share with contacts\ntap Continue\npick 2\ntap Continue\ntap Continue\ntap image cancel_circle_small_white.png\nwait 4\ntap Share\ntap " + CommonStrings.cancel + "\n");

            string noSelection = After(output, "tap Continue");
            Assert.Contains(CommonStrings.share_contacts_no_selection, noSelection);
            Assert.Contains("== ContactsPage", noSelection);
            string noRecipient = After(output, "tap Share");
            Assert.Contains(CommonStrings.share_contacts_no_selection, noRecipient);
            Assert.Contains("== ShareInvitationPage ==", noRecipient);
            Assert.Contains("== ManageSharingPage ==", After(output, "tap " + CommonStrings.cancel));
            Assert.Empty(_f.List(s, $"albums/{s["Summer"]}/contacts"));
        }

        // Rights changes and messages keep each recipient's other rights
        [Fact]
        public void MessagesKeepTheRights()
        {
            var s = _f.NewSpace();
            // Rights are set directly, with download off, so a reset to the share defaults would
            // show up.
            _f.Send(HttpMethod.Put, $"albums/{s["Summer"]}/contacts/{s["Alice"]}", new { allowDownload = false, allowComments = true, allowPrintOrder = true }, s["session"]);
            _f.Launch(s, OpenSummer + "pick 1\ntap " + CommonStrings.contact_option_send_message + "\ntap Send\n");

            var rights = Recipient(_f.List(s, $"albums/{s["Summer"]}/contacts"), "alice@example.org")["albumAccessRules"];
            Assert.False((bool)rights["allowDownload"]);
            Assert.True((bool)rights["allowComments"]);
            Assert.True((bool)rights["allowPrintOrder"]);
        }
    }
}
