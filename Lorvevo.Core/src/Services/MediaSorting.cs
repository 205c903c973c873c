/*
 * Sort key and direction enums; defaults are Custom and Ascending.
 */
namespace Lorvevo.Services
{
    public enum MediaSorting
    {
        Custom,
        Name,
        ShootingDate,
        ImportDate
    }

    public enum SortDirection
    {
        Ascending,
        Descending
    }
}
