/*
 * Pairs a settable display name with an untyped platform object.
 */
namespace Lorvevo.Models
{
    public class CastDevice
    {
        public object NativeObject { get; set; }

        public string Name { get; set; }
    }
}
