/*
 * Contract for a photo cell that can react to a long tap.
 */
namespace Lorvevo.Maui.Droid
{
    public interface ISwipablePhotoView
    {
        void LongTap();
    }
}
