/*
 * Contract for short success and error messages; success may stay longer.
 */
namespace Lorvevo.Services
{
    public interface IToaster
    {
        void ShowSuccess(string message, bool longTime = false);

        void ShowError(string message);
    }
}
