/*
 * A ListView subclass that adds no members and behaves as ListView.
 */
namespace Lorvevo.Views.CustomViews
{
    public class TransfersListView : ListView
    {
    }
}
