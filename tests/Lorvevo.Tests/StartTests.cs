using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Lorvevo.Services;
using Xunit;
using Settings = Microsoft.Maui.Storage.Preferences;

namespace Lorvevo.Tests
{
    /// <summary>The program started as on a phone: the launcher (stubs/Launcher, referenced by this project) creates
    /// MainApplication and MainActivity in its own process, on a data folder of its own, against the stand-in server.</summary>
    [Collection("RestClient")]
    public class StartTests
    {
        private readonly ServerFixture _fixture;

        public StartTests(ServerFixture fixture)
        {
            _fixture = fixture;
            Settings.Default.Set(MobileRestClient.BaseUrlKey, fixture.Server.BaseUrl);
        }

        private static string NewFolder(string name) => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>Runs the launcher on the folders, types the commands then "quit", and returns what it printed.</summary>
        private string Launch(string data, string device, params string[] commands)
        {
            var run = LauncherProcess.Run(["--data", data, "--device", device, "--server", _fixture.Server.BaseUrl], commands);
            Assert.True(run.ExitCode == 0, "launcher exit code " + run.ExitCode + ": " + run.Errors);
            return run.Output;
        }

        /// <summary>The page headers the launcher printed ("== LoginPage ==" lines), in order.</summary>
        private static List<string> Pages(string output) =>
            output.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("== ")).ToList();

        [Fact]
        public void FreshDataFolder_ShowsOnboardingOrLogin()
        {
            string data = NewFolder("lorvevo-start"), device = NewFolder("lorvevo-device");
            try
            {
                string output = Launch(data, device);
                Assert.StartsWith("Lorvevo launcher", output);
                string first = Pages(output).FirstOrDefault();
                Assert.True(first != null && (first.Contains("OnBoardingPage") || first.Contains("LoginPage")), "first screen: " + output);
                Assert.DoesNotContain("! app error", output);
                Assert.DoesNotContain("tabs:", output);
            }
            finally
            {
                Directory.Delete(data, true);
                Directory.Delete(device, true);
            }
        }

        [Fact]
        public async Task StoredSession_ShowsMainTabs()
        {
            string data = NewFolder("lorvevo-start"), device = NewFolder("lorvevo-device");
            try
            {
                // first launch on a fresh phone, then a session stored as the app's login stores it (its preferences file)
                Launch(data, device);
                var client = new MobileRestClient(new AnalyticsService(null));
                string email = $"user{Guid.NewGuid():N}@example.org";
                await client.RegisterUser(email, "secret-1", false, "en", CancellationToken.None);
                Assert.True((await client.Login(email, "secret-1", null, CancellationToken.None)).Result);
                string prefsFile = Path.Combine(data, "AppData", "preferences.json");
                var prefs = File.Exists(prefsFile) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(prefsFile)) : new Dictionary<string, string>();
                foreach (string key in new[] { "session_id", "user_email", "space_name", "login_type" })
                    prefs[key] = Settings.Default.Get(key, "");
                prefs["first_launch_ever"] = "False"; // a returning user: no first-use backup setup over the tabs
                File.WriteAllText(prefsFile, JsonSerializer.Serialize(prefs));

                string output = Launch(data, device);
                string tabs = output.Split('\n').FirstOrDefault(l => l.StartsWith("tabs: "));
                Assert.True(tabs != null, "no main tabs: " + output);
                Assert.Equal(5, tabs.Split(" | ").Length);
                Assert.DoesNotContain(Pages(output), p => p.Contains("LoginPage") || p.Contains("OnBoardingPage"));
            }
            finally
            {
                Directory.Delete(data, true);
                Directory.Delete(device, true);
            }
        }
    }
}
