// Stand-in for MAUI's XAML markup extensions ({Binding}, {StaticResource}, {DynamicResource}, {x:Static},
// {x:Reference}, {x:Type}, {x:Null}, {AppThemeBinding}, {OnPlatform}, {OnIdiom}, custom IMarkupExtension) and their parser.
using System.Text;
using System.Xml.Linq;

namespace Microsoft.Maui.Controls.Xaml
{
    public interface IProvideValueTarget
    {
        object TargetObject { get; }
        object TargetProperty { get; }
    }

    /// <summary>A parsed markup extension: {Name positional, Key=Value}; values are strings or nested Markup.</summary>
    sealed class Markup
    {
        public static readonly object Handled = new();
        public XNamespace Ns;
        public string Name;
        public XElement Context;
        public readonly List<object> Positional = new();
        public readonly Dictionary<string, object> Named = new();

        static readonly HashSet<string> ElementForms = new() { "Binding", "AppThemeBinding", "StaticResource", "DynamicResource", "Static", "Reference", "Type" };

        public object Arg(string name) => Named.TryGetValue(name, out var v) ? v : Positional.FirstOrDefault();

        public static Markup FromElement(XElement e)
        {
            if (!ElementForms.Contains(e.Name.LocalName) || e.Name.Namespace != XamlTypes.MauiNs && e.Name.Namespace != XamlTypes.XNs)
                return null;
            var m = new Markup { Ns = e.Name.Namespace, Name = e.Name.LocalName, Context = e };
            foreach (var a in e.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace == XNamespace.None))
                m.Named[a.Name.LocalName] = a.Value;
            return m;
        }

        public static Markup Parse(string s, XElement ctx)
        {
            int i = 0;
            var m = Parse(s, ref i, ctx);
            if (s[i..].Trim().Length > 0)
                throw new XamlParseException($"Unexpected text after markup extension: {s}");
            return m;
        }

        static Markup Parse(string s, ref int i, XElement ctx)
        {
            i++;
            SkipSpace(s, ref i);
            int start = i;
            while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != ',' && s[i] != '}')
                i++;
            var full = s[start..i];
            int colon = full.IndexOf(':');
            var m = new Markup
            {
                Ns = colon < 0 ? ctx.GetDefaultNamespace() : ctx.GetNamespaceOfPrefix(full[..colon]) ?? throw new XamlParseException($"Unknown prefix in {full}"),
                Name = full[(colon + 1)..],
                Context = ctx,
            };
            while (true)
            {
                SkipSpace(s, ref i);
                if (i >= s.Length)
                    throw new XamlParseException($"Unterminated markup extension: {s}");
                if (s[i] == '}')
                {
                    i++;
                    return m;
                }
                if (s[i] == ',')
                {
                    i++;
                    continue;
                }
                var value = ReadValue(s, ref i, ctx, out bool quoted);
                SkipSpace(s, ref i);
                if (!quoted && value is string key && i < s.Length && s[i] == '=')
                {
                    i++;
                    SkipSpace(s, ref i);
                    m.Named[key] = ReadValue(s, ref i, ctx, out _);
                }
                else
                    m.Positional.Add(value);
            }
        }

        static object ReadValue(string s, ref int i, XElement ctx, out bool quoted)
        {
            quoted = false;
            if (s[i] == '{')
                return Parse(s, ref i, ctx);
            var sb = new StringBuilder();
            if (s[i] is '\'' or '"')
            {
                quoted = true;
                char q = s[i++];
                while (i < s.Length && s[i] != q)
                {
                    if (s[i] == '\\' && i + 1 < s.Length)
                        i++;
                    sb.Append(s[i++]);
                }
                i++;
                return sb.ToString();
            }
            while (i < s.Length && s[i] != ',' && s[i] != '}' && s[i] != '=')
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                    i++;
                sb.Append(s[i++]);
            }
            return sb.ToString().Trim();
        }

        static void SkipSpace(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i]))
                i++;
        }
    }

    sealed class ValueTargetProvider : IServiceProvider, IProvideValueTarget
    {
        public object TargetObject { get; init; }
        public object TargetProperty { get; init; }
        /// <summary>
        /// Only a request for a type this object itself implements gets an answer, so an extension
        /// asking for type resolution, the root object or line information gets null here; MAUI's
        /// service provider supplies those services as well.
        /// </summary>
        public object GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;
    }

    sealed partial class XamlBuilder
    {
        object Provide(Markup m, Type target, object obj, BindableProperty bp, XElement ctx)
        {
            object R(string key, Type type) => m.Named.TryGetValue(key, out var v) ? Resolve(v, type, obj, bp, ctx) : null;
            string Text(string key) => (string)m.Arg(key);

            if (m.Ns == XamlTypes.XNs)
                switch (m.Name)
                {
                    case "Null":
                        return null;
                    case "Type":
                        return _types.ResolveTypeName(Text("TypeName"), m.Context);
                    case "Reference":
                        return Lookup(Text("Name")) ?? throw new ForwardReference(Text("Name"));
                    case "Static":
                        var member = Text("Member");
                        int dot = member.LastIndexOf('.');
                        var type = _types.ResolveTypeName(member[..dot], m.Context);
                        return XamlTypes.StaticMember(type, member[(dot + 1)..], out var value) ? value
                            : throw new XamlParseException($"x:Static: {member} not found");
                }
            if (m.Ns == XamlTypes.MauiNs)
                switch (m.Name)
                {
                    case "Binding":
                        var binding = new Binding();
                        if (m.Positional.Count > 0)
                            binding.Path = (string)m.Positional[0];
                        foreach (var (key, v) in m.Named)
                            SetMember(binding, key, v, ctx);
                        return binding;
                    case "StaticResource":
                        return StaticResource(Text("Key"));
                    case "DynamicResource":
                        if (obj is BindableObject && bp != null && obj.GetType().GetMethod("SetDynamicResource", new[] { typeof(BindableProperty), typeof(string) }) is { } setDynamic)
                        {
                            setDynamic.Invoke(obj, new object[] { bp, Text("Key") });
                            return Markup.Handled;
                        }
                        return StaticResource(Text("Key"));
                    case "AppThemeBinding":
                        return new AppThemeBinding { Light = R("Light", target), Dark = R("Dark", target), Default = R("Default", target) };
                    case "OnPlatform":
                        // Always takes the Android value, falling back to Default when there is
                        // none, whatever device the app runs on; MAUI chooses the value by the
                        // platform it is actually running on.
                        return m.Named.ContainsKey("Android") ? R("Android", target) : R("Default", target);
                    case "OnIdiom":
                        // Always takes the Phone value, falling back to Default when there is
                        // none; MAUI chooses by the idiom of the device it is running on.
                        return m.Named.ContainsKey("Phone") ? R("Phone", target) : R("Default", target);
                }

            var extType = _types.TryResolve(m.Ns, m.Name + "Extension", ctx) ?? _types.Resolve(m.Ns, m.Name, ctx);
            var instance = m.Positional.Count == 0 ? Activator.CreateInstance(extType) : CreateWithArgs(extType, m.Positional, ctx);
            foreach (var (key, v) in m.Named)
                SetMember(instance, key, v, ctx);
            return instance is IMarkupExtension ext ? ext.ProvideValue(new ValueTargetProvider { TargetObject = obj, TargetProperty = bp }) : instance;
        }

        object CreateWithArgs(Type type, List<object> args, XElement ctx)
        {
            var ctor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == args.Count)
                       ?? throw new XamlParseException($"No constructor of {type.Name} takes {args.Count} arguments");
            return ctor.Invoke(ctor.GetParameters().Select((p, i) => Resolve(args[i], p.ParameterType, null, null, ctx)).ToArray());
        }
    }
}
