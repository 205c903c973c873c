/*
 * Manual is 0 and Automatic is 2; no member equals 1.
 */
namespace Lorvevo.Models.Rest
{
    public enum AccountDeletionMode
    {
        Manual,
        Automatic = 2
    }
}
