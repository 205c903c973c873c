/*
 * Members take implicit values 0, 1 and 2, so order matters.
 */
namespace Lorvevo.Models.Rest
{
    public enum StorageType
    {
        MonthlyPublication,
        Unlimited,
        FixedSpace
    }
}
