/*
 * Pairs a string id with a label and a removable flag, which defaults to true when the caller
 * omits it.
 */
namespace Lorvevo.Models
{
    public class GenericObject
    {
        public string Id { get; set; }

        public string Label { get; set; }

        public bool Removable { get; set; }

        public GenericObject(string id, string label, bool removable = true)
        {
            Id = id;
            Label = label;
            Removable = removable;
        }
    }
}
