
/*
 * Holds the sort field and direction for folders, albums and media as static properties, shared by
 * all callers and starting at each enum's default value.
 */
namespace Lorvevo.Services;

public static class SessionSettings
{
    public static FoldersSorting FoldersSortingType { get; set; }

    public static SortDirection FoldersSortingDirection { get; set; }

    /// <summary>
    /// Albums are sorted with the same FoldersSorting options as folders.
    /// </summary>
    public static FoldersSorting AlbumsSortingType { get; set; }

    public static SortDirection AlbumsSortingDirection { get; set; }

    public static MediaSorting MediaSortingType { get; set; }

    public static SortDirection MediaSortingDirection { get; set; }
}
