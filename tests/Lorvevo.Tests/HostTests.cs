/*
 * Runs the launcher against a local server with one registered member to check host behaviour:
 * runtime permissions and toasts. Launch creates a new phone data folder and a device holding one
 * 500-byte camera photo, signs in and runs the commands. It passes any name/value pairs to the
 * launcher process as device settings. The tests check that a denied photo permission makes the
 * gallery ask for access, and that the error toast keeps its colour and is not shown twice while
 * it is up.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Lorvevo.Core.Resources;
using Xunit;

namespace Lorvevo.Tests
{
    /// <summary>The app's Android host code (issue 18) on the phone stand-in: runtime permissions and toasts.</summary>
    public sealed class HostFixture : JobsServerFixture
    {
        public const string Email = "host18@example.org";

        public HostFixture() : base("host18")
        {
            Register(Email, "secret-1");
        }

        /// <summary>Signs in on a new phone (device settings as environment variables), types the commands, quits; returns the output.</summary>
        public string Launch(string commands, params (string Name, string Value)[] device)
        {
            string phone = Path.Combine(Dir, "phone-" + Guid.NewGuid().ToString("N"));
            string camera = Directory.CreateDirectory(Path.Combine(phone + "-device", "DCIM", "Camera")).FullName;
            File.WriteAllBytes(Path.Combine(camera, "IMG_001.jpg"), Encoding.UTF8.GetBytes(new string('a', 500)));
            // The device pairs reach the launcher as environment variables.
            return LauncherProcess.Run(["--data", phone, "--device", phone + "-device", "--server", Server.BaseUrl], (SignIn(Email, "secret-1") + commands).Split('\n'), device).Output;
        }
    }

    [CollectionDefinition("Host", DisableParallelization = true)]
    public class HostCollection : ICollectionFixture<HostFixture> { }

    [Collection("Host")]
    public class HostTests
    {
        private readonly HostFixture _f;

        public HostTests(HostFixture fixture) => _f = fixture;

        /// <summary>
        /// Unlike the gallery tests' helper, this skips only the "&gt; " prompt, so the slice
        /// starts with the command itself; it runs to the end of the output.
        /// </summary>
        private static string After(string output, string command) => output[(output.LastIndexOf("> " + command, StringComparison.Ordinal) + 2)..];

        [Fact]
        public void Gallery_PhotoPermissionDenied_AsksForAccess()
        {
            // LORVEVO_DENIED_PERMISSIONS lists the permission to refuse, here the image-reading
            // one.
            string output = _f.Launch("tab My gallery", ("LORVEVO_DENIED_PERMISSIONS", "android.permission.READ_MEDIA_IMAGES"));
            string gallery = After(output, "tab My gallery");
            Assert.Contains("No access to your photos", gallery);
            Assert.Contains("[Allow access]", gallery);
            // Checked over the whole output: the denial must not surface as an app error.
            Assert.DoesNotContain("! app error", output);
        }

        [Fact]
        public void ErrorToast_HasErrorColour_AndIsNotRepeatedWhileShown()
        {
            // Validating an empty album name twice in a row should raise the error toast only
            // once.
            string output = _f.Launch($"tap {CommonStrings.add_album}\ntap {CommonStrings.validate}\ntap {CommonStrings.validate}");
            string toast = $"toast (Short): {CommonStrings.toast_error_enter_album_name} [background #FFD64541]";
            // Lines are counted one by one, so exactly one printed line must carry the toast with
            // its error background.
            Assert.Equal(1, output.Split('\n').Count(l => l.Contains(toast)));
        }
    }
}
