// Stand-in for MAUI's XAML type resolution (default xmlns, clr-namespace across loaded assemblies, x: types,
// x:TypeArguments) and its type converters for attribute strings (colors, Thickness, GridLength, row/column
// definitions, LayoutOptions, font sizes, ImageSource, enums, Rect, Keyboard, numbers in invariant culture...).
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls.Xaml
{
    sealed class XamlTypes
    {
        public const string MauiNs = "http://schemas.microsoft.com/dotnet/2021/maui";
        public const string XNs = "http://schemas.microsoft.com/winfx/2009/xaml";
        public const string McNs = "http://schemas.openxmlformats.org/markup-compatibility/2006";

        static readonly string[] MauiClrNamespaces =
            { "Microsoft.Maui.Controls", "Microsoft.Maui.Controls.Shapes", "Microsoft.Maui.Graphics", "Microsoft.Maui", "Microsoft.Maui.Controls.Xaml" };
        static readonly ConcurrentDictionary<string, Type> Cache = new();
        /// <summary>
        /// Named font sizes become fixed numbers in this stub, while MAUI works them out for the
        /// current platform and device idiom.
        /// </summary>
        static readonly Dictionary<string, double> NamedFontSizes = new(StringComparer.OrdinalIgnoreCase)
        {
            ["Default"] = 14, ["Micro"] = 10, ["Small"] = 12, ["Medium"] = 16, ["Large"] = 20, ["Body"] = 16,
            ["Header"] = 14, ["Title"] = 24, ["Subtitle"] = 16, ["Caption"] = 12,
        };

        readonly Assembly _assembly;
        bool _referencesLoaded;

        public XamlTypes(Assembly assembly) => _assembly = assembly;

        public Type Resolve(XElement e) => Resolve(e.Name.Namespace, e.Name.LocalName, e, TypeArguments(e));

        public Type Resolve(XNamespace ns, string name, XElement ctx, Type[] args = null) =>
            TryResolve(ns, name, ctx, args) ?? throw new XamlParseException($"Type {name} not found in xmlns {ns.NamespaceName}");

        public Type TryResolve(XNamespace ns, string name, XElement ctx, Type[] args = null)
        {
            string[] clrNamespaces;
            var uri = ns.NamespaceName;
            // Only the built-in MAUI and x: URIs and clr-namespace or using: forms are recognized,
            // and any other URI gives null here, whereas MAUI also maps custom xmlns URIs that
            // assemblies declare through XmlnsDefinition attributes.
            if (uri == MauiNs)
                clrNamespaces = MauiClrNamespaces;
            else if (uri == XNs)
                clrNamespaces = new[] { "System" };
            else if (uri.StartsWith("clr-namespace:", StringComparison.Ordinal))
                clrNamespaces = new[] { uri["clr-namespace:".Length..].Split(';')[0].Trim() };
            else if (uri.StartsWith("using:", StringComparison.Ordinal))
                clrNamespaces = new[] { uri["using:".Length..].Trim() };
            else
                return null;
            var arity = args?.Length ?? 0;
            var metaName = arity > 0 ? $"{name}`{arity}" : name;
            var key = string.Join(";", clrNamespaces) + "|" + metaName;
            if (!Cache.TryGetValue(key, out var type))
            {
                type = Find(clrNamespaces, metaName);
                if (type == null && !_referencesLoaded)
                {
                    _referencesLoaded = true;
                    foreach (var reference in _assembly.GetReferencedAssemblies())
                        try { Assembly.Load(reference); } catch (Exception) { }
                    type = Find(clrNamespaces, metaName);
                }
                if (type == null)
                    return null;
                Cache[key] = type;
            }
            return arity > 0 ? type.MakeGenericType(args) : type;
        }

        Type Find(string[] clrNamespaces, string metaName)
        {
            var assemblies = new[] { _assembly, typeof(BindableObject).Assembly, typeof(Color).Assembly }
                .Concat(AppDomain.CurrentDomain.GetAssemblies()).Distinct().ToList();
            foreach (var ns in clrNamespaces)
                foreach (var a in assemblies)
                    if (a.GetType(ns + "." + metaName) is { } t)
                        return t;
            return null;
        }

        Type[] TypeArguments(XElement e) =>
            ((string)e.Attribute(XName.Get("TypeArguments", XNs)))?.Split(',').Select(a => ResolveTypeName(a.Trim(), e)).ToArray();

        /// <summary>A "prefix:Name" or "Name" type reference as XAML writes it in attribute values.</summary>
        public Type ResolveTypeName(string qualified, XElement ctx)
        {
            int colon = qualified.IndexOf(':');
            var ns = colon < 0 ? ctx.GetDefaultNamespace() : ctx.GetNamespaceOfPrefix(qualified[..colon])
                     ?? throw new XamlParseException($"Unknown prefix in {qualified}");
            return Resolve(ns, qualified[(colon + 1)..], ctx);
        }

        public static PropertyInfo Property(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
                if (t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly) is { } p && p.GetIndexParameters().Length == 0)
                    return p;
            return null;
        }

        public static BindableProperty BindablePropertyOf(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
                if (t.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)?.GetValue(null) is BindableProperty bp)
                    return bp;
            return null;
        }

        public static MethodInfo Method(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
                if (t.GetMethod(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly) is { } m)
                    return m;
            return null;
        }

        public static bool StaticMember(Type type, string name, out object value)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy | BindingFlags.IgnoreCase;
            value = type.GetField(name, flags) is { } f ? f.GetValue(null)
                  : type.GetProperty(name, flags) is { } p && p.GetIndexParameters().Length == 0 ? p.GetValue(null) : null;
            return value != null || type.GetField(name, flags) != null || type.GetProperty(name, flags) != null;
        }

        /// <summary>An object as the target type wants it: user-defined implicit conversions and number widening.</summary>
        public static object Coerce(object value, Type target)
        {
            var t = Nullable.GetUnderlyingType(target) ?? target;
            if (t.IsInstanceOfType(value))
                return value;
            var op = t.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(value.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(m => m.Name is "op_Implicit" or "op_Explicit" && m.ReturnType == t && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            if (op != null)
                return op.Invoke(null, new[] { value });
            if (value is IConvertible && (t.IsPrimitive || t == typeof(decimal)))
                return Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
            return value;
        }

        /// <summary>An attribute string converted to the target type.</summary>
        public object ConvertString(string s, Type target, XElement ctx)
        {
            var t = Nullable.GetUnderlyingType(target) ?? target;
            var inv = CultureInfo.InvariantCulture;
            if (t == typeof(string) || t == typeof(object))
                return s;
            s = s.Trim();
            if (t.IsEnum)
                return Enum.Parse(t, s.Contains('.') && !s.Contains(',') ? s[(s.LastIndexOf('.') + 1)..] : s, true);
            if (t == typeof(bool))
                return bool.Parse(s);
            if (t == typeof(double) && NamedFontSizes.TryGetValue(s, out var size))
                return size;
            if (t.IsPrimitive || t == typeof(decimal))
                return Convert.ChangeType(s, t, inv);
            if (t == typeof(Type))
                return ResolveTypeName(s, ctx);
            if (t == typeof(TimeSpan))
                return TimeSpan.Parse(s, inv);
            if (t == typeof(Uri))
                return new Uri(s, UriKind.RelativeOrAbsolute);
            if (t.GetCustomAttribute<TypeConverterAttribute>() is { } tca
                && Activator.CreateInstance(Type.GetType(tca.ConverterTypeName, true)) is TypeConverter converter && converter.CanConvertFrom(typeof(string)))
                return converter.ConvertFromInvariantString(s);
            if (t == typeof(Color))
                return StaticMember(typeof(Colors), s, out var named) ? named : Color.Parse(s);
            if (t == typeof(GridLength))
                return ParseGridLength(s);
            if (t == typeof(RowDefinitionCollection) || t == typeof(ColumnDefinitionCollection))
            {
                var definitions = Activator.CreateInstance(t);
                foreach (var part in s.Split(','))
                    XamlBuilder.TryAdd(definitions, t == typeof(RowDefinitionCollection) ? new RowDefinition(ParseGridLength(part)) : new ColumnDefinition(ParseGridLength(part)));
                return definitions;
            }
            if (t.IsAssignableFrom(typeof(List<string>)))
                return s.Split(',').Select(p => p.Trim()).ToList();
            if (StaticMember(t, s, out var member) && t.IsInstanceOfType(member))
                return member;
            if (t.GetMethod("op_Implicit", new[] { typeof(string) }) is { } fromString && fromString.ReturnType == t)
                return fromString.Invoke(null, new object[] { s });
            if (t.GetMethod("op_Implicit", new[] { typeof(Color) }) is { } fromColor && fromColor.ReturnType == t)
                return fromColor.Invoke(null, new[] { ConvertString(s, typeof(Color), ctx) });
            if (t.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, new[] { typeof(string) }) is { } parse && parse.ReturnType == t)
                return parse.Invoke(null, new object[] { s });
            var parts = s.Split(',');
            foreach (var ctor in t.GetConstructors().Where(c => c.GetParameters().Length == parts.Length))
            {
                try
                {
                    return ctor.Invoke(ctor.GetParameters().Select((p, i) => ConvertString(parts[i], p.ParameterType, ctx)).ToArray());
                }
                catch (Exception) { }
            }
            if (typeof(Element).IsAssignableFrom(t))
                return s;
            throw new XamlParseException($"Cannot convert \"{s}\" to {t.Name}");
        }

        static GridLength ParseGridLength(string s)
        {
            s = s.Trim();
            if (string.Equals(s, "Auto", StringComparison.OrdinalIgnoreCase))
                return GridLength.Auto;
            if (s.EndsWith('*'))
                return new GridLength(s.Length == 1 ? 1 : double.Parse(s[..^1], CultureInfo.InvariantCulture), GridUnitType.Star);
            return new GridLength(double.Parse(s, CultureInfo.InvariantCulture));
        }
    }

    sealed partial class XamlBuilder
    {
        object ConvertString(string s, Type target, XElement ctx) => _types.ConvertString(s, target, ctx);
    }
}
