/*
 * Clears Firebase Remote Config's local state, then fetches and activates fresh values; GetString
 * reads the active value for a key.
 */
using Firebase.RemoteConfig;
using Lorvevo.Services;
using System.Threading.Tasks;

namespace Lorvevo.Maui.Droid.Services
{
    public class RemoteConfigService : IRemoteConfigService
    {
        public RemoteConfigService() { }

        public async Task FetchAndActivateAsync()
        {
            // Reset runs first, so previously activated values are discarded before the new fetch.
            await AndroidUtils.ToAwaitableTask(FirebaseRemoteConfig.Instance.Reset());
            await AndroidUtils.ToAwaitableTask(FirebaseRemoteConfig.Instance.FetchAndActivate());
        }

        public string GetString(string key) => FirebaseRemoteConfig.Instance.GetString(key);
    }
}
