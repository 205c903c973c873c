using Lorvevo.Core.Resources;
using Lorvevo.Database;
using Lorvevo.Models.Database;
using Lorvevo.Models.Rest;
using Xunit;

namespace Lorvevo.Tests;

// The database file goes where the app puts it (LocalApplicationData), here a fresh temporary folder.
public class DatabaseTests : IDisposable
{
    readonly string _dataDir = Directory.CreateTempSubdirectory("lorvevo-db").FullName;
    readonly string _oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

    async Task<LorvevoDatabase> OpenAsync(bool firstLaunch = true)
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataDir);
        var db = new LorvevoDatabase(firstLaunch);
        for (int i = 0; i < 100 && !db.IsInitialized; i++)
            await Task.Delay(50);
        Assert.True(db.IsInitialized, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
        return db;
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _oldDataHome);
    }

    [Fact]
    public async Task Transfers_are_saved_and_read_back_per_user()
    {
        var db = await OpenAsync();
        await db.SaveTransfer(new TransferItem { LocalId = "a", RemoteId = "r1", AlbumId = "1", User = "ann@x", TransferType = TransferType.Upload, Status = TransferStatus.Done });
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
        Assert.Equal(1, inserted);
        await Assert.ThrowsAsync<Exception>(() => db.SaveTransfer(new DerivedTransfer()));
    }

    [Fact]
    public async Task Finished_transfers_whose_file_left_the_server_are_soft_deleted()
    {
        var db = await OpenAsync();
        await db.SaveTransfer(new TransferItem { LocalId = "a", RemoteId = "kept", User = "ann@x", Status = TransferStatus.Done });
        await db.SaveTransfer(new TransferItem { LocalId = "b", RemoteId = "gone", User = "ann@x", Status = TransferStatus.Done });

        Assert.Equal(1, await db.SetFileToSoftDeleted(new List<AlbumFile> { new() { FileId = "kept" } }));

        var transfers = await db.GetAllTransfers("ann@x");
        Assert.True(transfers.Single(t => t.RemoteId == "gone").SoftDeleted);
        Assert.False(transfers.Single(t => t.RemoteId == "kept").SoftDeleted);
        Assert.Equal(0, await db.SetFileToSoftDeleted(new List<AlbumFile> { new() { FileId = "kept" } }));
    }

    [Fact]
    public async Task User_preferences_are_kept_per_user_and_the_old_backup_hour_is_reset()
    {
        var db = await OpenAsync();
        var prefs = await db.GetUserPreferences("ann@x", "/", onlyWifi: false);
        Assert.Equal(0, prefs.Id);
        Assert.Equal(ConnectivityEnum.All, prefs.SyncConnectivity);
        Assert.True(prefs.SetSyncModeOn(true));
        Assert.False(prefs.SetSyncModeOn(true));
        prefs.SyncPeriodicity = PeriodicityEnum.DAILY;
        prefs.BackupTime = TimeSpan.FromHours(22);
        await db.SaveUserPreferences(prefs);

        var again = await db.GetUserPreferences("ann@x", "/");
        Assert.True(again.SyncModeOn);
        Assert.Equal(UserPreferences.GetDefaultBackupTime(), again.BackupTime);
        Assert.False((await db.GetUserPreferences("bob@x", "/")).SyncModeOn);
    }

    [Fact]
    public async Task Sync_folders_are_saved_cloned_and_cleared()
    {
        var db = await OpenAsync();
        var folder = new SyncFolder { UserEmail = "ann@x", LocalId = "DCIM/Camera", Name = "Camera" };
        int changes = 0;
        folder.SyncOnChanged += (_, _) => changes++;
        folder.SyncOn = true;
        folder.SetSyncOnNoEvent(false);
        Assert.Equal(1, changes);

        await db.SaveSyncFolder(folder.Clone());
        Assert.Equal("Camera", Assert.Single(await db.GetSyncFolders("ann@x")).Name);
        Assert.Empty(await db.GetSyncFolders("bob@x"));
        await db.ClearSyncFolderTables();
        Assert.Empty(await db.GetSyncFolders());
    }

    [Fact]
    public void String_resources_return_their_text()
    {
        Assert.Equal("Erreur de connexion", Errors.error_82);
        Assert.StartsWith("https://", Lorvevo.Core.Resources.Links.terms);
        Assert.False(string.IsNullOrEmpty(CommonStrings.bottom_bar_my_gallery));
        Assert.NotEqual("bottom_bar_my_gallery", CommonStrings.bottom_bar_my_gallery);
    }

    class DerivedTransfer : TransferItem { }
}
