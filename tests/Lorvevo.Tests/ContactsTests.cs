/*
 * Scripts the Contacts tab through the launcher on spaces from ContactsFixture, then checks the
 * printed screens and, through List and Outbox, what reached the server. Every test starts with
 * NewSpace, and the returned dictionary is passed to Launch and List and looked up for ids such as
 * s["Family"]. In the unfiltered first-name order the rows are 1 Alice, 2 Bob, 3 Carol, 4 Dan, 5
 * Eve, 6 Family. "pick n" selects the nth numbered row, so numbers change with filter, sort and
 * search. Frank never appears, and only Alice, Bob and Carol exist on the server until a test
 * imports or creates someone.
 */
using System.Linq;
using System.Net.Http;
using Lorvevo.Core.Resources;
using Newtonsoft.Json.Linq;
using Xunit;
using static Lorvevo.Tests.LauncherOutput;

namespace Lorvevo.Tests
{
    /// <summary>
    /// DisableParallelization keeps this collection from running alongside other collections.
    /// </summary>
    [CollectionDefinition("Contacts", DisableParallelization = true)]
    public class ContactsCollection : ICollectionFixture<ContactsFixture>
    {
    }

    /// <summary>The contacts tab, on the spaces of ContactsFixture (Alice, Bob, Carol, the group Family; Dan, Eve and
    /// Frank, whose e-mail is not valid, in the phone's address book).</summary>
    [Collection("Contacts")]
    public class ContactsTests
    {
        /// <summary>
        /// Opens the tab whose list every test then works on.
        /// </summary>
        private const string Contacts = "tab Contacts\n";
        /// <summary>
        /// Ends at "= " so each caller appends its query and a newline.
        /// </summary>
        private const string Search = "tap image search.png\ntype Name or email = ";
        private readonly ContactsFixture _f;

        public ContactsTests(ContactsFixture fixture) => _f = fixture;

        /// <summary>
        /// Sorting the e-mails makes Assert.Equal independent of the order the server returns them
        /// in.
        /// </summary>
        private string[] Emails(System.Collections.Generic.Dictionary<string, string> s, string path) =>
            _f.List(s, path).Select(x => (string)x["email"]).OrderBy(x => x).ToArray();

        // Everyone, then one kind, the other order, a search
        [Fact]
        public void BrowseFilterSortAndSearch()
        {
            var s = _f.NewSpace();
            // Sort and filter settings carry over between steps. The device filter sorted
            // descending puts Eve before Dan, and switching back to everyone keeps descending
            // order, so Family comes first. The search then narrows the list to one Alice row.
            var output = _f.Launch(s, Contacts + "tap image sort_white.png\ntap " + CommonStrings.contacts_display_device + "\ntap image sort_white.png\ntap "
                + CommonStrings.sort_by_descending + "\ntap image sort_white.png\ntap " + CommonStrings.contacts_display_all + "\n" + Search + "ali\n");

            string all = After(output, "tab Contacts");
            Assert.Contains(CommonStrings.contacts_header_all_text + " (6)", all);
            Assert.Contains("1. Alice Martin | alice@example.org", all);
            Assert.Contains("4. Dan Moreau | dan@example.org", all);
            Assert.Contains("6. Family", all);
            Assert.DoesNotContain("Frank", all);
            Assert.Contains(CommonStrings.contacts_header_device_text + " (2)", After(output, "tap " + CommonStrings.contacts_display_device));
            Assert.Contains("1. Eve Lambert", After(output, "tap " + CommonStrings.sort_by_descending));
            Assert.Contains("1. Family", After(output, "tap " + CommonStrings.contacts_display_all));
            string found = After(output, "type Name or email = ali");
            Assert.Contains("(1)", found);
            Assert.Contains("Alice Martin", found);
        }

        // A new contact from the search (once with its e-mail erased), then an edit
        [Fact]
        public void CreateThenEditAContact()
        {
            var s = _f.NewSpace();
            // An e-mail search offers one new-contact row, which pick 1 takes. Validating with the
            // e-mail erased must stay on CreateContactPage. After ClearSearch, pick 2 is Bob,
            // whose edit form shows "Durand".
            var output = _f.Launch(s, Contacts + Search + "gina@example.org\npick 1\ntap " + CommonStrings.contact_option_edit + "\ntype Email = \ntap Validate\n"
                + "type Email = gina@example.org\ntype First name = Gina\ntap Validate\ntap ClearSearch\npick 2\ntap " + CommonStrings.contact_option_edit
                + "\ntype Last name = Durand-Roy\ntap Validate\n");

            Assert.Contains(CommonStrings.create_contact_title.ToUpper(), After(output, "tap " + CommonStrings.contact_option_edit));
            Assert.Contains("== CreateContactPage ==", After(output, "tap Validate"));
            // In this script the second Validate is the one with an e-mail and first name filled
            // in.
            Assert.Contains(CommonStrings.contact_creation_success, After(output, "tap Validate", 2));
            Assert.Contains("\"Durand\"", After(output, "tap " + CommonStrings.contact_option_edit, 2));
            Assert.Contains("Bob Durand-Roy", After(output, "tap Validate", 3));
            // Both the new contact and Bob's changed last name must reach the server, not only the
            // screen.
            var contacts = _f.List(s, "contacts");
            Assert.Equal("Gina", (string)contacts.First(x => (string)x["email"] == "gina@example.org")["firstname"]);
            Assert.Equal("Durand-Roy", (string)contacts.First(x => (string)x["email"] == "bob@example.org")["lastname"]);
        }

        [Fact]
        public void DeleteAContact()
        {
            var s = _f.NewSpace();
            string delete = "pick 3\ntap " + CommonStrings.contact_option_delete + "\n";
            // pick 3 is Carol. The first deletion is cancelled and Carol must remain; the second
            // is confirmed.
            var output = _f.Launch(s, Contacts + delete + "tap Cancel\n" + delete + "tap Validate\n");

            Assert.Contains("Carol Petit", After(output, "tap Cancel"));
            string after = After(output, "tap Validate");
            Assert.Contains(CommonStrings.contact_delete_success, after);
            Assert.DoesNotContain("Carol Petit", after);
            Assert.Equal(new[] { "alice@example.org", "bob@example.org" }, Emails(s, "contacts"));
        }

        [Fact]
        public void ImportOneDeviceContact()
        {
            var s = _f.NewSpace();
            // pick 4 is Dan, a phone contact. Its menu has no edit option, and importing stores
            // his last name on the server.
            var output = _f.Launch(s, Contacts + "pick 4\ntap " + CommonStrings.contact_option_import + "\n");

            Assert.DoesNotContain(CommonStrings.contact_option_edit, After(output, "pick 4"));
            Assert.Contains(CommonStrings.import_contact_success, After(output, "tap " + CommonStrings.contact_option_import));
            var dan = _f.List(s, "contacts").First(x => (string)x["email"] == "dan@example.org");
            Assert.Equal("Moreau", (string)dan["lastname"]);
        }

        // Nothing selected first; then all but one, sorted by last name
        [Fact]
        public void ImportDeviceContactsInBulk()
        {
            var s = _f.NewSpace();
            // Validate with nothing selected gives the no-selection message. Select all gives 2/2,
            // sorting by last name puts Lambert before Moreau, and pick 2 deselects Dan, so only
            // Eve is imported.
            var output = _f.Launch(s, Contacts + "tap image menu.png\ntap " + CommonStrings.share_contacts_import_contacts_option + "\ntap Validate\n"
                + "tap " + CommonStrings.select_all + "\ntap image sort_white.png\ntap " + CommonStrings.sort_by_last_name + "\npick 2\ntap Validate\n");

            Assert.Contains(CommonStrings.import_contacts_no_selection, After(output, "tap Validate"));
            Assert.Contains("(2/2)", After(output, "tap " + CommonStrings.select_all));
            string sorted = After(output, "tap " + CommonStrings.sort_by_last_name);
            Assert.Contains("1. Eve Lambert", sorted);
            Assert.Contains("2. Dan Moreau", sorted);
            Assert.Contains("(1/2)", After(output, "pick 2"));
            Assert.Contains(CommonStrings.import_contact_success, After(output, "tap Validate", 2));
            Assert.Equal(new[] { "alice@example.org", "bob@example.org", "carol@example.org", "eve@example.org" }, Emails(s, "contacts"));
        }

        // A group from the search (first without a name), members and a new one; then the edit of Family
        [Fact]
        public void CreateThenEditAGroup()
        {
            var s = _f.NewSpace();
            // Searching "Friends" offers new entries, and pick 2 opens the new group. Picks 1 and
            // 3 add Alice and Carol. Validating with an empty name gives the no-name message.
            // Searching kim's e-mail and picking it creates that contact, which becomes the third
            // member. The second half edits Family.
            var output = _f.Launch(s, Contacts + Search + "Friends\npick 2\ntap " + CommonStrings.contact_group_option_edit + "\npick 1\npick 3\n"
                + "type Enter a group name = \ntap Validate\ntype Enter a group name = Friends\ntype Name or email = kim@example.org\npick 1\ntap Validate\n"
                + "tap ClearSearch\npick 7\ntap " + CommonStrings.contact_group_option_edit + "\npick 3\npick 4\npull\ntap Validate\n");

            Assert.Contains(CommonStrings.create_group_title, After(output, "tap " + CommonStrings.contact_group_option_edit));
            Assert.Contains(CommonStrings.create_group_no_name, After(output, "tap Validate"));
            Assert.Contains(CommonStrings.contact_creation_success, After(output, "pick 1", 2));
            Assert.Contains(CommonStrings.create_group_success, After(output, "tap Validate", 2));
            var groups = _f.List(s, "groups");
            string friends = (string)groups.First(x => (string)x["label"] == "Friends")["groupid"];
            Assert.Equal(new[] { "alice@example.org", "carol@example.org", "kim@example.org" }, Emails(s, $"groups/{friends}/contacts"));

            Assert.Contains(CommonStrings.create_group_edit_title, After(output, "tap " + CommonStrings.contact_group_option_edit, 2));
            Assert.Contains(CommonStrings.edit_group_success, After(output, "tap Validate", 3));
            // The members of Family at the start are alice and bob, as
            // SendAMessageToAContactAndToAGroup shows. After the edit they are alice and carol.
            Assert.Equal(new[] { "alice@example.org", "carol@example.org" }, Emails(s, $"groups/{s["Family"]}/contacts"));
        }

        [Fact]
        public void DeleteAGroup()
        {
            var s = _f.NewSpace();
            // pick 6 is Family. Deleting the group leaves the groups list empty but keeps all
            // three contacts.
            var output = _f.Launch(s, Contacts + "pick 6\ntap " + CommonStrings.contact_group_option_delete + "\ntap Validate\n");

            Assert.Contains(CommonStrings.contact_group_delete_success, After(output, "tap Validate"));
            Assert.Empty(_f.List(s, "groups"));
            Assert.Equal(3, _f.List(s, "contacts").Count);
        }

        // To a contact, then to a group
        [Fact]
        public void SendAMessageToAContactAndToAGroup()
        {
            var s = _f.NewSpace();
            // pick 3 is Carol, and the subject is replaced before sending. pick 6 is Family, and
            // its message keeps the default subject.
            var output = _f.Launch(s, Contacts + "pick 3\ntap " + CommonStrings.contact_option_send_message + "\ntype Subject = Hi Carol\ntap Send\n"
                + "pick 6\ntap " + CommonStrings.contact_group_option_send_message + "\ntap Send\n");

            string form = After(output, "tap " + CommonStrings.contact_option_send_message);
            Assert.Contains(CommonStrings.send_message_default_subject, form);
            Assert.Contains(CommonStrings.send_message_success, After(output, "tap Send"));
            Assert.Contains("== ContactsPage", After(output, "tap Send", 2));
            var mails = _f.Outbox();
            // These matches rely on compact JSON text such as Store.Send writes, one object per
            // line with no space after the colon.
            Assert.Contains(mails, x => x.Contains("\"to\":\"carol@example.org\"") && x.Contains("Hi Carol"));
            // One mail per member, each with the default subject, is how the group message reaches
            // both members of Family.
            foreach (string member in new[] { "alice@example.org", "bob@example.org" })
                Assert.Contains(mails, x => x.Contains("\"to\":\"" + member + "\"") && x.Contains(CommonStrings.send_message_default_subject));
        }

        // Phone contacts can only be imported; a group or a contact with an e-mail can get a message
        [Fact]
        public void OptionsDependOnTheKindOfContact()
        {
            var s = _f.NewSpace();
            // pick 5 is Eve, a phone contact. Back returns to the list between the picks, so each
            // option menu is read separately.
            var output = _f.Launch(s, Contacts + "pick 5\nback\npick 1\nback\npick 6\n");

            string device = After(output, "pick 5");
            Assert.Contains(CommonStrings.contact_option_import, device);
            Assert.DoesNotContain(CommonStrings.contact_option_send_message, device);
            Assert.Contains(CommonStrings.contact_option_send_message, After(output, "pick 1"));
            Assert.Contains(CommonStrings.contact_group_option_send_message, After(output, "pick 6"));
        }

        // A search with no match offers a new group and a new contact; an e-mail offers only the contact
        [Fact]
        public void SearchOffersNewEntries()
        {
            var s = _f.NewSpace();
            var output = _f.Launch(s, Contacts + Search + "Neighbours\ntype Name or email = zoe@example.org\n");

            // A plain name gives two rows, the first showing the add icon. An e-mail query gives a
            // single row carrying that address.
            string name = After(output, "type Name or email = Neighbours");
            Assert.Contains("(2)", name);
            Assert.Contains("1. Neighbours | [image add_circle_primary.png]", name);
            string email = After(output, "type Name or email = zoe@example.org");
            Assert.Contains("(1)", email);
            Assert.Contains("zoe@example.org", email);
        }
    }
}
