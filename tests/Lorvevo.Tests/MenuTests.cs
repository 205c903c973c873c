/*
 * Drives the menu tab, the settings hub, the about page, the contact form and one help page end to
 * end. Each test appends commands, one per line, to TransfersFixture.Login, hands the script to
 * the shared fixture's Launch and checks the text printed after chosen commands, mostly through
 * TransfersFixture.After. The contact tests also read the server's outbox file to see what the
 * form actually sent.
 */
using System.IO;
using System.Text.RegularExpressions;
using Lorvevo.Core.Resources;
using Xunit;

namespace Lorvevo.Tests
{
    /// <summary>
    /// Every test class in this collection gets the same TransfersFixture instance, created once,
    /// and xUnit does not run this collection in parallel with others, so the tests share one
    /// account and server without racing on them.
    /// </summary>
    [CollectionDefinition("Menu", DisableParallelization = true)]
    public class MenuCollection : ICollectionFixture<TransfersFixture>
    {
    }

    /// <summary>Menu, settings and help, from the program's start through the launcher (TransfersFixture: ann and her space).</summary>
    [Collection("Menu")]
    public class MenuTests
    {
        private readonly TransfersFixture _f;

        public MenuTests(TransfersFixture fixture) => _f = fixture;

        /// <summary>
        /// Script prefix that signs in and opens the menu tab; Settings builds on it, so both start
        /// from the same signed-in state.
        /// </summary>
        private static string Menu => TransfersFixture.Login + $"\ntab {CommonStrings.bottom_bar_menu}";

        private static string Settings => Menu + $"\ntap {CommonStrings.menu_page_settings}";

        [Fact]
        public void MenuShowsProfileAndStorage()
        {
            string menu = TransfersFixture.After(_f.Launch(Menu), "tab " + CommonStrings.bottom_bar_menu);
            Assert.Contains("ann@example.org", menu);
            Assert.Contains(CommonStrings.menu_page_space + " ann", menu);
            Assert.Contains(CommonStrings.menu_storage, menu);
            Assert.Contains($"0{CommonStrings.gigabytes} {CommonStrings.of} 5{CommonStrings.gigabytes}", menu);
        }

        [Fact]
        public void MyAccountAndSubscriptionsOpenTheWebSiteWithTheSession()
        {
            string output = _f.Launch(Menu + $"\ntap {CommonStrings.menu_page_my_account}\ntap {CommonStrings.menu_page_my_subscriptions}");
            // [0-9a-f-]{36} matches a session id in hyphenated GUID form: 32 hex digits plus 4
            // hyphens make 36 characters.
            Assert.Matches(@"OPEN https://account\.photoshare\.example/v2/profile\?sessionid=[0-9a-f-]{36}", TransfersFixture.After(output, "tap " + CommonStrings.menu_page_my_account));
            Assert.Matches(@"OPEN https://www\.photoshare\.example/user-subscription\.php\?sessionid=[0-9a-f-]{36}", TransfersFixture.After(output, "tap " + CommonStrings.menu_page_my_subscriptions));
        }

        [Fact]
        public void GetMoreStorageOpensTheSubscriptions()
        {
            string output = _f.Launch(Menu + $"\ntap {CommonStrings.menu_get_more}");
            Assert.Contains("OPEN https://www.photoshare.example/user-subscription.php?sessionid=", TransfersFixture.After(output, "tap " + CommonStrings.menu_get_more));
        }

        // The hub, one of its web pages, and back to the menu
        [Fact]
        public void SettingsHub()
        {
            // Two backs: the first leaves the terms web page for the hub, the second leaves the
            // hub for the menu.
            string output = _f.Launch(Settings + $"\ntap {CommonStrings.settings_page_terms}\nback\nback");
            string hub = TransfersFixture.After(output, "tap " + CommonStrings.menu_page_settings);
            foreach (string row in new[] { CommonStrings.settings_page_notifications, CommonStrings.settings_page_sync_settings, CommonStrings.settings_page_connection_settings, CommonStrings.settings_page_terms, CommonStrings.settings_page_privacy, CommonStrings.delete_cache })
                Assert.Contains(row, hub);
            Assert.Contains("web page: " + Links.terms, TransfersFixture.After(output, "tap " + CommonStrings.settings_page_terms));
            // Only the text after the last "> back" is searched, so the match proves the second
            // back landed on the menu page rather than on an earlier screen.
            Assert.Contains("MenuPage", output[output.LastIndexOf("> back")..]);
        }

        // The choice is kept, and without transfer notifications an upload shows none
        [Fact]
        public void TransferNotificationsCanBeTurnedOff()
        {
            string output = _f.Launch(Settings + $@"
                tap {CommonStrings.settings_page_notifications}
                tap TransfersSwitch
                tap RemindersSwitch
                back
                tap {CommonStrings.settings_page_notifications}
                back
                back" + TransfersFixture.Upload("IMG_002.png"));
            // Slicing from the last time notifications was opened checks the reopened page, so the
            // two off switches show the choice was kept after leaving it.
            string page = output[output.LastIndexOf("> tap " + CommonStrings.settings_page_notifications)..];
            Assert.Contains("switch #TransfersSwitch: off", page);
            Assert.Contains("switch #RemindersSwitch: off", page);
            // With transfer notifications switched off above, the screen after the validate tap in
            // the appended upload commands must not carry the transfer-started text.
            Assert.DoesNotContain(CommonStrings.notification_started, TransfersFixture.After(output, "tap " + CommonStrings.validate));
        }

        // The hidden "Delete my account" row, in the same grid row, does not lie over it
        [Fact]
        public void DeleteCache()
        {
            string output = _f.Launch(Settings + $"\ntap {CommonStrings.delete_cache}");
            // Checks the hub screen itself, so the hidden account-deletion row must not be printed
            // there at all.
            Assert.DoesNotContain(CommonStrings.delete_account, TransfersFixture.After(output, "tap " + CommonStrings.menu_page_settings));
            // Regex.Escape makes the resource text match literally even if it holds regex
            // characters; ".*" lets any toast detail sit before the colon.
            Assert.Matches("toast .*: " + Regex.Escape(CommonStrings.delete_cache_success), TransfersFixture.After(output, "tap " + CommonStrings.delete_cache));
        }

        [Fact]
        public void AboutShowsTheVersion()
        {
            string about = TransfersFixture.After(_f.Launch(Menu + $"\ntap {CommonStrings.about_lorvevo}"), "tap " + CommonStrings.about_lorvevo);
            Assert.Contains("AboutPage", about);
            // Expects the release label, then a version token, then a second token in parentheses,
            // each without spaces.
            Assert.Matches(CommonStrings.release + @" \S+ \(\S+\)", about);
        }

        // Empty fields and a wrong address are refused; the message reaches the server's outbox
        [Fact]
        public void ContactUsChecksTheFormThenSends()
        {
            string output = _f.Launch(Menu + $@"
                tap {CommonStrings.menu_page_contact_us}
                tap {CommonStrings.contact_us_send}
                type {CommonStrings.contact_us_your_name} = Ann Lee
                type {CommonStrings.contact_us_your_email} = ann@
                tap {CommonStrings.contact_us_problem}
                type {CommonStrings.contact_us_your_message} = My bmp photo is refused.
                tap {CommonStrings.contact_us_send}
                type {CommonStrings.contact_us_your_email} = ann@example.org
                tap {CommonStrings.contact_us_send}");
            // Splitting on the send line gives sends[0] as everything before the first send and
            // sends[1] to sends[3] as the screens after the three sends: empty form, then an email
            // with nothing after the @, then a valid one.
            string[] sends = output.Split("> tap " + CommonStrings.contact_us_send + "\n");
            Assert.Contains(CommonStrings.contact_us_required_field, sends[1]);
            Assert.Contains(CommonStrings.contact_us_invalid_email, sends[2]);
            Assert.Matches("toast .*: " + Regex.Escape(CommonStrings.contact_us_send_ok), sends[3]);
            string outbox = File.ReadAllText(_f.Server.OutboxPath);
            // The subject is the chosen topic followed, in parentheses, by where the form was
            // opened, here the menu.
            Assert.Contains($"\"subject\":\"{CommonStrings.contact_us_problem} (Menu)\"", outbox);
            Assert.Contains("Ann Lee <ann@example.org>", outbox);
        }

        // The Transfers options menu opens its help page, whose "Contact us" names it
        [Fact]
        public void HelpPageFromAnOptionsMenu()
        {
            string output = _f.Launch(TransfersFixture.Login + $@"
                tab {CommonStrings.bottom_bar_transfers}
                tap menu.png
                tap {CommonStrings.all_options_help}
                tap {CommonStrings.help_contact_us}
                type {CommonStrings.contact_us_your_name} = Ann
                type {CommonStrings.contact_us_your_message} = How do transfers work?
                tap {CommonStrings.contact_us_send}
                tap {CommonStrings.help_close}");
            string help = TransfersFixture.After(output, "tap " + CommonStrings.all_options_help);
            Assert.Contains("HelpPage", help);
            Assert.Contains(CommonStrings.help_title_transfers, help);
            Assert.Contains(CommonStrings.help_text_transfers, help);
            // Opened from help, the subject carries the help topic in parentheses instead.
            Assert.Contains($"({CommonStrings.help_title_transfers})", File.ReadAllText(_f.Server.OutboxPath));
            // Closing help returns to the page that opened it.
            Assert.Contains("TransfersPage", TransfersFixture.After(output, "tap " + CommonStrings.help_close));
        }
    }
}
