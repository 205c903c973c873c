/*
 * Enumerations shared by the view models: date-based ways to organise media, help request
 * subjects, the confirmation a popup stands for on several screens, the action a full-photo
 * validation performs, and cast connection states.
 */
namespace Lorvevo.ViewModels
{
    public enum OrganizationMethodEnum
    {
        None,
        Year,
        Month,
        YearMonth,
        YearMonthDay
    }

    public enum HelpSubjectEnum
    {
        HelpUse,
        Offers,
        AboutOrders,
        Problem,
        Others
    }

    public enum GalleryConfirmation
    {
        Delete,
        Sync,
        Exit
    }

    public enum AlbumPhotosConfirmation
    {
        Delete,
        DeleteAlbum,
        Download,
        DownloadAlbum
    }

    public enum ManageSharingConfirmType
    {
        RemoveAll,
        RemoveOne
    }

    public enum FullPhotoValidateAction
    {
        Delete,
        EditCaption,
        AddComment,
        AddTags
    }

    public enum ChromeCastState
    {
        Unavailable,
        Available,
        Connecting,
        Connected
    }
}
