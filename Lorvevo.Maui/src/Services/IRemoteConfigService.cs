/*
 * Contract for fetching remote configuration and reading string values by key.
 */
using System.Threading.Tasks;

namespace Lorvevo.Services
{
    public interface IRemoteConfigService
    {
        Task FetchAndActivateAsync();

        string GetString(string key);
    }
}
