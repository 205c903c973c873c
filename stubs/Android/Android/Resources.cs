// Stands in for Android.Content.Res.Resources and Android.Util of Mono.Android: the app's resources are read from the
// res files its build copied to android/res, by the ids aapt gave them (see Android.StandIn.targets).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.StandIn;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        const int NavigationBarHeightId = 0x01050001, StatusBarHeightId = 0x01050002;
        static readonly Dictionary<int, (string Type, string Name)> Names = new();
        static readonly Dictionary<(string Type, string Name), int> Ids = new();
        static Dictionary<(string, string), string> _values;
        static readonly string[] TypeFolders = { "drawable", "mipmap", "layout", "xml", "raw" };

        public static Resources System { get; } = new Resources();

        /// <summary>Called by the generated designer of the app: its ids and their names.</summary>
        public static void RegisterApplication(Type resourceConstant)
        {
            lock (Names)
                foreach (var nested in resourceConstant.GetNestedTypes())
                {
                    var type = TypeName(nested.Name);
                    foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.IsLiteral && f.FieldType == typeof(int)))
                    {
                        var id = (int)f.GetRawConstantValue();
                        Names[id] = (type, f.Name);
                        Ids[(type, f.Name)] = id;
                    }
                }
        }

        static string TypeName(string designerClass) => designerClass switch
        {
            "Attribute" => "attr", "Dimension" => "dimen", "Animation" => "anim", "Boolean" => "bool",
            _ => designerClass.ToLowerInvariant(),
        };

        public static string ResDir { get; set; } = Path.Combine(AppContext.BaseDirectory, "android", "res");

        public Android.Util.DisplayMetrics DisplayMetrics { get { var m = new Android.Util.DisplayMetrics(); m.SetToDefaults(); return m; } }
        public Configuration Configuration { get; } = new Configuration();

        /// <summary>(type, name) of an id; throws Resources.NotFoundException like Android.</summary>
        public static (string Type, string Name) NameOf(int id)
        {
            lock (Names) if (Names.TryGetValue(id, out var n)) return n;
            throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
        }

        /// <summary>The file of a file resource (drawable, mipmap, layout...), null for a value resource.</summary>
        public static string FileOf(int id)
        {
            var (type, name) = NameOf(id);
            foreach (var dir in Directory.Exists(ResDir) ? Directory.GetDirectories(ResDir) : Array.Empty<string>())
            {
                if (Path.GetFileName(dir).Split('-')[0] != type) continue;
                var file = Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileName(f).Split('.')[0] == name);
                if (file != null) return file;
            }
            return null;
        }

        static string Value(int id)
        {
            var key = NameOf(id);
            if (_values == null)
            {
                var values = new Dictionary<(string, string), string>();
                foreach (var file in Directory.Exists(ResDir) ? Directory.GetFiles(ResDir, "*.xml", SearchOption.AllDirectories) : Array.Empty<string>())
                {
                    // Only a folder named exactly values is read, so qualified folders such as
                    // values-night or values-fr never apply, unlike Android, which picks the best
                    // match for the device configuration.
                    if (!Path.GetFileName(Path.GetDirectoryName(file)).Equals("values")) continue;
                    foreach (var e in XDocument.Load(file).Root.Elements())
                    {
                        var name = (string)e.Attribute("name");
                        var type = e.Name.LocalName == "item" ? (string)e.Attribute("type") : e.Name.LocalName;
                        if (name != null && type != null) values[(type, name.Replace('.', '_'))] = e.Value.Trim();
                    }
                }
                _values = values;
            }
            for (int depth = 0; depth < 8; depth++)
            {
                if (!_values.TryGetValue(key, out var v)) throw new NotFoundException(key.Type + "/" + key.Name + " has no value");
                if (!v.StartsWith("@")) return v;
                var refd = v.TrimStart('@').Split('/');
                key = (refd[0], refd[1]);
            }
            throw new NotFoundException("reference loop at " + key.Type + "/" + key.Name);
        }

        /// <summary>A colour value (#RGB, #ARGB, #RRGGBB, #AARRGGBB) as an ARGB int.</summary>
        public static int ParseColor(string s)
        {
            s = s.TrimStart('#');
            if (s.Length <= 4) s = string.Concat(s.Select(c => new string(c, 2)));
            var v = uint.Parse(s, NumberStyles.HexNumber);
            return (int)(s.Length == 6 ? v | 0xFF000000 : v);
        }

        public int GetColor(int id, Theme theme = null) => ParseColor(Value(id));
        public string GetString(int id) => Value(id);

        public float GetDimension(int id)
        {
            if (id == NavigationBarHeightId) return Device.NavigationBarHeightPixels;
            if (id == StatusBarHeightId) return Device.StatusBarHeightPixels;
            var v = Value(id);
            var unit = new string(v.SkipWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            var number = float.Parse(v.Substring(0, v.Length - unit.Length), CultureInfo.InvariantCulture);
            return unit switch { "dp" or "dip" or "sp" => number * Device.Density, "pt" => number * Device.Density * 160 / 72, "in" => number * Device.Density * 160, "mm" => number * Device.Density * 160 / 25.4f, _ => number };
        }

        /// <summary>
        /// Math.Round rounds halves to even and lets a small nonzero size become 0, whereas Android
        /// rounds halves away from zero and gives at least 1 pixel for a nonzero dimension: 2.5 px
        /// is 2 here and 3 on Android, and 0.3 px is 0 here and 1 on Android.
        /// </summary>
        public int GetDimensionPixelSize(int id) => (int)Math.Round(GetDimension(id));
        public int GetDimensionPixelOffset(int id) => (int)GetDimension(id);

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            if (defPackage == "android")
                return (defType, name) switch { ("dimen", "navigation_bar_height") => NavigationBarHeightId, ("dimen", "status_bar_height") => StatusBarHeightId, _ => 0 };
            // A name in the package:type/name form is not parsed here, so it gives 0, while
            // Android resolves it even when defType is null.
            lock (Names) return Ids.TryGetValue((defType, name), out var id) ? id : 0;
        }

        public Graphics.Drawables.Drawable GetDrawable(int id, Theme theme = null) => Graphics.Drawables.Drawable.FromResource(this, id);

        public sealed class Theme : Java.Lang.Object { }

        public class NotFoundException : Java.Lang.Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }
        public int DensityDpi { get; set; }
        public float ScaledDensity { get; set; }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Xdpi { get; set; }
        public float Ydpi { get; set; }

        public void SetToDefaults()
        {
            Density = ScaledDensity = Device.Density;
            DensityDpi = (int)(Device.Density * 160);
            Xdpi = Ydpi = DensityDpi;
            WidthPixels = Device.WidthPixels;
            HeightPixels = Device.HeightPixels;
        }
    }

    public interface IAttributeSet
    {
        int AttributeCount { get; }
        string GetAttributeName(int index);
        string GetAttributeValue(int index);
        string GetAttributeValue(string namespaceUri, string attribute);
    }

    public sealed class Size : Java.Lang.Object
    {
        public Size(int width, int height) { Width = width; Height = height; }
        public int Width { get; }
        public int Height { get; }
        public override string ToString() => Width + "x" + Height;
    }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit switch
        {
            ComplexUnitType.Dip or ComplexUnitType.Sp => value * metrics.Density,
            ComplexUnitType.Pt => value * metrics.Xdpi / 72,
            ComplexUnitType.In => value * metrics.Xdpi,
            ComplexUnitType.Mm => value * metrics.Xdpi / 25.4f,
            _ => value,
        };
    }

    /// <summary>Logcat, printed to the console and kept in Device.Logcat.</summary>
    public static class Log
    {
        static int Write(char level, string tag, string msg)
        {
            var line = level + "/" + tag + ": " + msg;
            Device.Record(Device.Logcat, line, line);
            return line.Length;
        }

        public static int Verbose(string tag, string msg) => Write('V', tag, msg);
        public static int Debug(string tag, string msg) => Write('D', tag, msg);
        public static int Info(string tag, string msg) => Write('I', tag, msg);
        public static int Warn(string tag, string msg) => Write('W', tag, msg);
        public static int Error(string tag, string msg) => Write('E', tag, msg);
        public static int Error(string tag, string msg, Java.Lang.Throwable tr) => Write('E', tag, msg + "\n" + tr);
        public static int Wtf(string tag, string msg) => Write('A', tag, msg);
    }
}
