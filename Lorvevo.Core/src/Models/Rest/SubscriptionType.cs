/*
 * Explicit values 0 to 5 stay fixed if members move.
 */
namespace Lorvevo.Models.Rest
{
    public enum SubscriptionType
    {
        Free = 0,
        Legacy = 1,
        Enterprise = 2,
        Ticket = 3,
        Mainstream = 4,
        Photographer = 5,
    }
}
