using System;
using SQLite;

namespace Lorvevo.Models.Database
{
    // Préférences d'un utilisateur sur cet appareil (sauvegarde automatique, notifications, affichage des transferts)
    public class UserPreferences
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string UserEmail { get; set; }
        public string PathSeparator { get; set; }
        public bool SyncModeOn { get; set; }
        public bool SingleSync { get; set; }
        public bool NetworkError { get; set; }
        public string FastSyncId { get; set; }
        public PeriodicityEnum SyncPeriodicity { get; set; }
        public TimeSpan? BackupTime { get; set; }
        public ConnectivityEnum SyncConnectivity { get; set; }
        public DateTime? LastSyncDate { get; set; }
        public DateTime? LastSyncErrorDate { get; set; }
        public int LastPhotosCount { get; set; }
        public bool AvoidRepeatedFiles { get; set; }
        public bool NotifyTransfers { get; set; }
        public bool NotifyTransfersStart { get; set; }
        public bool NotifyTransfersEnd { get; set; }
        public bool NotifyTransfersError { get; set; }
        public bool NotifyNetworkWaiting { get; set; }
        public bool DisableReminders { get; set; }
        public TransferManagerState TransfersState { get; set; }
        public int TransfersDisplayPercentage { get; set; }
        public bool ShowUploads { get; set; }
        public bool ShowDownloads { get; set; }
        public bool ShowWaitingFiles { get; set; }
        public bool ShowFinishedFiles { get; set; }
        public bool ShowErrorFiles { get; set; }
        public bool ShowCancelledFiles { get; set; }

        public UserPreferences()
        {
        }

        public UserPreferences(string userEmail, string separatorPath, bool onlyWifi)
        {
            UserEmail = userEmail;
            PathSeparator = separatorPath;
            SyncConnectivity = onlyWifi ? ConnectivityEnum.WifiOnly : ConnectivityEnum.All;
            SyncPeriodicity = PeriodicityEnum.AUTO;
            BackupTime = GetDefaultBackupTime();
            TransfersState = TransferManagerState.Ready;
            NotifyTransfers = NotifyTransfersStart = NotifyTransfersEnd = NotifyTransfersError = NotifyNetworkWaiting = true;
            ShowUploads = ShowDownloads = ShowWaitingFiles = ShowFinishedFiles = ShowErrorFiles = ShowCancelledFiles = true;
        }

        public static TimeSpan GetDefaultBackupTime()
        {
            return new TimeSpan(3, 0, 0);
        }

        // Retourne vrai si la valeur a changé
        public bool SetSyncModeOn(bool on)
        {
            if (SyncModeOn == on)
                return false;
            SyncModeOn = on;
            return true;
        }
    }
}
