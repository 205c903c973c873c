using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lorvevo.Database.Models;
using Lorvevo.Models.Database;
using AlbumFile = Lorvevo.Models.Rest.AlbumFile;
using SQLite;

namespace Lorvevo.Database
{
    // Base commune des bases SQLite : connexion paresseuse (DatabasePath est fixé par la classe dérivée), préférences, dossiers synchronisés
    public abstract class LorvevoCommonDatabase
    {
        private SQLiteAsyncConnection _database;
        protected bool initialized;

        public event EventHandler Initialized;

        protected LorvevoCommonDatabase(bool isFirstLaunchEver)
        {
            IsFirstTime = isFirstLaunchEver;
        }

        protected string DatabasePath { get; set; }

        protected bool IsFirstTime { get; set; }

        public bool IsInitialized => initialized;

        protected SQLiteAsyncConnection Database => _database ??= new SQLiteAsyncConnection(DatabasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache);

        protected void SetInitialized()
        {
            initialized = true;
            Initialized?.Invoke(this, EventArgs.Empty);
        }

        public Task<int> SaveUserPreferences(UserPreferences userPreferences)
        {
            return userPreferences.Id != 0 ? Database.UpdateAsync(userPreferences) : Database.InsertAsync(userPreferences);
        }

        public Task<List<SyncFolder>> GetSyncFolders(string userEmail = null)
        {
            if (userEmail == null)
                return Database.Table<SyncFolder>().ToListAsync();
            return Database.Table<SyncFolder>().Where(s => s.UserEmail.Equals(userEmail) || string.IsNullOrEmpty(s.UserEmail)).ToListAsync();
        }

        public Task<int> SaveSyncFolder(SyncFolder syncFolder)
        {
            return syncFolder.Id != 0 ? Database.UpdateAsync(syncFolder) : Database.InsertAsync(syncFolder);
        }

        public Task<int> DeleteSyncFolder(SyncFolder syncFolder)
        {
            return Database.DeleteAsync<SyncFolder>(syncFolder.Id);
        }

        public async Task ClearSyncFolderTables()
        {
            await Database.DeleteAllAsync<SyncFolder>();
            await Database.DeleteAllAsync<Checksum>();
        }

        public async Task<List<string>> GetLocalIdsForChecksum(string checksum)
        {
            List<Checksum> checksums = await Database.Table<Checksum>().Where(c => c.Value == checksum).ToListAsync();
            return checksums.Select(c => c.LocalId).ToList();
        }

        // Supprime par clé primaire : sqlite-net associe la table au type réel de l'objet (TransferItemExt n'en a pas)
        public Task<int> RemoveTransfer(TransferItem transfer)
        {
            return transfer == null ? Task.FromResult(0) : Database.DeleteAsync<TransferItem>(transfer.Id);
        }

        public Task<TransferItem> GetTransferItem(AlbumFile albumFile)
        {
            string remoteId = albumFile?.FileId;
            return Database.Table<TransferItem>().Where(t => t.RemoteId == remoteId && t.Status == TransferStatus.Done).FirstOrDefaultAsync();
        }

        // iOS seulement (autorisation iCloud) : rien n'est stocké sur Android
        public Task<object> GetUserItem(UserItemType type)
        {
            return Task.FromResult<object>(null);
        }

        public Task<List<TransferItem>> GetUploadsDownloadsCompleted(string user, CancellationToken ct)
        {
            return Database.Table<TransferItem>().Where(t => (t.User.Equals(user) || string.IsNullOrEmpty(t.User)) && t.Status == TransferStatus.Done).ToListAsync();
        }

        // Marque comme supprimés les transferts terminés dont le fichier n'est plus sur le serveur
        public async Task<int> SetFileToSoftDeleted(List<AlbumFile> serverFiles)
        {
            HashSet<string> serverIds = new HashSet<string>(serverFiles.Select(f => f.FileId).Where(id => id != null));
            List<TransferItem> done = await Database.Table<TransferItem>().Where(t => t.Status == TransferStatus.Done && !t.SoftDeleted && t.RemoteId != null).ToListAsync();
            List<TransferItem> deleted = done.Where(t => !serverIds.Contains(t.RemoteId)).ToList();
            foreach (TransferItem transfer in deleted)
                transfer.SoftDeleted = true;
            return deleted.Count == 0 ? 0 : await Database.UpdateAllAsync(deleted);
        }
    }
}
