/*
 * Contract for writing one key and value pair to a log.
 */
namespace Lorvevo.Logger
{
    public interface ILogger
    {
        void Log(string key, string value);
    }
}
