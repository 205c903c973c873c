/*
 * Two enums: the phases of folder synchronization and the kinds of synced folder.
 */
namespace Lorvevo.Models
{
    public enum SyncFoldersState
    {
        Idle,
        Running,
        FetchingFiles,
        WaitingTranfers
    }

    public enum SyncFolderType
    {
        CameraRoll,
        Downloads
    }
}
