/*
 * Pairs an integer id with a display label; both stay settable after construction.
 */
namespace Lorvevo.Models
{
    public class GenericEnum
    {
        public int Id { get; set; }

        public string Label { get; set; }

        public GenericEnum(int id, string label)
        {
            Id = id;
            Label = label;
        }
    }
}
