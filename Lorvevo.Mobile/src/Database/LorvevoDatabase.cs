/*
 * Keeps per-user transfer records, do-not-sync markers, user preferences and local notification
 * settings in a local SQLite file through the sqlite-net async connection held by the base class.
 * The constructor sets the database path under local application data and moves a database file
 * found at an older nested location into place. It then starts table creation without awaiting it.
 * Most queries match rows whose User equals the given user or whose User is null or empty, so rows
 * without a user are visible to every user. Upload, download and cloud checks look only at rows
 * with Status Done. The save methods insert when Id is zero and update otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Lorvevo.Database.Models;
using Lorvevo.Models.Database;
using SQLite;


namespace Lorvevo.Database
{
    public class LorvevoDatabase : LorvevoCommonDatabase
    {
        /// <summary>
        /// Server error codes. IsUnsupportedFormat treats a transfer that carries either code as
        /// unsupported.
        /// </summary>
        public const int UNSUPPORTED_MEDIA_ERROR = 311;
        public const int UNSUPPORTED_MEDIA_FORMAT_ERROR = 636;//lorvevo server side code for unsupported video format

        public LorvevoDatabase(bool isFirstLaunchEver)
            : base(isFirstLaunchEver)
        {
            string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            DatabasePath = System.IO.Path.Combine(path, "LorvevoSQLite.db3");
            // Fix erreur lors du déplacement et renommage du fichier LorvevoSQLite.db3 (depuis v2.3.1)
            try {
                // Ancien chemin de la base de donnée
                string oldPath = System.IO.Path.Combine(path, ".local", "share", "LorvevoSQLite.db3");
                // A file at the older nested path is moved to the current path. File.Move throws
                // if the destination already exists; the empty catch absorbs that and leaves both
                // files where they are.
                System.IO.FileInfo oldFileInfo = new System.IO.FileInfo(oldPath);
                if (oldFileInfo.Exists)
                {
                    System.IO.File.Move(oldPath, DatabasePath);
                    // Clearing IsFirstTime stops InitializeAsync from deleting every row of the
                    // file that was just moved in.
                    IsFirstTime = false;
                }
            }
            catch (Exception) { }
            // The returned task is not awaited, so the constructor can return while tables are
            // still being created.
            InitializeAsync();
        }

        private async Task InitializeAsync()
        {
            // do not run twice
            try
            {
                if (!initialized)
                {
                    // Tables are created only when TransferItem is not yet mapped on the
                    // connection. All six types are then created together; sqlite-net creates
                    // missing tables and adds missing columns.
                    if (!Database.TableMappings.Any(m => m.MappedType.Name == typeof(TransferItem).Name))
                    {
                        await Database.CreateTablesAsync(CreateFlags.None, typeof(TransferItem)).ConfigureAwait(false);
                        await Database.CreateTablesAsync(CreateFlags.None, typeof(SyncFolder)).ConfigureAwait(false);
                        await Database.CreateTablesAsync(CreateFlags.None, typeof(Checksum)).ConfigureAwait(false);
                        await Database.CreateTablesAsync(CreateFlags.None, typeof(UserPreferences)).ConfigureAwait(false);
                        await Database.CreateTablesAsync(CreateFlags.None, typeof(FileNotToSync)).ConfigureAwait(false);
                        await Database.CreateTablesAsync(CreateFlags.None, typeof(LocalNotifications)).ConfigureAwait(false);
                        // On a first launch, all rows in the six tables are deleted, so the app
                        // starts with empty tables even if the file already held data.
                        if (IsFirstTime)
                        {
                            await Database.DeleteAllAsync<TransferItem>();
                            await Database.DeleteAllAsync<SyncFolder>();
                            await Database.DeleteAllAsync<Checksum>();
                            await Database.DeleteAllAsync<UserPreferences>();
                            await Database.DeleteAllAsync<FileNotToSync>();
                            await Database.DeleteAllAsync<LocalNotifications>();
                        }
                        SetInitialized();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns the user's transfers plus those with a null or empty User, in any status.
        /// </summary>
        public Task<List<TransferItem>> GetAllTransfers(string user)
        {
            return Database.Table<TransferItem>().Where(t => t.User.Equals(user) || string.IsNullOrEmpty(t.User)).ToListAsync();
        }

        public Task<List<FileNotToSync>> GetAllNotToSync(string user)
        {
            return Database.Table<FileNotToSync>().Where(t => t.User.Equals(user) || string.IsNullOrEmpty(t.User)).ToListAsync();
        }

        public Task<List<TransferItem>> GetFinishedUploads(string user)
        {
            // This query matches User exactly, so rows with an empty User are left out. The enum
            // values are inlined as integers (Status = 2 for Done), and only user is bound as a
            // parameter.
            string query = $"SELECT * FROM [TransferItem] WHERE [User] = ? AND [TransferType] = {(int)TransferType.Upload} AND [Status] = {(int)TransferStatus.Done}";
            return Database.QueryAsync<TransferItem>(query, user);
        }

        public async Task<TransferItem> GetFinishedUpload(string localId, string user)
        {
            // FirstOrDefaultAsync yields null when nothing matches. IsFinishedUpload turns that
            // into false.
            return await Database.Table<TransferItem>().Where(i => (i.User.Equals(user) || string.IsNullOrEmpty(i.User)) && i.LocalId == localId && i.Status == TransferStatus.Done).FirstOrDefaultAsync();
        }

        public async Task<TransferItem> GetFinishedDownload(string remoteId, string user)
        {
            return await Database.Table<TransferItem>().Where(i => (i.User.Equals(user) || string.IsNullOrEmpty(i.User)) && i.RemoteId == remoteId && i.Status == TransferStatus.Done).FirstOrDefaultAsync();
        }

        public async Task<bool> IsOnCloud(string id, string user)
        {
            // The id is compared against both RemoteId and LocalId, so a finished upload or a
            // finished download both count.
            TransferItem transfer = await Database.Table<TransferItem>().Where(i => (i.User.Equals(user) || string.IsNullOrEmpty(i.User)) && (i.RemoteId == id || i.LocalId == id) && i.Status == TransferStatus.Done).FirstOrDefaultAsync();
            return transfer != null;
        }

        public async Task<bool> IsFinishedUpload(string localId, string user)
        {
            return await GetFinishedUpload(localId, user) != null;
        }

        public async Task<bool> IsFinishedDownload(string remoteId, string user)
        {
            return await GetFinishedDownload(remoteId, user) != null;
        }

        public async Task<bool> IsUnsupportedFormat(string localId, string user)
        {
            // Status is not checked, so a transfer with either error code counts whatever its
            // state.
            TransferItem transfer = await Database.Table<TransferItem>().Where(i => (i.User.Equals(user) || string.IsNullOrEmpty(i.User)) && i.LocalId == localId && (i.ErrorCode == UNSUPPORTED_MEDIA_ERROR || i.ErrorCode == UNSUPPORTED_MEDIA_FORMAT_ERROR)).FirstOrDefaultAsync();
            return transfer != null;
        }

        public async Task<bool> IsFileNotToSync(string localId, string user)
        {
            FileNotToSync fileNotToSync = await Database.Table<FileNotToSync>().Where(i => (i.User.Equals(user) || string.IsNullOrEmpty(i.User)) && i.LocalId == localId).FirstOrDefaultAsync();
            return fileNotToSync != null;
        }

        public async Task<int> RemoveFileNotToSync(string localId, string user)
        {
            // Deletes every matching row and returns how many were removed; the result is 0 when
            // none match.
            int rows = await Database.Table<FileNotToSync>().DeleteAsync(i => (i.User.Equals(user) || string.IsNullOrEmpty(i.User)) && i.LocalId == localId); ;
            return rows;
        }

        public async Task AddFileNotToSync(string localId, string user)
        {
            // The existence check runs first so that the same LocalId and user are not inserted
            // twice.
            bool notToSync = await IsFileNotToSync(localId, user);

            if (!notToSync)
            {
                await Database.InsertAsync(new FileNotToSync() { LocalId = localId, User = user });
            }
        }

        public Task<int> SaveTransfer(TransferItem transfer)
        {
            // Only exact TransferItem instances are accepted; a subclass instance throws before
            // anything is written.
            Type transferType = transfer.GetType();
            if (transferType != typeof(TransferItem))
            {
                throw new Exception("Derived objects not allowed");
            }

            // Id is the auto-increment key and stays 0 until the row is inserted, so a nonzero Id
            // means the row already exists and is updated.
            if (transfer.Id != 0)
            {
                return Database.UpdateAsync(transfer);
            }
            else
            {
                return Database.InsertAsync(transfer);
            }
        }

        public async Task<int> InsertTransfers(List<TransferItem> transfers, string user)
        {
            // A null or empty list returns 0 without opening a transaction.
            if (transfers == null || transfers.Count == 0)
            {
                return 0;
            }
            int insertedTransfers = 0;

            await Database.RunInTransactionAsync(connection =>
            {
                // Inside the transaction, the user's existing rows are loaded, and each incoming
                // item is dropped if a row has the same LocalId, AlbumId and Status. Items with a
                // null LocalId or AlbumId are never treated as duplicates. For example, if (L1,
                // A1, Done) is stored, an incoming (L1, A1, Done) is dropped and (L1, A1, Error)
                // is kept.
                List<TransferItem> allTransfers = connection.Table<TransferItem>().Where(t => t.User.Equals(user) || string.IsNullOrEmpty(t.User)).ToList();
                transfers = transfers
                .Where(x => allTransfers.FirstOrDefault(y => y.LocalId != null && x.LocalId != null && y.AlbumId != null && x.AlbumId != null && y.LocalId.Equals(x.LocalId) && y.AlbumId.Equals(x.AlbumId) && y.Status == x.Status) == null)
                .ToList();

                if (transfers == null || transfers.Count == 0)
                {
                    insertedTransfers = 0;
                }
                // Inserts the remaining items and returns how many rows were inserted.
                insertedTransfers = connection.InsertAll(transfers, true);
            });
            return insertedTransfers;
        }

        public async Task<int> SetNoProgressToErrorTransfers(string user)
        {
            // Sets Progress to 0 on the user's transfers with Status 3 (Error) and returns the
            // number of rows changed.
            int updatedTransfers = await Database.ExecuteAsync($"UPDATE [TransferItem] SET [Progress] = 0 WHERE ([User]=? OR [User]='') AND [Status]={(int)TransferStatus.Error}", user);
            return updatedTransfers;
        }

        public Task<int> DeleteTransfer(TransferItem transfer)
        {
            // sqlite-net deletes by primary key, so only the Id of the passed object matters.
            return Database.DeleteAsync(transfer);
        }

        public Task<int> DeleteTransfers(List<string> ids)
        {
            // Builds one comma-separated ? placeholder per id, so the ids are bound as parameters;
            // three ids give "?,?,?". Rows are matched on RemoteId, not on Id.
            StringBuilder contactIdsString = new StringBuilder();
            bool firstElement = true;
            foreach (string id in ids)
            {
                if (!firstElement)
                {
                    contactIdsString.Append(",");
                }
                else
                {
                    firstElement = false;
                }
                contactIdsString.Append("?");
            }
            return Database.ExecuteAsync("DELETE FROM [TransferItem] WHERE [RemoteId] IN (" + contactIdsString.ToString() + ")", ids.Cast<object>().ToArray());
        }

        public async Task<UserPreferences> GetUserPreferences(string userEmail, string separatorPath, bool onlyWifi = true)
        {
            // Preferences are looked up by exact UserEmail. When none are stored, a new object is
            // built from the parameters and not saved here.
            UserPreferences userPreferences = await Database.Table<UserPreferences>().Where(u => u.UserEmail.Equals(userEmail)).FirstOrDefaultAsync();
            if (userPreferences == null)
            {
                userPreferences = new UserPreferences(userEmail, separatorPath, onlyWifi);
            }
            // For daily sync, a backup time of exactly 22 hours is replaced by the default and
            // saved without awaiting the save. For example, 22:00 gives TotalHours 22 and is
            // reset, while 22:30 gives 22.5 and is kept.
            if (userPreferences.SyncPeriodicity == PeriodicityEnum.DAILY)
            {
                if (userPreferences.BackupTime.HasValue)
                {
                    if (userPreferences.BackupTime.Value.TotalHours == 22)
                    {
                        userPreferences.BackupTime = UserPreferences.GetDefaultBackupTime();
                        SaveUserPreferences(userPreferences);
                    }
                }

            }
            return userPreferences;
        }

        public async Task<LocalNotifications> GetLocalNotifications(string userEmail)
        {
            // Unlike preferences, a missing notifications row is created and stored, so later
            // calls find the same row.
            LocalNotifications localNotifications = await Database.Table<LocalNotifications>().Where(u => u.UserEmail.Equals(userEmail)).FirstOrDefaultAsync();
            if (localNotifications == null)
            {
                localNotifications = new LocalNotifications(userEmail);
                await SaveLocalNotifications(localNotifications);
            }
            return localNotifications;
        }

        public Task<int> SaveLocalNotifications(LocalNotifications localNotifications)
        {
            // Uses the same insert-or-update rule as SaveTransfer, but with no type check.
            if (localNotifications.Id != 0)
            {
                return Database.UpdateAsync(localNotifications);
            }
            else
            {
                return Database.InsertAsync(localNotifications);
            }
        }

    }
}
