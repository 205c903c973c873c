/*
 * Runs the app end to end through the launcher against the local server that AccessFixture seeds,
 * covering onboarding, sign-in, registration, guest invitations, logout, the exit prompt on back,
 * and maintenance mode. The fixture constructor registers alice and bob over HTTP, signs alice in,
 * gives her two albums and a contact carol, and shares only Holidays with carol. Each test passes
 * Launch a newline-separated command script, which runs on a new data folder, so one test's phone
 * state never reaches another. Assertions read the launcher's printed transcript, sliced with
 * After so each check sees only what followed a given command. All tests in the collection share
 * one server, so an account registered in one test (dave) stays for the others.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Lorvevo.Core.Resources;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lorvevo.Tests
{
    /// <summary>The server stand-in with two members (alice: two albums, one shared with her contact carol; bob) for the
    /// access and account jobs, which run the app from its start through the launcher, each on a fresh phone.</summary>
    public sealed class AccessFixture : JobsServerFixture
    {

        /// <summary>
        /// xUnit builds an ICollectionFixture once per collection, so this seeding runs once for
        /// all tests below. Family is never shared, and the guest tests depend on that.
        /// </summary>
        public AccessFixture() : base("jobs9")
        {
            Post("auth/register", new { email = "alice@example.org", password = "alice-pass", newsletter = false, langCode = "en" });
            Post("auth/register", new { email = "bob@example.org", password = "bob-pass1", newsletter = false, langCode = "en" });
            // The session id from login authenticates the album, contact and share calls that
            // follow; the two register calls before it send none.
            string sid = (string)Post("auth/login", new { login = "alice@example.org", password = "alice-pass" })["sessionid"];
            string holidays = (string)Post("albums", new { label = "Holidays" }, sid)["albumid"];
            Post("albums", new { label = "Family" }, sid);
            string carol = (string)Post("contacts", new { firstname = "Carol", login = "carol", email = "carol@example.org", password = "carol-pass" }, sid)["contactid"];
            // The album id from the create response and the new contact id name the share: carol
            // gets Holidays with download and comments allowed.
            Send(HttpMethod.Put, $"albums/{holidays}/contacts/{carol}", new { allowDownload = true, allowComments = true }, sid);
        }

        public JObject Post(string path, object body, string sid = null) => Send(HttpMethod.Post, path, body, sid);

        /// <summary>Starts the app on a new phone (data folder), types the commands, quits; returns what the launcher printed.</summary>
        public (string Output, int ExitCode) Launch(string commands, string remoteConfig = null)
        {
            // A folder named "phone-" plus a GUID in "N" form (32 hex digits, no hyphens) makes
            // each launch a first install, so every script starts on the onboarding carousel. The
            // script is split on '\n', one launcher command per line. LORVEVO_REMOTE_CONFIG is set
            // to an empty string unless a test passes a value such as MaintenanceMode=true.
            var run = LauncherProcess.Run(["--data", Path.Combine(Dir, "phone-" + Guid.NewGuid().ToString("N")), "--server", Server.BaseUrl], commands.Split('\n'),
                [("LORVEVO_REMOTE_CONFIG", remoteConfig ?? "")]);
            return (run.Output, run.ExitCode);
        }
    }

    /// <summary>
    /// This name has to match the Collection attribute on AccessAndAccountTests, so that the tests
    /// receive this shared AccessFixture.
    /// </summary>
    [CollectionDefinition("AccessAndAccount")]
    public class AccessAndAccountCollection : ICollectionFixture<AccessFixture>
    {
    }

    [Collection("AccessAndAccount")]
    public class AccessAndAccountTests
    {
        /// <summary>
        /// Two swipes reach the last carousel page, and "got it" then opens LoginPage, as
        /// FirstLaunchShowsOnboardingThenLogin checks.
        /// </summary>
        private static readonly string Onboarded = "swipe left\nswipe left\ntap " + CommonStrings.on_boarding_got_it;
        private readonly AccessFixture _f;

        public AccessAndAccountTests(AccessFixture fixture) => _f = fixture;

        /// <summary>
        /// The slice starts at the last "&gt; command" plus its length and 2 for the "&gt; "
        /// prompt. For "&gt; back\nLoginPage" and "back" it returns "\nLoginPage". Since it uses
        /// the last occurrence, a repeated command is read after its final use.
        /// </summary>
        private static string After(string output, string command) => output[(output.LastIndexOf("> " + command) + command.Length + 2)..];

        /// <summary>
        /// login_sign_in is tapped twice: first on LoginPage to open the sign-in choice, then to
        /// submit the form. After(…, "tap " + login_sign_in) therefore reads the result of the
        /// submit.
        /// </summary>
        private static string Login(string email, string password) => $@"
            {Onboarded}
            tap {CommonStrings.login_sign_in}
            tap {CommonStrings.login_my_account}
            type {CommonStrings.login_email} = {email}
            type {CommonStrings.login_password} = {password}
            tap {CommonStrings.login_sign_in}";

        // the first sign-in on a phone offers the backup settings (My space), skipped here
        private static string LoginAndSkip(string email, string password) => Login(email, password) + "\ntap " + CommonStrings.sync_settings_skip;

        [Fact]
        public void FirstLaunchShowsOnboardingThenLogin()
        {
            var (output, _) = _f.Launch($"swipe left\nswipe left\ntap {CommonStrings.on_boarding_got_it}");
            // IndexOf takes the first swipe, so this covers only what the app showed before any
            // command.
            Assert.Contains("OnBoardingPage", output[..output.IndexOf("> swipe left")]);
            // After takes the last of the two swipes, so after two swipes the carousel reports its
            // third and final page.
            Assert.Contains("carousel: 3 of 3", After(output, "swipe left"));
            Assert.Contains("LoginPage", After(output, "tap " + CommonStrings.on_boarding_got_it));
        }

        [Fact]
        public void TermsAndPrivacyOpenInAWebPage()
        {
            // back returns from the terms web page to LoginPage. Sign in is then tapped so the
            // privacy link is reached on the page it opens.
            var (output, _) = _f.Launch($"{Onboarded}\ntap {CommonStrings.login_terms}\nback\ntap {CommonStrings.login_sign_in}\ntap {CommonStrings.login_privacy}");
            string terms = After(output, "tap " + CommonStrings.login_terms);
            Assert.Contains("WebPage", terms);
            // An in-app WebPage prints "web page: " plus its address.
            // ForgotPasswordOpensTheWebSite instead expects "OPEN ", the form for a link handed
            // outside the app.
            Assert.Contains("web page: " + Links.terms, terms);
            Assert.Contains("LoginPage", After(output, "back"));
            Assert.Contains("web page: " + Links.privacy, After(output, "tap " + CommonStrings.login_privacy));
        }

        [Fact]
        public void RegisterThenSignInFromAccountCreated()
        {
            var (output, _) = _f.Launch($@"
                {Onboarded}
                tap {CommonStrings.login_not_registered}
                type {CommonStrings.login_email} = dave@example.org
                type {CommonStrings.login_password} = dave-pass
                type {CommonStrings.register_password_confirm} = dave-pass
                tap {CommonStrings.register_read_conditions}
                tap {CommonStrings.register_sign_up}
                tap {CommonStrings.account_created_sign_in}
                tap {CommonStrings.sync_settings_skip}");
            // The created-account page must show the new address's user part, dave. This account
            // now exists on the shared server for the rest of the collection.
            string created = After(output, "tap " + CommonStrings.register_sign_up);
            Assert.Contains("AccountCreatedPage", created);
            Assert.Contains("dave", created);
            // Skipping the backup offer shown at first sign-in lands on the tabbed main screen.
            Assert.Contains("tabs:", After(output, "tap " + CommonStrings.sync_settings_skip));
        }

        [Fact]
        public void LogInWithEmailAndPassword()
        {
            var (output, _) = _f.Launch(LoginAndSkip("alice@example.org", "alice-pass"));
            string space = After(output, "tap " + CommonStrings.sync_settings_skip);
            Assert.Contains("tabs:", space);
            Assert.Contains("Holidays", space);
            Assert.Contains("Family", space);
        }

        [Fact]
        public void ForgotPasswordOpensTheWebSite()
        {
            var (output, _) = _f.Launch($"{Onboarded}\ntap {CommonStrings.login_sign_in}\ntap {CommonStrings.login_my_account}\ntap {CommonStrings.login_forgot_password}");
            Assert.Contains("OPEN " + Links.forgot_pass, output);
        }

        [Fact]
        public void LogInAsGuestByInvitation()
        {
            // The invitation form takes a space name, user name and password. With no skip step,
            // the assertion right after sign-in expects the tabs at once.
            var (output, _) = _f.Launch($@"
                {Onboarded}
                tap {CommonStrings.login_sign_in}
                tap {CommonStrings.login_got_invitation}
                type {CommonStrings.login_spacename} = alice
                type {CommonStrings.login_username} = carol
                type {CommonStrings.login_password} = carol-pass
                tap {CommonStrings.login_sign_in}");
            string space = After(output, "tap " + CommonStrings.login_sign_in);
            Assert.Contains("tabs:", space);
            Assert.Contains("Holidays", space);
            // carol has a share on Holidays only, so the other album must not appear.
            Assert.DoesNotContain("Family", space);
        }

        [Fact]
        public void LogOutReturnsToLogin()
        {
            var (output, _) = _f.Launch(LoginAndSkip("alice@example.org", "alice-pass") + $"\ntab {CommonStrings.bottom_bar_menu}\ntap {CommonStrings.menu_page_logout}");
            Assert.Contains("LoginPage", After(output, "tap " + CommonStrings.menu_page_logout));
        }

        [Fact]
        public void BackOnTheLoginPageAsksBeforeQuitting()
        {
            // The first back opens the exit prompt and cancel keeps LoginPage. The second back,
            // confirmed, quits, so "show" is never echoed and the exit code is 0. After(output,
            // "back") reads the last back, which must show the prompt too.
            var (output, exitCode) = _f.Launch($"{Onboarded}\nback\ntap {CommonStrings.cancel}\nback\ntap {CommonStrings.validate}\nshow");
            Assert.Contains(CommonStrings.confirm_exit, After(output, "back"));
            Assert.Contains("LoginPage", After(output, "tap " + CommonStrings.cancel));
            Assert.DoesNotContain("> show", output);
            Assert.Equal(0, exitCode);
        }

        [Fact]
        public void BackOnEveryTabRootAsksBeforeQuittingButNotOnAPushedPage()
        {
            string[] tabs = { CommonStrings.bottom_bar_my_gallery, CommonStrings.bottom_bar_my_space, CommonStrings.bottom_bar_contact, CommonStrings.bottom_bar_transfers, CommonStrings.bottom_bar_menu };
            // Each of the five tabs gets "tab, back, cancel". The script then opens Settings from
            // the menu tab, the last one visited, and presses back there.
            var (output, _) = _f.Launch(LoginAndSkip("alice@example.org", "alice-pass") + "\n"
                + string.Concat(tabs.Select(t => $"tab {t}\nback\ntap {CommonStrings.cancel}\n")) + $"tap {CommonStrings.menu_page_settings}\nback");
            foreach (string tab in tabs)
            {
                // Starting from the last visit to this tab and then its first back, the text up to
                // the following cancel must contain the exit prompt.
                string back = output[output.LastIndexOf("> tab " + tab)..];
                back = back[back.IndexOf("> back")..];
                Assert.Contains(CommonStrings.confirm_exit, back[..back.IndexOf("> tap " + CommonStrings.cancel)]);
            }
            // The last back in the script is the one on Settings. It must return to MenuPage
            // without asking to quit.
            string fromSettings = After(output, "back");
            Assert.Contains("MenuPage", fromSettings);
            Assert.DoesNotContain(CommonStrings.confirm_exit, fromSettings);
        }

        [Fact]
        public void MaintenanceModeShowsAPopupThatClosesTheApp()
        {
            // With MaintenanceMode=true the popup appears after sign-in, and closing it ends the
            // app, so "show" never runs. The second launch passes false and must show no popup.
            var (output, _) = _f.Launch(Login("bob@example.org", "bob-pass1") + $"\ntap {CommonStrings.maintenance_close}\nshow", "MaintenanceMode=true");
            Assert.Contains(CommonStrings.maintenance_title, After(output, "tap " + CommonStrings.login_sign_in));
            Assert.DoesNotContain("> show", output);
            var normal = _f.Launch(Login("bob@example.org", "bob-pass1"), "MaintenanceMode=false").Output;
            Assert.DoesNotContain(CommonStrings.maintenance_title, normal);
        }

        // rules and error paths
        [Fact]
        public void WrongPasswordShowsTheToastAndStays()
        {
            var (output, _) = _f.Launch(Login("alice@example.org", "not-her-pass"));
            string after = After(output, "tap " + CommonStrings.login_sign_in);
            Assert.Contains(CommonStrings.toast_error_wrong_user_pass, after);
            // A wrong password keeps the e-mail login page, LoginMyAccountPage, with the
            // wrong-credentials toast.
            Assert.Contains("LoginMyAccountPage", after);
        }

        [Fact]
        public void SignInWaitsForBothFields()
        {
            var (output, _) = _f.Launch($@"
                {Onboarded}
                tap {CommonStrings.login_sign_in}
                tap {CommonStrings.login_my_account}
                type {CommonStrings.login_email} = alice@example.org");
            // With only the e-mail typed, the launcher prints the sign-in button followed by
            // "(disabled)".
            Assert.Contains($"[{CommonStrings.login_sign_in}] (disabled)", After(output, "type " + CommonStrings.login_email));
        }

        [Fact]
        public void RegisterRejectsMismatchedPasswordsAndTakenEmails()
        {
            // In the interpolated verbatim string, {{0}} becomes a literal {0}, which
            // string.Format fills later. With "other-pass" the confirm field differs from
            // alice-pass; with "alice-pass" it matches, so only the taken address can fail.
            string register = $@"
                {Onboarded}
                tap {CommonStrings.login_not_registered}
                type {CommonStrings.login_email} = alice@example.org
                type {CommonStrings.login_password} = alice-pass
                type {CommonStrings.register_password_confirm} = {{0}}
                tap {CommonStrings.register_read_conditions}
                tap {CommonStrings.register_sign_up}";
            string mismatch = After(_f.Launch(string.Format(register, "other-pass")).Output, "tap " + CommonStrings.register_sign_up);
            Assert.Contains(CommonStrings.register_password_mismatch, mismatch);
            Assert.Contains("RegisterPage", mismatch);
            string taken = After(_f.Launch(string.Format(register, "alice-pass")).Output, "tap " + CommonStrings.register_sign_up);
            // A taken e-mail must show some toast and keep RegisterPage. The toast's text is not
            // checked.
            Assert.Contains("toast", taken);
            Assert.Contains("RegisterPage", taken);
        }

        [Fact]
        public void GuestWithWrongSpaceIsRefused()
        {
            // carol is a contact in alice's space, not bob's, so the same login under space bob
            // gets the wrong-credentials toast and stays on LoginInvitationPage.
            var (output, _) = _f.Launch($@"
                {Onboarded}
                tap {CommonStrings.login_sign_in}
                tap {CommonStrings.login_got_invitation}
                type {CommonStrings.login_spacename} = bob
                type {CommonStrings.login_username} = carol
                type {CommonStrings.login_password} = carol-pass
                tap {CommonStrings.login_sign_in}");
            string after = After(output, "tap " + CommonStrings.login_sign_in);
            Assert.Contains(CommonStrings.toast_error_wrong_user_pass, after);
            Assert.Contains("LoginInvitationPage", after);
        }
    }
}
