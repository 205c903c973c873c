using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Lorvevo.Core.Resources;
using Lorvevo.Maui.Droid.Services;
using Lorvevo.Models.Database;
using Xunit;

namespace Lorvevo.Tests
{
    /// <summary>
    /// Every test here shares one GalleryFixture and its server, and this collection never runs
    /// alongside another.
    /// </summary>
    [CollectionDefinition("Backup", DisableParallelization = true)]
    public class BackupCollection : ICollectionFixture<GalleryFixture>
    {
    }

    /// <summary>Automatic backup of the phone's folders, from the first-use screen, the gallery's status bar and options,
    /// on a server where gina's "Holidays" album already holds the phone's IMG_002.</summary>
    [Collection("Backup")]
    public class BackupTests
    {
        /// <summary>
        /// The two-second wait lets the gallery settle. Screen(output, "wait 2") reads the gallery
        /// as it stands after that wait.
        /// </summary>
        private static readonly string Gallery = $"tab {CommonStrings.bottom_bar_my_gallery}\nwait 2";
        private const string BackupBar = "tap preferences_white.png";
        /// <summary>
        /// Only the Camera folder is switched on before backup starts. The three-second wait leaves
        /// time for the upload.
        /// </summary>
        private static readonly string StartBackup = $"tap Camera\ntap {CommonStrings.sync_settings_start_sync}\nwait 3";
        private readonly GalleryFixture _f;

        public BackupTests(GalleryFixture fixture) => _f = fixture;

        /// <summary>
        /// Returns what was printed after the last "&gt; command" prompt, up to the next prompt or
        /// the end. For "&gt; tap A\nX\n&gt; tap B\nY", Screen(output, "tap A") gives "\nX". The +2
        /// skips the "&gt; ". Because the last occurrence wins, a repeated command yields its
        /// latest screen.
        /// </summary>
        private static string Screen(string output, string command)
        {
            string after = output[(output.LastIndexOf("> " + command) + command.Length + 2)..];
            int next = after.IndexOf("\n> ");
            return next < 0 ? after : after[..next];
        }

        /// <summary>
        /// Counts every file of that name across the member's space. A name can count 2 when it
        /// sits in two albums.
        /// </summary>
        private int OnServer(string session, string name) => _f.ServerFiles(session).Count(n => n == name);

        /// <summary>A member of its own, so that what one test backs up doesn't change another's.</summary>
        private (string Email, string Session) Member()
        {
            // Eight hex digits of a fresh GUID make the address unique for each test. The "N"
            // format has no hyphens.
            string email = "m" + Guid.NewGuid().ToString("N")[..8] + "@example.org";
            return (email, _f.NewMember(email));
        }

        // Start backup: the chosen folder's photos go up once, into Outbox/<folder>
        [Fact]
        public void FirstUse_StartBackup_UploadsTheChosenFolder()
        {
            var (email, session) = Member();
            var (output, _) = _f.Launch($"tab {CommonStrings.bottom_bar_transfers}", StartBackup, email);
            Assert.Contains("SyncSettingsPage", Screen(output, "tap " + CommonStrings.login_sign_in));
            Assert.Contains("switch #Camera: on", Screen(output, "tap Camera"));
            Assert.Contains("service created: SyncFoldersTask_droid", output);
            Assert.Contains("IMG_003.jpg", Screen(output, "tab " + CommonStrings.bottom_bar_transfers));
            // Each photo of the chosen folder goes up exactly once.
            Assert.Equal(1, OnServer(session, "IMG_001.jpg"));
            // The count is 2 because the copy already in Holidays is kept and the backup adds one
            // in Outbox.
            Assert.Equal(2, OnServer(session, "IMG_002.jpg"));
            // Only Camera was switched on, so this file is not uploaded.
            Assert.Equal(0, OnServer(session, "shot_1.png"));
        }

        // Skip: nothing is saved nor backed up
        [Fact]
        public void FirstUse_Skip_BacksUpNothing()
        {
            var (output, _) = _f.Launch($"{Gallery}");
            string space = Screen(output, "tap " + CommonStrings.sync_settings_skip);
            Assert.Contains("MySpacePage", space);
            Assert.Contains(CommonStrings.sync_deactivated, space);
            // The bar still shows backup off after the gallery has been open for a while.
            Assert.Contains(CommonStrings.sync_deactivated, Screen(output, "wait 2"));
            Assert.DoesNotContain("SyncFoldersTask_droid", output);
        }

        // A second phone with the same photos finds them by checksum and uploads nothing again
        [Fact]
        public void SecondPhone_SkipsPhotosAlreadyBackedUp()
        {
            var (email, session) = Member();
            // Both launches use the same member. The second acts as another phone holding the same
            // photos.
            _f.Launch("", StartBackup, email);
            Assert.Equal(1, OnServer(session, "IMG_003.jpg"));
            var (output, _) = _f.Launch($"{Gallery}", StartBackup, email);
            Assert.Equal(1, OnServer(session, "IMG_003.jpg"));
            // Only output from the last start tap onward is searched, so earlier steps of this
            // launch cannot match.
            Assert.DoesNotContain("Transfer started", output[output.LastIndexOf("> tap " + CommonStrings.sync_settings_start_sync)..]);
            // The gallery marks the photo as already in the cloud rather than uploading it.
            Assert.Contains(CommonStrings.gallery_help_icon_cloud, Screen(output, "wait 2"));
        }

        // Turning backup on for a folder from the status bar; the bar then counts the files in the space
        [Fact]
        public void BackupSettings_TurnOnWithAFolder_AndTheStatusBarFollows()
        {
            var (output, _) = _f.Launch($@"{Gallery}
                {BackupBar}
                tap SyncModeSwitch
                tap Screenshots
                tap {CommonStrings.validate}
                wait 3
                {BackupBar}");
            // "wait 2" occurs once here. It shows the bar before backup is turned on.
            Assert.Contains(CommonStrings.sync_deactivated, Screen(output, "wait 2"));
            Assert.Contains("switch #SyncModeSwitch: on", Screen(output, "tap SyncModeSwitch"));
            Assert.Contains("alarm set", Screen(output, "tap " + CommonStrings.validate));
            // Only a number is required. This test has no member of its own, so how many files its
            // space holds is not fixed. The next test, with its own member, expects exactly 3.
            Assert.Matches(@"\d+ " + Regex.Escape(CommonStrings.gallery_analysis_found_lorvevo), Screen(output, "wait 3"));
            // Screen takes the last opening of the bar, so this reads the settings reopened after
            // validation.
            string again = Screen(output, BackupBar);
            Assert.Contains("switch #SyncModeSwitch: on", again);
            Assert.Contains("switch #Screenshots: on", again);
            Assert.Contains("switch #Camera: off", again);
        }

        // With backup on, My Space's bar says so and counts the files in the space; its button opens the backup settings
        [Fact]
        public void MySpaceStatusBar_ShowsTheBackupOn()
        {
            var (email, _) = Member();
            var (output, _) = _f.Launch(BackupBar, StartBackup, email);
            string space = Screen(output, "wait 3");
            Assert.Contains("MySpacePage", space);
            Assert.Contains("switch: on", space);
            Assert.Contains("3 " + CommonStrings.gallery_analysis_found_lorvevo, space);
            Assert.Contains("switch #SyncModeSwitch: on", Screen(output, BackupBar));
        }

        // With "Also back up files already in my space" off, the photo whose bytes are in Holidays is not uploaded again
        // (on, as by default, it is: FirstUse_StartBackup_UploadsTheChosenFolder)
        [Fact]
        public void AvoidRepeatedFiles_PhotoAlreadyInTheSpaceStaysOnThePhone()
        {
            var (email, session) = Member();
            // The tap before StartBackup turns the option off, since it is on by default.
            var (output, _) = _f.Launch("", $"tap {CommonStrings.sync_settings_allow_repeated}\n{StartBackup}", email);
            Assert.Contains("switch: off", Screen(output, "tap " + CommonStrings.sync_settings_allow_repeated));
            Assert.Equal(1, OnServer(session, "IMG_001.jpg"));
            // The count stays 1: only the Holidays copy exists, and the phone's IMG_002 is not
            // uploaded.
            Assert.Equal(1, OnServer(session, "IMG_002.jpg"));
        }

        // The folder that the background backup makes after My Space was shown appears there with a pull
        [Fact]
        public void MySpace_PullToRefresh_ShowsTheBackupFolder()
        {
            var (email, _) = Member();
            var (output, _) = _f.Launch($@"{Gallery}
                {BackupBar}
                tap SyncModeSwitch
                tap Camera
                tap {CommonStrings.validate}
                work
                tab {CommonStrings.bottom_bar_my_space}
                pull", null, email);
            // The worker has already run, but the page shown first does not list the new folder.
            Assert.DoesNotContain("Outbox", Screen(output, "tab " + CommonStrings.bottom_bar_my_space));
            Assert.Contains("Outbox", Screen(output, "pull"));
        }

        // Photos only, sorted by year and month; kept when the folder is opened again (its backup already on)
        [Fact]
        public void FolderSettings_PhotosOnlySortedByYearAndMonth()
        {
            var (output, _) = _f.Launch($@"{Gallery}
                {BackupBar}
                tap Camera settings
                tap VideosSwitch
                tap {CommonStrings.folder_sync_settings_none}
                tap {CommonStrings.folder_sync_settings_year_month}
                tap {CommonStrings.validate}
                tap Camera settings", StartBackup);
            // "tap Camera settings" occurs twice. This check and the one below both read the
            // second opening.
            Assert.Contains("FolderSyncSettingsPage", Screen(output, "tap Camera settings"));
            Assert.Contains("GenericPickerPopupPage", Screen(output, "tap " + CommonStrings.folder_sync_settings_none));
            string reopened = Screen(output, "tap Camera settings");
            Assert.Contains("switch #VideosSwitch: off", reopened);
            Assert.Contains("switch #PhotosSwitch: on", reopened);
            Assert.Contains(CommonStrings.folder_sync_settings_year_month, reopened);
        }

        // Weekly on Tuesday at 05:00 over any network; the background backup alarm follows
        [Fact]
        public void ConnectionSettings_WeeklySchedule_SetsTheAlarm()
        {
            var (output, _) = _f.Launch($@"{Gallery}
                {BackupBar}
                tap MoreOptions
                tap {CommonStrings.sync_settings_wifi_only}
                tap {CommonStrings.sync_settings_auto}
                tap {CommonStrings.sync_settings_weekly}
                tap {CommonStrings.connection_settings_day_of_week}
                tap {CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(DayOfWeek.Tuesday)}
                tap {CommonStrings.connection_settings_time}
                tap 05:00
                back", StartBackup);
            string page = Screen(output, "tap 05:00");
            // Removing \r lets the expected "\n" line break match output written with Windows line
            // endings.
            Assert.Contains("[x] (image check_on_primary.png)\n    " + CommonStrings.sync_settings_wifi_only, page.Replace("\r", ""));
            Assert.Contains(CommonStrings.sync_settings_weekly, page);
            Assert.Contains("05:00", page);
            var alarm = Regex.Match(Screen(output, "back"), @"alarm set RtcWakeup at (\d+)");
            // On failure the message shows the screen that carried no alarm.
            Assert.True(alarm.Success, Screen(output, "back"));
            // The alarm is in Unix milliseconds. It is converted to local time so that the day and
            // hour compare as the user set them.
            var when = DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(alarm.Groups[1].Value)).ToLocalTime();
            Assert.Equal(DayOfWeek.Tuesday, when.DayOfWeek);
            Assert.Equal(new TimeSpan(5, 0, 0), when.TimeOfDay);
        }

        // The scheduled worker backs up the folder turned on; the backup alarm's foreground service then finds nothing new
        [Fact]
        public void BackgroundBackup_TheWorkerThenTheAlarm()
        {
            var (email, session) = Member();
            var (output, _) = _f.Launch($@"{Gallery}
                {BackupBar}
                tap SyncModeSwitch
                tap Screenshots
                tap {CommonStrings.validate}
                work
                wait 2
                alarms
                wait 2", null, email);
            Assert.Contains("work BackgroundWorker: success", Screen(output, "work"));
            Assert.Equal(1, OnServer(session, "shot_2.png"));
            // Everything after the last "> alarms" prompt is checked, including later waits.
            string alarm = output[output.LastIndexOf("> alarms")..];
            Assert.Contains("service created: ForegroundSyncService", alarm);
            Assert.Contains(CommonStrings.bg_sync_no_photos_found, alarm);
        }

        // The gallery analysis marks the device photo whose bytes are already in the space
        [Fact]
        public void GalleryAnalysis_MarksPhotosAlreadyInTheSpace()
        {
            var (output, _) = _f.Launch(Gallery);
            Assert.Contains("service created: SyncTask_droid", output);
            string gallery = Screen(output, "wait 2");
            // The row starts at the photo's name. StartsWith then requires the cloud mark right
            // after it.
            string row = gallery[gallery.IndexOf("IMG_002.jpg")..];
            Assert.StartsWith("IMG_002.jpg | " + CommonStrings.gallery_help_icon_cloud, row);
        }

        // The schedule rules behind the background backup alarm
        [Theory]
        [InlineData(PeriodicityEnum.DAILY, "2026-03-04 02:00", 0, 3, "2026-03-04 03:00")]
        [InlineData(PeriodicityEnum.DAILY, "2026-03-04 03:00", 0, 3, "2026-03-05 03:00")]
        [InlineData(PeriodicityEnum.WEEKLY, "2026-03-04 10:00", 2, 5, "2026-03-10 05:00")]
        [InlineData(PeriodicityEnum.WEEKLY, "2026-03-03 04:00", 2, 5, "2026-03-03 05:00")]
        [InlineData(PeriodicityEnum.MONTHLY, "2026-03-20 10:00", 15, 8, "2026-04-15 08:00")]
        [InlineData(PeriodicityEnum.MONTHLY, "2026-01-31 10:00", 31, 8, "2026-02-28 08:00")]
        [InlineData(PeriodicityEnum.AUTO, "2026-03-04 10:00", 0, 3, "2026-03-04 11:00")]
        public void NextBackupTime(PeriodicityEnum periodicity, string now, int days, int hours, string expected)
        {
            // Days and hours travel in one TimeSpan. The result is strictly after now: DAILY 03:00
            // at 02:00 gives that day, and at exactly 03:00 it gives the next day. For WEEKLY, 2
            // is Tuesday: from Wednesday 03-04 the next one is 03-10, and on Tuesday 03-03 at
            // 04:00 it is that same day. For MONTHLY, day 31 in February becomes 28. AUTO is now
            // plus one hour.
            var next = AlarmScheduler.GetNextSyncTime(periodicity, new TimeSpan(days, hours, 0, 0), DateTime.Parse(now, CultureInfo.InvariantCulture));
            Assert.Equal(DateTime.Parse(expected, CultureInfo.InvariantCulture), next);
        }
    }
}
