// Stands in for Android.Runtime, Android.Manifest and Android.OS of Mono.Android.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public RegisterAttribute(string name, string signature, string connector) : this(name) { Signature = signature; Connector = connector; }
        public string Name { get; }
        public string Signature { get; }
        public string Connector { get; }
        public bool DoNotGenerateAcw { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Internet = "android.permission.INTERNET";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string ReadMediaImages = "android.permission.READ_MEDIA_IMAGES";
            public const string ReadMediaVideo = "android.permission.READ_MEDIA_VIDEO";
            public const string ReadMediaVisualUserSelected = "android.permission.READ_MEDIA_VISUAL_USER_SELECTED";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string ScheduleExactAlarm = "android.permission.SCHEDULE_EXACT_ALARM";
            public const string Vibrate = "android.permission.VIBRATE";
        }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Lollipop = 21, LollipopMr1 = 22, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31, Tiramisu = 33, UpsideDownCake = 34
    }

    public static class Build
    {
        public static string Manufacturer => "Lorvevo";
        public static string Model => "StandIn Phone";
        public static string Brand => "lorvevo";

        public static class VERSION
        {
            // 22, so that SdkInt checks agree with OperatingSystem.IsAndroidVersionAtLeast(23+) being false on net10.0
            public static BuildVersionCodes SdkInt => BuildVersionCodes.LollipopMr1;
            public static string Release => "5.1";
        }
    }

    /// <summary>android.os.Bundle: a typed key/value map.</summary>
    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new();

        public Bundle() { }
        public Bundle(Bundle other) { if (other != null) foreach (var kv in other.Values) Values[kv.Key] = kv.Value; }

        public bool IsEmpty => Values.Count == 0;
        public int Size() => Values.Count;
        public ICollection<string> KeySet() => Values.Keys;
        public bool ContainsKey(string key) => Values.ContainsKey(key);
        public void Remove(string key) => Values.Remove(key);
        public object Get(string key) => Values.TryGetValue(key, out var v) ? v : null;

        public void PutString(string key, string value) => Values[key] = value;
        public void PutInt(string key, int value) => Values[key] = value;
        public void PutLong(string key, long value) => Values[key] = value;
        public void PutDouble(string key, double value) => Values[key] = value;
        public void PutBoolean(string key, bool value) => Values[key] = value;

        /// <summary>
        /// Any stored value is turned into text here, whereas Android's getString gives null when
        /// the value under the key is not a string.
        /// </summary>
        public string GetString(string key) => Get(key)?.ToString();
        public string GetString(string key, string defaultValue) => GetString(key) ?? defaultValue;
        public int GetInt(string key, int defaultValue = 0) => Get(key) is int i ? i : defaultValue;
        /// <summary>
        /// An int value is widened to long here, whereas Android's getLong gives the default when
        /// the stored value is not a long.
        /// </summary>
        public long GetLong(string key, long defaultValue = 0) => Get(key) is long l ? l : Get(key) is int i ? i : defaultValue;
        public double GetDouble(string key, double defaultValue = 0) => Get(key) is double d ? d : defaultValue;
        public bool GetBoolean(string key, bool defaultValue = false) => Get(key) is bool b ? b : defaultValue;

        public override string ToString() => "Bundle[{" + string.Join(", ", System.Linq.Enumerable.Select(Values, kv => kv.Key + "=" + kv.Value)) + "}]";
    }

    public interface IBinder : Runtime.IJavaObject { }

    public class Binder : Java.Lang.Object, IBinder { }

    public class CancellationSignal : Java.Lang.Object
    {
        readonly CancellationTokenSource _cts = new();
        public bool IsCanceled => _cts.IsCancellationRequested;
        public void Cancel() => _cts.Cancel();
        internal CancellationToken Token => _cts.Token;
    }

    public enum WakeLockFlags { Partial = 1, Full = 26 }

    public sealed class LocaleList : Java.Lang.Object
    {
        readonly Java.Util.Locale[] _locales;
        public LocaleList(params Java.Util.Locale[] locales) { _locales = locales; }
        public int Size() => _locales.Length;
        public bool IsEmpty => _locales.Length == 0;
        public Java.Util.Locale Get(int index) => index >= 0 && index < _locales.Length ? _locales[index] : null;
        public static LocaleList Default => new LocaleList(Java.Util.Locale.Default);
    }

    public class VibrationEffect : Java.Lang.Object
    {
        public const int DefaultAmplitude = -1;
        VibrationEffect(long ms, int amplitude) { Milliseconds = ms; Amplitude = amplitude; }
        public long Milliseconds { get; }
        public int Amplitude { get; }
        public static VibrationEffect CreateOneShot(long milliseconds, int amplitude) => new VibrationEffect(milliseconds, amplitude);
    }

    /// <summary>Records each vibration (the device has no motor).</summary>
    public class Vibrator : Java.Lang.Object
    {
        public bool HasVibrator => true;
        public void Vibrate(long milliseconds) => StandIn.Device.Record(StandIn.Device.Vibrations, milliseconds, "vibrate " + milliseconds + " ms");
        public void Vibrate(VibrationEffect effect) => Vibrate(effect.Milliseconds);
        public void Cancel() { }
    }

    public class VibratorManager : Java.Lang.Object
    {
        public Vibrator DefaultVibrator { get; } = new Vibrator();
    }

    public static class SystemClock
    {
        public static long ElapsedRealtime() => Environment.TickCount64;
        public static long UptimeMillis() => Environment.TickCount64;
        /// <summary>
        /// This gives milliseconds of elapsed time, not the CPU time of the calling thread that
        /// Android measures.
        /// </summary>
        public static long CurrentThreadTimeMillis() => Environment.TickCount64;
    }

    public class Handler : Java.Lang.Object
    {
        public Handler() { }
        /// <summary>
        /// The looper is ignored and every post goes to the device's queue, whereas Android runs
        /// the action on the thread of the given looper.
        /// </summary>
        public Handler(Looper looper) { }
        public bool Post(Action action) { StandIn.Device.Post(action); return true; }
        public bool PostDelayed(Action action, long delayMillis)
        {
            System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(_ => StandIn.Device.Post(action));
            return true;
        }
    }

    public sealed class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
        public static Looper MyLooper() => MainLooper;
    }
}
