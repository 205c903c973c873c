/*
 * Folder sort modes; Custom is 0, the default enum value.
 */
namespace Lorvevo.Services
{
    public enum FoldersSorting
    {
        Custom,
        Name,
        CreationDate
    }
}
