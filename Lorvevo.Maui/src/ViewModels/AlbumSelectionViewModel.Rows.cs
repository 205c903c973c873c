/*
 * Builds the grid rows for album selection: folder tiles four per row and album tiles three per
 * row. Each list can be led by an add button, if the guest session's rules allow it. Both builders
 * store their rows on the current NavigationFolder and refresh the section headers from it. The
 * first OnAppearing seeds the folder stack with the root and loads data.
 */
using Lorvevo.Core.Resources;
using Lorvevo.Models;
using Lorvevo.Models.Rest;

namespace Lorvevo.ViewModels;

public partial class AlbumSelectionViewModel
{
    private const int _foldersPerRow = 4;
    private const int _albumsPerRow = 3;

    public NavigationFolder RootFolder { get; set; }

    public override async void OnAppearing()
    {
        base.OnAppearing();

        // First display: start at the root of the space
        if (FolderStack == null)
        {
            // The root uses the id "-1". FolderStack is null only before the first load, so later
            // appearances keep the current navigation position.
            RootFolder = new NavigationFolder(CommonStrings.folder_root, "-1");
            FolderStack = new List<NavigationFolder> { RootFolder };
            await ReloadData(false);
        }
    }

    private bool CanAddItems(bool folder)
    {
        if (_guestSession == null)
        {
            return true;
        }
        // Outside a guest session adding is always allowed. A guest needs the matching rule set to
        // true, so missing AccessRules forbid it.
        return folder ? _guestSession.AccessRules?.AllowCreateFolder == true : _guestSession.AccessRules?.AllowCreateAlbum == true;
    }

    private List<FolderRow> ConstructFolderRows(List<FolderDetail> folders)
    {
        var columns = new List<FolderColumn>();
        if (CanAddItems(true))
        {
            columns.Add(new FolderColumn(CommonStrings.add_folder, null, null, null, null, DateTime.Now, null, false, true));
        }
        foreach (var folder in folders)
        {
            columns.Add(new FolderColumn(folder.Label, folder.FolderId, folder.AccessRules, null, null,
                DateTimeOffset.FromUnixTimeSeconds(folder.CreatedDate).LocalDateTime, null, false));
        }

        // Example: the add button plus 9 folders gives 10 columns, chunked into rows of 4, 4 and
        // 2.
        var rows = columns.Chunk(_foldersPerRow).Select(x => new FolderRow { Columns = x.ToList() }).ToList();
        GetCurrentFolder().FolderRows = rows;
        SetHeaders(GetCurrentFolder());
        return rows;
    }

    private List<AlbumRow> ConstructAlbumRows(List<AlbumDetail> albums)
    {
        var columns = new List<AlbumColumn>();
        if (CanAddItems(false))
        {
            columns.Add(new AlbumColumn(CommonStrings.add_album, null, null, null, null, DateTime.Now, null, null, false, true));
        }
        foreach (var album in albums)
        {
            // When PublicationDate is 0 the creation date is used. Both are Unix seconds, shown in
            // local time.
            var date = album.PublicationDate != 0 ? album.PublicationDate : album.CreatedDate;
            columns.Add(new AlbumColumn(album.Label, album.Albumid, album.AccessRules, album.SortingKey, album.SortingType,
                DateTimeOffset.FromUnixTimeSeconds(date).LocalDateTime, album.Covers?.Medium, album.SoundId,
                false, false, album.Shared));
        }

        // Example: the add button plus 4 albums gives rows of 3 and 2.
        var rows = columns.Chunk(_albumsPerRow).Select(x => new AlbumRow { Columns = x.ToList() }).ToList();
        GetCurrentFolder().AlbumRows = rows;
        SetHeaders(GetCurrentFolder());
        return rows;
    }

    // Section headers of the folder's rows (collapse, sort), also when its rows come from the cache
    private void SetHeaders(NavigationFolder folder)
    {
        // A null row list hides its section header. The collapse state comes from the view model's
        // fields, not from the folder.
        FoldersHeader = folder.FolderRows == null ? null : new SpaceHeader(CommonStrings.album_selection_folders, _collapsedFolders, OnCollapsedChanged, OnFoldersSortTapped);
        AlbumsHeader = folder.AlbumRows == null ? null : new SpaceHeader(CommonStrings.album_selection_albums, _collapsedAlbums, OnCollapsedChanged, OnAlbumsSortTapped);
    }

    protected List<AlbumColumn> GetAlbumColumns()
    {
        // Add buttons are left out, so callers see only real albums. The result is an empty list
        // when there are no rows.
        return AlbumRows?.SelectMany(x => x.Columns).Where(x => !x.IsAddButton).ToList() ?? new List<AlbumColumn>();
    }

    private async void AlbumSelectionViewModel_FolderCreated(object sender, EventArgs e)
    {
        await ReloadData(false);
    }
}
