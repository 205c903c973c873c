/*
 * Pairs a MediaSorting value with a SortDirection, both freely settable.
 */
using Lorvevo.Services;

namespace Lorvevo.ViewModels;
public class CurrentMediaSorting
{
	public MediaSorting SortingType { get; set; }
    public SortDirection SortingDirection { get; set; }
}
