// Stand-in for the MAUI XAML run-time loader (Microsoft.Maui.Controls.Xaml LoadFromXaml, as used when XAML
// compilation is off): builds the object tree of an embedded .xaml onto its x:Class instance.
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Maui.Controls.Internals;

namespace Microsoft.Maui.Controls.Xaml
{
    /// <summary>The loader entry points (named apart from MAUI's Extensions class: the app has its own Extensions).</summary>
    public static class XamlLoader
    {
        static readonly ConcurrentDictionary<Assembly, Dictionary<string, string>> Resources = new();

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            var names = Resources.GetOrAdd(callingType.Assembly, IndexXaml);
            // The resource is found by scanning every embedded .xaml for a root x:Class equal to
            // the type's full name, and the results are cached per assembly; MAUI locates the
            // resource through the assembly's XamlResourceId attributes instead.
            if (!names.TryGetValue(callingType.FullName, out var resource))
                throw new XamlParseException($"No embedded XAML has x:Class=\"{callingType.FullName}\"");
            using var reader = new StreamReader(callingType.Assembly.GetManifestResourceStream(resource));
            new XamlBuilder(view, callingType.Assembly).Load(reader.ReadToEnd());
            return view;
        }

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
        {
            new XamlBuilder(view, view.GetType().Assembly).Load(xaml);
            return view;
        }

        /// <summary>The element registered under an x:Name in the root's name scope (used by the generated fields).</summary>
        public static T FindByName<T>(object root, string name) =>
            (T)NameScope.GetNameScope((BindableObject)root)?.FindByName(name);

        static Dictionary<string, string> IndexXaml(Assembly assembly)
        {
            var map = new Dictionary<string, string>();
            foreach (var name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
            {
                using var reader = XmlReader.Create(assembly.GetManifestResourceStream(name));
                reader.MoveToContent();
                if (reader.GetAttribute("Class", XamlTypes.XNs) is { } cls)
                    map[cls] = name;
            }
            return map;
        }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message, Exception innerException = null) : base(message, innerException) { }
    }

    /// <summary>An x:Reference to a name declared further on: the member is set again once the whole tree is named.</summary>
    sealed class ForwardReference(string name) : XamlParseException($"x:Reference: no element named {name}");

    sealed partial class XamlBuilder
    {
        readonly object _root;
        readonly XamlTypes _types;
        readonly List<object> _ancestors;
        readonly List<INameScope> _scopes;
        readonly List<Action> _deferred = new();
        HashSet<string> _ignorable = new();
        bool _finishing;

        public XamlBuilder(object root, Assembly assembly) : this(root, new XamlTypes(assembly), new List<object>(), new List<INameScope>()) { }

        XamlBuilder(object root, XamlTypes types, List<object> ancestors, List<INameScope> scopes)
        {
            _root = root; _types = types; _ancestors = ancestors; _scopes = scopes;
        }

        public void Load(string xaml)
        {
            var doc = XDocument.Parse(xaml, LoadOptions.SetLineInfo);
            if ((string)doc.Root.Attribute(XName.Get("Ignorable", XamlTypes.McNs)) is { } ign)
                _ignorable = ign.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(p => doc.Root.GetNamespaceOfPrefix(p)?.NamespaceName).ToHashSet();
            var scope = new NameScope();
            NameScope.SetNameScope((BindableObject)_root, scope);
            _scopes.Add(scope);
            Build(doc.Root, _root);
            RunDeferred();
        }

        void RunDeferred()
        {
            _finishing = true;
            for (int i = 0; i < _deferred.Count; i++)
                _deferred[i]();
        }

        bool Ignored(XNamespace ns) => ns == XamlTypes.McNs || _ignorable.Contains(ns.NamespaceName);

        object Build(XElement e, object instance = null)
        {
            try
            {
                return BuildCore(e, instance);
            }
            catch (Exception ex) when (ex is not XamlParseException)
            {
                var line = (IXmlLineInfo)e;
                throw new XamlParseException($"Position {line.LineNumber}:{line.LinePosition} <{e.Name.LocalName}>: {ex.Message}", ex);
            }
        }

        object BuildCore(XElement e, object instance)
        {
            if (instance == null)
            {
                if (e.Name.Namespace == XamlTypes.XNs && e.Name.LocalName == "Null")
                    return null;
                if (Markup.FromElement(e) is { } markup)
                    return markup;
                if (e.Name == XName.Get("OnPlatform", XamlTypes.MauiNs))
                    return BuildOnPlatform(e, _types.ResolveTypeName((string)e.Attribute(XName.Get("TypeArguments", XamlTypes.XNs)), e));
                var type = _types.Resolve(e);
                if (type == typeof(DataTemplate))
                    return BuildTemplate(e);
                if (!e.HasElements && !string.IsNullOrWhiteSpace(e.Value) && ContentPropertyName(type) == null)
                    return ConvertString(e.Value.Trim(), type, e);
                instance = Create(e, type);
            }

            _ancestors.Add(instance);
            try
            {
                if ((string)e.Attribute(XName.Get("Name", XamlTypes.XNs)) is { } name)
                    _scopes[^1].RegisterName(name, instance);
                foreach (var a in e.Attributes().OrderBy(a => a.Name.LocalName == "Value" ? 1 : 0))
                    ApplyAttribute(instance, e, a);
                foreach (var child in e.Elements())
                {
                    if (child.Name.Namespace == XamlTypes.XNs && child.Name.LocalName == "Arguments" || Ignored(child.Name.Namespace))
                        continue;
                    if (child.Name.LocalName.Contains('.'))
                        ApplyPropertyElement(instance, child);
                    else
                        AddContent(instance, child, Build(child));
                }
                if (!e.HasElements && !string.IsNullOrWhiteSpace(e.Value) && ContentPropertyName(instance.GetType()) is { } cp)
                    SetMember(instance, cp, e.Value.Trim(), e);
            }
            finally
            {
                _ancestors.RemoveAt(_ancestors.Count - 1);
            }
            return instance;
        }

        object Create(XElement e, Type type)
        {
            var args = e.Element(XName.Get("Arguments", XamlTypes.XNs));
            if (args != null)
            {
                var values = args.Elements().Select(c => Build(c)).ToArray();
                var ctor = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == values.Length
                    && c.GetParameters().Zip(values, (p, v) => v == null || p.ParameterType.IsInstanceOfType(v)).All(ok => ok))
                    ?? throw new XamlParseException($"No constructor of {type.Name} takes these x:Arguments");
                return ctor.Invoke(values);
            }
            // Attributes naming constructor parameters that are not settable properties (Style TargetType, ListView CachingStrategy).
            var attrs = e.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace == XNamespace.None).ToList();
            foreach (var ctor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var ps = ctor.GetParameters();
                if (ps.Length == 0)
                    break;
                var matched = ps.Select(p => attrs.FirstOrDefault(a => string.Equals(a.Name.LocalName, p.Name, StringComparison.OrdinalIgnoreCase)
                                                                      && XamlTypes.Property(type, a.Name.LocalName)?.SetMethod?.IsPublic != true)).ToList();
                if (matched.All(a => a != null))
                    return ctor.Invoke(ps.Select((p, i) => Resolve(matched[i].Value, p.ParameterType, null, null, e)).ToArray());
            }
            return Activator.CreateInstance(type);
        }

        void ApplyAttribute(object obj, XElement e, XAttribute a)
        {
            try
            {
                ApplyAttributeCore(obj, e, a);
            }
            catch (ForwardReference) when (!_finishing)
            {
                _deferred.Add(() => ApplyAttributeCore(obj, e, a));
            }
        }

        void ApplyAttributeCore(object obj, XElement e, XAttribute a)
        {
            if (a.IsNamespaceDeclaration || a.Name.Namespace == XamlTypes.XNs || Ignored(a.Name.Namespace))
                return;
            var local = a.Name.LocalName;
            if (obj != _root && XamlTypes.Property(obj.GetType(), local)?.SetMethod?.IsPublic != true
                && XamlTypes.BindablePropertyOf(obj.GetType(), local) == null && CtorParameterConsumed(obj, local))
                return;
            int dot = local.IndexOf('.');
            if (dot > 0)
            {
                var ns = a.Name.Namespace == XNamespace.None ? e.GetDefaultNamespace() : a.Name.Namespace;
                SetAttached(obj, _types.Resolve(ns, local[..dot], e), local[(dot + 1)..], a.Value, e);
            }
            else
                SetMember(obj, local, a.Value, e);
        }

        static bool CtorParameterConsumed(object obj, string name) =>
            obj.GetType().GetConstructors().Any(c => c.GetParameters().Any(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)));

        void ApplyPropertyElement(object obj, XElement pe)
        {
            var local = pe.Name.LocalName;
            var owner = local[..local.IndexOf('.')];
            var name = local[(local.IndexOf('.') + 1)..];
            var children = pe.Elements().Where(c => !Ignored(c.Name.Namespace)).ToList();
            object Value() => children.Count == 0 ? pe.Value.Trim() : Build(children[0]);
            if (XamlTypes.Property(obj.GetType(), name) == null && XamlTypes.BindablePropertyOf(obj.GetType(), name) == null)
            {
                SetAttached(obj, _types.Resolve(pe.Name.Namespace, owner, pe), name, Value(), pe);
                return;
            }
            if (children.Count > 0 && children[0].Name != XName.Get("ResourceDictionary", XamlTypes.MauiNs)
                && XamlTypes.Property(obj.GetType(), name)?.GetValue(obj) is ResourceDictionary rd)
            {
                foreach (var c in children)
                    AddContent(rd, c, Build(c));
                return;
            }
            if (children.Count <= 1)
            {
                SetOrAdd(obj, name, Value(), pe);
                return;
            }
            foreach (var c in children)
                SetOrAdd(obj, name, Build(c), c);
        }

        void AddContent(object parent, XElement child, object value)
        {
            if (value == null && child.Name.LocalName.StartsWith("OnPlatform", StringComparison.Ordinal))
                return;
            if (parent is ResourceDictionary rd)
            {
                if (value is Markup m)
                    value = Provide(m, typeof(object), null, null, child);
                if ((string)child.Attribute(XName.Get("Key", XamlTypes.XNs)) is { } key)
                    rd.Add(key, value);
                else if (value is Style style)
                    rd.Add(style);
                else if (value is ResourceDictionary merged)
                    rd.MergedDictionaries.Add(merged);
                else
                    throw new XamlParseException($"Resource <{child.Name.LocalName}> needs an x:Key");
                return;
            }
            if (ContentPropertyName(parent.GetType()) is { } cp)
                SetOrAdd(parent, cp, value, child);
            else if (!TryAdd(parent, value))
                throw new XamlParseException($"{parent.GetType().Name} takes no content");
        }

        /// <summary>Sets the property, or adds to it when it is a collection the value does not fit as a whole.</summary>
        void SetOrAdd(object obj, string name, object value, XElement ctx)
        {
            var bp = XamlTypes.BindablePropertyOf(obj.GetType(), name);
            var pi = XamlTypes.Property(obj.GetType(), name);
            var type = bp?.ReturnType ?? pi?.PropertyType ?? throw new XamlParseException($"{obj.GetType().Name} has no property {name}");
            bool settable = pi?.SetMethod?.IsPublic == true || bp is { IsReadOnly: false };
            if (value is string or Markup || value == null || pi?.CanRead != true || settable && type.IsInstanceOfType(value)
                || !TryAdd(pi.GetValue(obj), value))
                SetMember(obj, name, value, ctx);
        }

        internal static bool TryAdd(object collection, object value)
        {
            if (collection == null)
                return false;
            var add = collection.GetType().GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1
                                                                         && (value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value)));
            add ??= collection.GetType().GetInterfaces()
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>) && i.GetGenericArguments()[0].IsInstanceOfType(value))
                .Select(i => i.GetMethod("Add")).FirstOrDefault();
            if (add != null)
                add.Invoke(collection, new[] { value });
            else if (collection is IList list)
                list.Add(value);
            else
                return false;
            return true;
        }

        internal static string ContentPropertyName(Type type)
        {
            var attr = type.GetCustomAttributes(true).FirstOrDefault(a => a.GetType().Name == "ContentPropertyAttribute");
            if (attr != null)
                return (string)attr.GetType().GetProperty("Name").GetValue(attr);
            return new[] { "Content", "Children", "View", "Spans", "Setters" }.FirstOrDefault(n => XamlTypes.Property(type, n) != null);
        }

        void SetMember(object obj, string name, object value, XElement ctx)
        {
            var type = obj.GetType();
            if (type.GetEvent(name) is { } ev && value is string handler)
            {
                var method = XamlTypes.Method(_root.GetType(), handler)
                             ?? throw new XamlParseException($"No method {handler} on {_root.GetType().Name} for event {name}");
                ev.AddEventHandler(obj, Delegate.CreateDelegate(ev.EventHandlerType, _root, method));
                return;
            }
            if (obj is Setter setter)
            {
                if (name == "Property")
                {
                    setter.Property = SetterProperty((string)value, ctx);
                    return;
                }
                if (name == "Value")
                {
                    setter.Value = Resolve(value, setter.Property?.ReturnType ?? typeof(object), null, null, ctx);
                    return;
                }
            }
            var bp = XamlTypes.BindablePropertyOf(type, name);
            var pi = XamlTypes.Property(type, name);
            var target = bp?.ReturnType ?? pi?.PropertyType ?? throw new XamlParseException($"{type.Name} has no property {name}");
            var v = Resolve(value, target, obj, bp, ctx);
            if (v == Markup.Handled)
                return;
            if (v is BindingBase binding && !typeof(BindingBase).IsAssignableFrom(target))
            {
                if (obj is not BindableObject bo || bp == null)
                    throw new XamlParseException($"Cannot bind {type.Name}.{name}: not a bindable property");
                bo.SetBinding(bp, binding);
            }
            else if (v is string s && !target.IsAssignableFrom(typeof(string)) && typeof(Element).IsAssignableFrom(target))
                _deferred.Add(() => SetMember(obj, name, Lookup(s) ?? throw new XamlParseException($"No element named {s}"), ctx));
            else if (bp != null && !bp.IsReadOnly && obj is BindableObject b)
                b.SetValue(bp, v);
            else if (pi?.SetMethod?.IsPublic == true)
                pi.SetValue(obj, v);
            else
                throw new XamlParseException($"{type.Name}.{name} cannot be set");
        }

        void SetAttached(object obj, Type owner, string name, object value, XElement ctx)
        {
            if (XamlTypes.BindablePropertyOf(owner, name) is { } bp && obj is BindableObject bo)
            {
                var v = Resolve(value, bp.ReturnType, obj, bp, ctx);
                if (v == Markup.Handled)
                    return;
                if (v is BindingBase binding && !typeof(BindingBase).IsAssignableFrom(bp.ReturnType))
                    bo.SetBinding(bp, binding);
                else
                    bo.SetValue(bp, v);
                return;
            }
            var set = owner.GetMethods(BindingFlags.Public | BindingFlags.Static)
                          .FirstOrDefault(m => m.Name == "Set" + name && m.GetParameters().Length == 2 && m.GetParameters()[0].ParameterType.IsInstanceOfType(obj))
                      ?? throw new XamlParseException($"No attached property {owner.Name}.{name}");
            set.Invoke(null, new[] { obj, Resolve(value, set.GetParameters()[1].ParameterType, obj, null, ctx) });
        }

        BindableProperty SetterProperty(string name, XElement ctx)
        {
            var style = _ancestors.OfType<Style>().LastOrDefault();
            int dot = name.IndexOf('.');
            var owner = dot > 0 ? _types.Resolve(ctx.GetDefaultNamespace(), name[..dot], ctx) : style?.TargetType;
            return XamlTypes.BindablePropertyOf(owner, name[(dot + 1)..])
                   ?? throw new XamlParseException($"No bindable property {name} on {owner?.Name}");
        }

        /// <summary>A value for a member: markup extensions provided, strings converted, objects as they are.</summary>
        object Resolve(object value, Type target, object obj, BindableProperty bp, XElement ctx)
        {
            if (value is string s)
            {
                if (s.StartsWith("{}", StringComparison.Ordinal))
                    return ConvertString(s[2..], target, ctx);
                if (s.StartsWith('{'))
                    value = Markup.Parse(s, ctx);
                else
                    return ConvertString(s, target, ctx);
            }
            if (value is Markup m)
                value = Provide(m, target, obj, bp, ctx);
            return value is string str && target != typeof(object) && target != typeof(string) ? ConvertString(str, target, ctx)
                 : value == null || value is BindingBase || value == Markup.Handled ? value
                 : XamlTypes.Coerce(value, target);
        }

        object BuildTemplate(XElement e)
        {
            var content = e.Elements().FirstOrDefault(c => !c.Name.LocalName.Contains('.') && !Ignored(c.Name.Namespace));
            var ancestors = _ancestors.ToList();
            var scopes = _scopes.ToList();
            var ignorable = _ignorable;
            return new DataTemplate(() =>
            {
                var scope = new NameScope();
                var builder = new XamlBuilder(_root, _types, ancestors.ToList(), scopes.Append(scope).ToList()) { _ignorable = ignorable };
                var result = builder.Build(content);
                if (result is BindableObject bo)
                    NameScope.SetNameScope(bo, scope);
                builder.RunDeferred();
                return result;
            });
        }

        object BuildOnPlatform(XElement e, Type type)
        {
            var ons = e.Elements().SelectMany(c => c.Name.LocalName.Contains('.') ? c.Elements() : new[] { c })
                       .Where(c => c.Name.LocalName == "On");
            foreach (var on in ons)
            {
                // Only On entries whose Platform list names Android are taken, whatever device
                // runs the app, while MAUI matches the platform it is running on; when none
                // matches, the Default attribute is used, or null if it is absent.
                if (!((string)on.Attribute("Platform") ?? "").Split(',').Any(p => p.Trim() == "Android"))
                    continue;
                if (on.Attribute("Value") is { } attr)
                    return Resolve(attr.Value, type, null, null, on);
                var child = on.Elements().SelectMany(c => c.Name.LocalName.Contains('.') ? c.Elements() : new[] { c }).FirstOrDefault();
                return child == null ? null : Build(child);
            }
            return e.Attribute("Default") is { } d ? Resolve(d.Value, type, null, null, e) : null;
        }

        object Lookup(string name)
        {
            for (int i = _scopes.Count - 1; i >= 0; i--)
                if (_scopes[i].FindByName(name) is { } found)
                    return found;
            return null;
        }

        object StaticResource(string key)
        {
            IEnumerable<object> chain = Enumerable.Reverse(_ancestors);
            for (var p = (_ancestors.FirstOrDefault() as Element)?.Parent; p != null; p = p.Parent)
                chain = chain.Append(p);
            foreach (var o in chain.Append(Application.Current))
            {
                var rd = o as ResourceDictionary ?? (o == null ? null : XamlTypes.Property(o.GetType(), "Resources")?.GetValue(o) as ResourceDictionary);
                if (rd != null && TryGetResource(rd, key, out var value))
                    return value;
            }
            throw new XamlParseException($"StaticResource not found for key {key}");
        }

        static bool TryGetResource(ResourceDictionary rd, string key, out object value)
        {
            if (rd.TryGetValue(key, out value))
                return true;
            foreach (var merged in rd.MergedDictionaries)
                if (TryGetResource(merged, key, out value))
                    return true;
            return false;
        }
    }
}
