namespace Lorvevo.Models.Database
{
    public enum TransferType
    {
        Upload = 0,
        Download = 1
    }

    public enum PeriodicityEnum
    {
        AUTO = 0,
        DAILY = 1,
        WEEKLY = 2,
        MONTHLY = 3,
        MANUAL = 4
    }

    // Éléments utilisateur propres à iOS (autorisation iCloud)
    public enum UserItemType
    {
        AppleAuthorization = 0
    }

    public enum ConnectivityEnum
    {
        WifiOnly = 0,
        All = 1
    }

    // Persisté dans UserPreferences : valeurs stables
    public enum TransferManagerState
    {
        Disabled = 0,
        Ready = 1,
        Working = 2,
        InProgress = 3,
        Looking = 4,
        Waiting = 5,
        Paused = 6,
        Synchronizing = 7
    }
}
