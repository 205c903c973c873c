/*
 * Groups a sorting section, a sorting type and a direction as three plain settable properties.
 */
using Lorvevo.Services;
using static Lorvevo.Helpers.Enums;

namespace Lorvevo.ViewModels;
public class CurrentFolderSorting
{
    public SortingSection SortingSection { get; set; }
    public FoldersSorting SortingType { get; set; }
    public SortDirection SortingDirection { get; set; }
}
