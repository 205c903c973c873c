/*
 * Contract for hiding and showing the device status bar.
 */
namespace Lorvevo.Services
{
    public interface IStatusBarChanger
    {
        void HideStatusBar();

        void ShowStatusBar();
    }
}
