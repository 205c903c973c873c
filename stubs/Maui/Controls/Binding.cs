// Stand-in for Microsoft.Maui.Controls bindings: Binding (dotted/indexer paths, Source, modes, converter, StringFormat,
// FallbackValue/TargetNullValue, INotifyPropertyChanged followed along the path), AppThemeBinding, IValueConverter,
// and the SetBinding/SetAppThemeColor/SetAppTheme extensions.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object FallbackValue { get; set; }
        public object TargetNullValue { get; set; }
        internal abstract BindingExpression CreateExpression(BindableObject target, BindableProperty property, BindableObject.ValueSource source);
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";
        public static readonly object DoNothing = new();
        public Binding() { }
        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null, string stringFormat = null, object source = null)
        {
            Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter; StringFormat = stringFormat; Source = source;
        }
        public string Path { get; set; } = SelfPath;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
        public string UpdateSourceEventName { get; set; }
        internal override BindingExpression CreateExpression(BindableObject target, BindableProperty property, BindableObject.ValueSource source) => new PathExpression(this, target, property, source);
    }

    /// <summary>A value picked by the application's theme (the object behind {AppThemeBinding} and SetAppTheme).</summary>
    public sealed class AppThemeBinding : BindingBase
    {
        public object Light { get; set; }
        public object Dark { get; set; }
        public object Default { get; set; }
        /// <summary>
        /// A Light or Dark set to null falls back to Default in this stub, whereas MAUI tracks
        /// whether each value was set and gives an explicitly set null as it is.
        /// </summary>
        internal object Pick() => (Application.Current?.RequestedTheme == AppTheme.Dark ? Dark : Light) ?? Default;
        internal override BindingExpression CreateExpression(BindableObject target, BindableProperty property, BindableObject.ValueSource source) => new ThemeExpression(this, target, property, source);
    }

    internal abstract class BindingExpression
    {
        protected readonly BindableObject Target;
        protected readonly BindableProperty Property;
        readonly BindableObject.ValueSource _source;
        protected bool Applied;
        protected BindingExpression(BindingBase binding, BindableObject target, BindableProperty property, BindableObject.ValueSource source)
        {
            Binding = binding; Target = target; Property = property; _source = source;
            Mode = binding.Mode == BindingMode.Default ? property.DefaultBindingMode : binding.Mode;
        }
        public BindingBase Binding { get; }
        public BindingMode Mode { get; }
        public virtual void Apply() { Applied = true; Refresh(); }
        public virtual void Unapply() => Applied = false;
        public virtual void OnContextChanged() { if (Applied) Refresh(); }
        public virtual void UpdateSource() { }
        protected abstract void Refresh();
        protected void SetTarget(object value)
        {
            if (value == global::Microsoft.Maui.Controls.Binding.DoNothing) return;
            if (value == null && Binding.TargetNullValue != null) value = Binding.TargetNullValue;
            if (value != null && Binding.StringFormat != null) value = string.Format(CultureInfo.CurrentCulture, Binding.StringFormat, value);
            if (value == BindableProperty.UnsetValue) value = Property.DefaultValue;
            // A value that cannot be converted makes this stub store the property's default value,
            // whereas MAUI reports a binding failure and leaves the target's value as it was.
            if (value != null && !Property.ReturnType.IsInstanceOfType(value) && !TypeConversion.TryConvert(value, Property.ReturnType, out value)) value = Property.DefaultValue;
            Target.SetValueCore(Property, value, _source, true);
        }
    }

    sealed class ThemeExpression : BindingExpression
    {
        static readonly List<WeakReference<ThemeExpression>> Live = new();
        public ThemeExpression(AppThemeBinding b, BindableObject t, BindableProperty p, BindableObject.ValueSource s) : base(b, t, p, s) { }
        public override void Apply() { lock (Live) Live.Add(new(this)); base.Apply(); }
        public override void Unapply() { base.Unapply(); lock (Live) Live.RemoveAll(w => !w.TryGetTarget(out var e) || e == this); }
        protected override void Refresh() => SetTarget(((AppThemeBinding)Binding).Pick());
        internal static void ThemeChanged()
        {
            List<ThemeExpression> alive = new();
            lock (Live) { Live.RemoveAll(w => !w.TryGetTarget(out _)); foreach (var w in Live) if (w.TryGetTarget(out var e)) alive.Add(e); }
            foreach (var e in alive) e.OnContextChanged();
        }
    }

    sealed class PathExpression : BindingExpression
    {
        readonly Binding _binding;
        readonly (string Name, string[] Indexes)[] _steps;
        readonly List<(INotifyPropertyChanged Obj, PropertyChangedEventHandler Handler)> _subs = new();

        public PathExpression(Binding b, BindableObject t, BindableProperty p, BindableObject.ValueSource s) : base(b, t, p, s)
        {
            _binding = b;
            _steps = Parse(b.Path);
        }

        static (string, string[])[] Parse(string path)
        {
            path = path?.Trim();
            if (string.IsNullOrEmpty(path) || path == ".") return [];
            var result = new List<(string, string[])>();
            foreach (var raw in path.Split('.'))
            {
                var part = raw.Trim();
                var b = part.IndexOf('[');
                var name = b < 0 ? part : part[..b];
                var idx = new List<string>();
                while (b >= 0)
                {
                    var e = part.IndexOf(']', b);
                    idx.Add(part[(b + 1)..e].Trim());
                    b = part.IndexOf('[', e);
                }
                result.Add((name, idx.ToArray()));
            }
            return result.ToArray();
        }

        object SourceRoot => _binding.Source ?? (Property == BindableObject.BindingContextProperty && Target is Element e ? e.Parent?.BindingContext : Target.BindingContext);

        public override void OnContextChanged() { if (Applied && _binding.Source == null) Refresh(); }

        public override void Unapply() { base.Unapply(); Unsubscribe(); }

        void Unsubscribe() { foreach (var (o, h) in _subs) o.PropertyChanged -= h; _subs.Clear(); }

        protected override void Refresh()
        {
            Unsubscribe();
            var ok = Walk(SourceRoot, _steps.Length, Mode is BindingMode.OneWay or BindingMode.TwoWay, out var value);
            if (Mode == BindingMode.OneWayToSource) { UpdateSource(); return; }
            if (!ok) { SetTarget(_binding.FallbackValue ?? Property.DefaultValue); return; }
            if (_binding.Converter != null) value = _binding.Converter.Convert(value, Property.ReturnType, _binding.ConverterParameter, CultureInfo.CurrentUICulture);
            SetTarget(value);
        }

        bool Walk(object obj, int count, bool subscribe, out object value)
        {
            value = obj;
            if (_binding.Source == null && obj == null && count > 0) return false;
            for (var i = 0; i < count; i++)
            {
                if (value == null) return false;
                var (name, idx) = _steps[i];
                if (subscribe && value is INotifyPropertyChanged npc) Subscribe(npc, name, idx.Length > 0);
                if (name.Length > 0 && !TryGet(value, name, out value)) return false;
                foreach (var ix in idx)
                {
                    if (value == null) return false;
                    if (subscribe && value is INotifyPropertyChanged inpc) Subscribe(inpc, "Item", true);
                    if (!TryIndex(value, ix, out value)) return false;
                }
            }
            return true;
        }

        void Subscribe(INotifyPropertyChanged npc, string name, bool indexed)
        {
            PropertyChangedEventHandler h = (_, e) =>
            {
                var n = e.PropertyName;
                if (string.IsNullOrEmpty(n) || n == name || (indexed && (n == "Item[]" || n.StartsWith("Item[") || n == name + "[]"))) Refresh();
            };
            npc.PropertyChanged += h;
            _subs.Add((npc, h));
        }

        static PropertyInfo FindProperty(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }

        static bool TryGet(object obj, string name, out object value)
        {
            var p = FindProperty(obj.GetType(), name);
            if (p == null || !p.CanRead) { value = null; return false; }
            value = p.GetValue(obj);
            return true;
        }

        static PropertyInfo FindIndexer(Type t, string index, out object key)
        {
            key = index;
            foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var ps = p.GetIndexParameters();
                if (ps.Length != 1) continue;
                if (TypeConversion.TryConvert(index, ps[0].ParameterType, out var k)) { key = k; return p; }
            }
            return null;
        }

        static bool TryIndex(object obj, string index, out object value)
        {
            value = null;
            if (obj is Array a && int.TryParse(index, out var ai)) { if (ai >= a.Length) return false; value = a.GetValue(ai); return true; }
            var p = FindIndexer(obj.GetType(), index, out var key);
            if (p == null) { if (obj is IList l && int.TryParse(index, out var li) && li < l.Count) { value = l[li]; return true; } return false; }
            try { value = p.GetValue(obj, [key]); return true; }
            catch (TargetInvocationException e) when (e.InnerException is ArgumentOutOfRangeException or KeyNotFoundException or IndexOutOfRangeException) { return false; }
        }

        public override void UpdateSource()
        {
            if (!Applied || Mode is BindingMode.OneWay or BindingMode.OneTime || _steps.Length == 0) return;
            if (!Walk(SourceRoot, _steps.Length - 1, false, out var obj) || obj == null) return;
            var value = Target.GetValue(Property);
            var (name, idx) = _steps[^1];
            if (idx.Length > 0)
            {
                for (var i = 0; i < idx.Length - 1; i++) if (!TryIndex(obj, idx[i], out obj) || obj == null) return;
                if (name.Length > 0 && !TryGet(obj, name, out obj)) return;
                var ip = FindIndexer(obj.GetType(), idx[^1], out var key);
                if (ip?.CanWrite != true) return;
                value = Back(value, ip.PropertyType);
                if (value != global::Microsoft.Maui.Controls.Binding.DoNothing) ip.SetValue(obj, TypeConversion.Convert(value, ip.PropertyType), [key]);
                return;
            }
            var p = FindProperty(obj.GetType(), name);
            if (p?.CanWrite != true) return;
            value = Back(value, p.PropertyType);
            if (value == global::Microsoft.Maui.Controls.Binding.DoNothing) return;
            if (TypeConversion.TryConvert(value, p.PropertyType, out var v) && !Equals(p.GetValue(obj), v)) p.SetValue(obj, v);
        }

        object Back(object value, Type type) => _binding.Converter != null ? _binding.Converter.ConvertBack(value, type, _binding.ConverterParameter, CultureInfo.CurrentUICulture) : value;
    }

    /// <summary>Value conversions applied when a value reaches a bindable property of another type.</summary>
    static class TypeConversion
    {
        public static object Convert(object value, Type type) => TryConvert(value, type, out var r) ? r
            : throw new ArgumentException($"Value of type {value?.GetType()} cannot be converted to {type}");

        public static bool TryConvert(object value, Type type, out object result)
        {
            result = value;
            if (type == typeof(object)) return true;
            if (value == null) { result = type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null; return true; }
            if (type.IsInstanceOfType(value)) return true;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                if (target == typeof(string)) { result = System.Convert.ToString(value, CultureInfo.InvariantCulture); return true; }
                if (value is string s)
                {
                    if (target.IsEnum) { result = Enum.Parse(target, s, true); return true; }
                    if (target == typeof(Color)) { result = Color.Parse(s); return result != null; }
                    if (target == typeof(Thickness)) { var n = s.Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray(); result = n.Length switch { 1 => new Thickness(n[0]), 2 => new Thickness(n[0], n[1]), _ => new Thickness(n[0], n[1], n[2], n[3]) }; return true; }
                    if (target == typeof(Uri)) { result = new Uri(s, UriKind.RelativeOrAbsolute); return true; }
                    if (target == typeof(GridLength)) { var t = s.Trim(); result = t.Equals("Auto", StringComparison.OrdinalIgnoreCase) ? GridLength.Auto : t.EndsWith('*') ? new GridLength(t.Length == 1 ? 1 : double.Parse(t[..^1], CultureInfo.InvariantCulture), GridUnitType.Star) : new GridLength(double.Parse(t, CultureInfo.InvariantCulture)); return true; }
                    var named = (object)target.GetField(s.Trim(), BindingFlags.Public | BindingFlags.Static) ?? target.GetProperty(s.Trim(), BindingFlags.Public | BindingFlags.Static);
                    if (named != null) { result = named is FieldInfo f ? f.GetValue(null) : ((PropertyInfo)named).GetValue(null); if (target.IsInstanceOfType(result)) return true; }
                }
                var op = target.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(value.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static))
                    .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == target && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
                if (op != null) { result = op.Invoke(null, [value]); return true; }
                if (target.IsEnum && value is IConvertible) { result = Enum.ToObject(target, value); return true; }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target)) { result = System.Convert.ChangeType(value, target, CultureInfo.InvariantCulture); return true; }
            }
            catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException or ArgumentException or TargetInvocationException) { }
            result = null;
            return false;
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
        public static void SetAppThemeColor(this BindableObject self, BindableProperty targetProperty, Color light, Color dark)
            => self.SetBinding(targetProperty, new AppThemeBinding { Light = light, Dark = dark });
        public static void SetAppTheme<T>(this BindableObject self, BindableProperty targetProperty, T light, T dark)
            => self.SetBinding(targetProperty, new AppThemeBinding { Light = light, Dark = dark });
    }
}
