/*
 * Tests the app's local database through one shared instance. A lazily created task points
 * XDG_DATA_HOME at a new temporary folder, constructs the database and polls until it reports
 * itself initialized, and every test awaits that same task. Each test writes and reads rows under
 * its own user emails, and only the sync-folder test clears its table.
 */
using Lorvevo.Database;
using Lorvevo.Models.Database;
using Lorvevo.Models.Rest;
using Xunit;

namespace Lorvevo.Tests;

// The app opens one database per process (sqlite-net keeps its table mappings per file path), in LocalApplicationData:
// here a fresh temporary folder shared by the tests of this class, each with its own users.
public class DatabaseTests
{
    /// <summary>
    /// Lazy makes the variable get set and the database open exactly once, before the first test
    /// uses it. Concurrent callers receive the same task, and a failed start is cached, so every
    /// later test fails too.
    /// </summary>
    static readonly Lazy<Task<LorvevoDatabase>> Shared = new(async () =>
    {
        // On Linux, LocalApplicationData follows XDG_DATA_HOME, so the database file lands in the
        // temporary folder; the variable must be set before the constructor runs.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("lorvevo-db").FullName);
        var db = new LorvevoDatabase(true);
        // At most 100 polls of 50 ms, about 5 seconds, before the assertion below fails the shared
        // task.
        for (int i = 0; i < 100 && !db.IsInitialized; i++)
            await Task.Delay(50);
        Assert.True(db.IsInitialized);
        return db;
    });

    static Task<LorvevoDatabase> OpenAsync() => Shared.Value;

    [Fact]
    public async Task Transfers_are_saved_read_back_per_user_and_soft_deleted_when_gone_from_the_server()
    {
        var db = await OpenAsync();
        await db.SaveTransfer(new TransferItem { LocalId = "a", RemoteId = "r1", AlbumId = "1", User = "ann@x", TransferType = TransferType.Upload, Status = TransferStatus.Done });
        // This row has no remote id and is still Waiting, so it is neither a finished upload nor
        // on the cloud.
        await db.SaveTransfer(new TransferItem { LocalId = "b", AlbumId = "1", User = "bob@x", TransferType = TransferType.Upload, Status = TransferStatus.Waiting });

        Assert.Equal("a", Assert.Single(await db.GetAllTransfers("ann@x")).LocalId);
        Assert.Equal("r1", Assert.Single(await db.GetFinishedUploads("ann@x")).RemoteId);
        Assert.True(await db.IsOnCloud("a", "ann@x"));
        Assert.False(await db.IsFinishedUpload("b", "bob@x"));

        // an item already there with the same status is not inserted twice
        var inserted = await db.InsertTransfers(new List<TransferItem>
        {
            new() { LocalId = "b", AlbumId = "1", User = "bob@x", Status = TransferStatus.Waiting },
            new() { LocalId = "c", AlbumId = "1", User = "bob@x", Status = TransferStatus.Waiting },
        }, "bob@x");
        // Only "c" counts: "b" matches the row saved above with the same status.
        Assert.Equal(1, inserted);
        // ThrowsAsync needs exactly Exception, so a subclass of TransferItem must be rejected with
        // that base type.
        await Assert.ThrowsAsync<Exception>(() => db.SaveTransfer(new DerivedTransfer()));

        await db.SaveTransfer(new TransferItem { LocalId = "d", RemoteId = "gone", User = "ann@x", Status = TransferStatus.Done });
        // The list holds the files still on the server: "r1" is in it and "gone" is not, so only
        // the row with "gone" is marked.
        Assert.Equal(1, await db.SetFileToSoftDeleted(new List<AlbumFile> { new() { FileId = "r1" } }));
        var transfers = await db.GetAllTransfers("ann@x");
        Assert.True(transfers.Single(t => t.RemoteId == "gone").SoftDeleted);
        Assert.False(transfers.Single(t => t.RemoteId == "r1").SoftDeleted);
        // The same list again changes nothing, because the "gone" row is already soft-deleted.
        Assert.Equal(0, await db.SetFileToSoftDeleted(new List<AlbumFile> { new() { FileId = "r1" } }));
    }

    [Fact]
    public async Task User_preferences_are_kept_per_user_and_the_old_backup_hour_is_reset()
    {
        var db = await OpenAsync();
        // No row exists yet for this user, so unsaved defaults come back (Id 0), and onlyWifi
        // false gives All connectivity.
        var prefs = await db.GetUserPreferences("cid@x", "/", onlyWifi: false);
        Assert.Equal(0, prefs.Id);
        Assert.Equal(ConnectivityEnum.All, prefs.SyncConnectivity);
        // SetSyncModeOn returns true only when the value actually changes.
        Assert.True(prefs.SetSyncModeOn(true));
        Assert.False(prefs.SetSyncModeOn(true));
        prefs.SyncPeriodicity = PeriodicityEnum.DAILY;
        prefs.BackupTime = TimeSpan.FromHours(22);
        await db.SaveUserPreferences(prefs);

        var again = await db.GetUserPreferences("cid@x", "/");
        Assert.True(again.SyncModeOn);
        // The saved 22:00 comes back as the default backup time when the preferences are read
        // again.
        Assert.Equal(UserPreferences.GetDefaultBackupTime(), again.BackupTime);
        Assert.False((await db.GetUserPreferences("dan@x", "/")).SyncModeOn);
    }

    [Fact]
    public async Task Sync_folders_are_saved_cloned_and_cleared()
    {
        var db = await OpenAsync();
        var folder = new SyncFolder { UserEmail = "eve@x", LocalId = "DCIM/Camera", Name = "Camera" };
        int changes = 0;
        folder.SyncOnChanged += (_, _) => changes++;
        folder.SyncOn = true;
        folder.SetSyncOnNoEvent(false);
        // Only the SyncOn setter raised the event; SetSyncOnNoEvent changed the value silently.
        Assert.Equal(1, changes);

        await db.SaveSyncFolder(folder.Clone());
        Assert.Equal("Camera", Assert.Single(await db.GetSyncFolders("eve@x")).Name);
        Assert.Empty(await db.GetSyncFolders("fay@x"));
        await db.ClearSyncFolderTables();
        // With no email, the query covers all users, so clearing empties the table for everyone.
        Assert.Empty(await db.GetSyncFolders());
    }

    class DerivedTransfer : TransferItem { }
}
