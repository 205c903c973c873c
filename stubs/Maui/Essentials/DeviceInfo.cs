// Stand-in for Microsoft.Maui.Devices DeviceInfo/DeviceDisplay (MAUI Essentials is not served here): the device is an Android phone.
namespace Microsoft.Maui.Devices
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string _name;

        DevicePlatform(string name) => _name = name;

        public static DevicePlatform Android { get; } = new("Android");
        public static DevicePlatform iOS { get; } = new("iOS");
        public static DevicePlatform macOS { get; } = new("macOS");
        public static DevicePlatform MacCatalyst { get; } = new("MacCatalyst");
        public static DevicePlatform WinUI { get; } = new("WinUI");
        public static DevicePlatform Unknown { get; } = new("Unknown");

        public bool Equals(DevicePlatform other) => _name == other._name;
        public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name;
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public enum DeviceType { Unknown, Physical, Virtual }

    public readonly record struct DeviceIdiom(string Name)
    {
        public static DeviceIdiom Phone { get; } = new("Phone");
        public static DeviceIdiom Tablet { get; } = new("Tablet");
        public static DeviceIdiom Desktop { get; } = new("Desktop");
        public static DeviceIdiom Unknown { get; } = new("Unknown");
        public override string ToString() => Name;
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform { get; set; } = DevicePlatform.Android;
        public static DeviceIdiom Idiom { get; set; } = DeviceIdiom.Phone;
        public static DeviceType DeviceType { get; set; } = DeviceType.Virtual;
        public static string Model { get; set; } = "Lorvevo Phone";
        public static string Manufacturer { get; set; } = "Lorvevo";
        public static string Name { get; set; } = "Lorvevo device";
        public static string VersionString { get; set; } = "14";
        /// <summary>
        /// A bare major number gets ".0" appended, so "14" parses as 14.0; text that still fails to
        /// parse falls back to 14.0.
        /// </summary>
        public static Version Version => Version.TryParse(VersionString.Contains('.') ? VersionString : VersionString + ".0", out var v) ? v : new Version(14, 0);
    }

    public enum DisplayOrientation { Unknown, Portrait, Landscape }
    public enum DisplayRotation { Unknown, Rotation0, Rotation90, Rotation180, Rotation270 }

    public readonly record struct DisplayInfo(double Width, double Height, double Density, DisplayOrientation Orientation, DisplayRotation Rotation, float RefreshRate = 60)
    {
        public DisplayInfo(double width, double height, double density, DisplayOrientation orientation, DisplayRotation rotation) : this(width, height, density, orientation, rotation, 60) { }
    }

    public class DisplayInfoChangedEventArgs(DisplayInfo displayInfo) : EventArgs { public DisplayInfo DisplayInfo { get; } = displayInfo; }

    /// <summary>The main display: a phone of 1080x2400 pixels at density 2.625 (411x914 dp) unless a host or test sets another.</summary>
    public static class DeviceDisplay
    {
        static DisplayInfo _info = new(1080, 2400, 2.625, DisplayOrientation.Portrait, DisplayRotation.Rotation0);
        public static DisplayInfo MainDisplayInfo
        {
            get => _info;
            // MAUI exposes no setter here; this one lets a host or test swap the display and
            // raises MainDisplayInfoChanged with the new value.
            set { _info = value; MainDisplayInfoChanged?.Invoke(null, new DisplayInfoChangedEventArgs(value)); }
        }
        /// <summary>
        /// Only stores the flag; no screen is affected.
        /// </summary>
        public static bool KeepScreenOn { get; set; }
        public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;
    }
}
