// Stand-in for Microsoft.Maui.Networking (MAUI Essentials is not served here): the device is online over Wi-Fi unless
// a host or test says otherwise (ConnectivityChanged is raised on change).
namespace Microsoft.Maui.Networking
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }
    public enum ConnectionProfile { Unknown, Bluetooth, Cellular, Ethernet, WiFi }

    public class ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles) : EventArgs
    {
        public NetworkAccess NetworkAccess { get; } = access;
        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; } = connectionProfiles;
    }

    public static class Connectivity
    {
        static NetworkAccess _access = NetworkAccess.Internet;
        static ConnectionProfile[] _profiles = [ConnectionProfile.WiFi];
        public static NetworkAccess NetworkAccess => _access;
        public static IEnumerable<ConnectionProfile> ConnectionProfiles => _profiles;
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>Changes the stand-in device's network state.</summary>
        public static void SetState(NetworkAccess access, params ConnectionProfile[] profiles)
        {
            _access = access;
            _profiles = profiles;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access, profiles));
        }
    }
}
