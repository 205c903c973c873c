/*
 * Holds a nested enum naming two sorting sections: folders and albums.
 */
namespace Lorvevo.Helpers
{
    public static class Enums
    {
        public enum SortingSection
        {
            Folders,
            Albums
        }
    }
}
