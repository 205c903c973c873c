// Stand-in for Microsoft.Maui.Controls resources and attached objects: ResourceDictionary (merged, keyed and implicit
// styles), Style/Setter, DataTemplate/DataTemplateSelector, Effect/RoutingEffect, Behavior/Behavior<T>, Brush, NameScope.
using System.Collections;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    public class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> _own = new();
        public ICollection<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();
        /// <summary>
        /// Source is a plain property in this stub, so setting it loads nothing and lookups never
        /// search it. MAUI loads the dictionary that Source names and includes it in lookups.
        /// </summary>
        public Uri Source { get; set; }
        public event EventHandler ValuesChanged;

        public object this[string key]
        {
            get => TryGetValue(key, out var v) ? v : throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            set { _own[key] = value; ValuesChanged?.Invoke(this, EventArgs.Empty); }
        }

        public bool TryGetValue(string key, out object value)
        {
            if (_own.TryGetValue(key, out value)) return true;
            foreach (var md in MergedDictionaries.Reverse()) if (md.TryGetValue(key, out value)) return true;
            return false;
        }

        public void Add(string key, object value)
        {
            if (_own.ContainsKey(key)) throw new ArgumentException($"A resource with the key '{key}' is already present in the ResourceDictionary.");
            _own.Add(key, value);
            ValuesChanged?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// In this stub a style is always keyed by its target type's full name, even when Class is
        /// set. MAUI files a style that has a Class under that class instead.
        /// </summary>
        public void Add(Style implicitStyle) => Add(implicitStyle.TargetType.FullName, implicitStyle);
        public void Add(ResourceDictionary mergedResourceDictionary) => MergedDictionaries.Add(mergedResourceDictionary);
        public bool ContainsKey(string key) => _own.ContainsKey(key);
        public bool Remove(string key) => _own.Remove(key);
        public void Clear() => _own.Clear();
        public int Count => _own.Count;
        public ICollection<string> Keys => _own.Keys;
        public ICollection<object> Values => _own.Values;
        public bool IsReadOnly => false;
        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_own).Contains(item);
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int index) => ((ICollection<KeyValuePair<string, object>>)_own).CopyTo(array, index);
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_own).Remove(item);
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _own.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
        public string TargetName { get; set; }
    }

    [ContentProperty(nameof(Setters))]
    public sealed class Style
    {
        public Style(Type targetType) => TargetType = targetType ?? throw new ArgumentNullException(nameof(targetType));
        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public Style BasedOn { get; set; }
        public string BaseResourceKey { get; set; }
        public bool ApplyToDerivedTypes { get; set; }
        public bool CanCascade { get; set; }
        public string Class { get; set; }
        public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();

        /// <summary>
        /// Only the setters are applied, with the BasedOn style's setters set before this style's
        /// own. Triggers are kept but never added to the target, unlike MAUI, which attaches a
        /// style's triggers when it applies the style.
        /// </summary>
        internal void Apply(BindableObject target)
        {
            BasedOn?.Apply(target);
            foreach (var s in Setters)
            {
                if (s.Property == null) continue;
                if (s.Value is BindingBase b) target.SetStyleBinding(s.Property, b);
                else target.SetStyleValue(s.Property, s.Value);
            }
        }

        internal void Unapply(BindableObject target)
        {
            foreach (var s in Setters) if (s.Property != null) target.ClearStyleValue(s.Property);
            BasedOn?.Unapply(target);
        }
    }

    public abstract class ElementTemplate
    {
        internal Func<object> LoadTemplate { get; set; }
        internal ElementTemplate() { }
        internal ElementTemplate(Type type) => LoadTemplate = () => Activator.CreateInstance(type);
        internal ElementTemplate(Func<object> loadTemplate) => LoadTemplate = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate));
        public object CreateContent() => LoadTemplate?.Invoke() ?? throw new InvalidOperationException("The template has no content.");
    }

    public class DataTemplate : ElementTemplate
    {
        public DataTemplate() { }
        public DataTemplate(Type type) : base(type) { }
        public DataTemplate(Func<object> loadTemplate) : base(loadTemplate) { }
        /// <summary>Sets (or replaces) the factory that builds the content; used by the XAML loader.</summary>
        public void SetLoadTemplate(Func<object> loadTemplate) => LoadTemplate = loadTemplate;
        public IDictionary<BindableProperty, object> Values { get; } = new Dictionary<BindableProperty, object>();
        public void SetValue(BindableProperty property, object value) => Values[property] = value;
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        /// <summary>
        /// Whatever OnSelectTemplate returns is handed back here, even another selector. MAUI's
        /// SelectTemplate throws NotSupportedException in that case.
        /// </summary>
        public DataTemplate SelectTemplate(object item, BindableObject container) => OnSelectTemplate(item, container);
        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    public static class DataTemplateExtensions
    {
        /// <summary>Picks the template for an item (resolving selectors) and creates its content bound to the item.</summary>
        public static object CreateContent(this DataTemplate template, object item, BindableObject container)
        {
            while (template is DataTemplateSelector sel) template = sel.SelectTemplate(item, container);
            var content = template?.CreateContent();
            if (content is BindableObject b) { b.BindingContext = item; foreach (var kv in template.Values) b.SetValue(kv.Key, kv.Value); }
            return content;
        }
    }

    public abstract class Effect
    {
        public Element Element { get; private set; }
        public bool IsAttached { get; private set; }
        public string ResolveId { get; protected set; }
        internal void AttachTo(Element element) { Element = element; SendAttached(); }
        internal void DetachFrom() { SendDetached(); Element = null; }
        protected virtual void OnAttached() { }
        protected virtual void OnDetached() { }
        /// <summary>Called when the effect is added to an element (a platform layer may override to resolve a platform effect).</summary>
        public virtual void SendAttached() { if (IsAttached) return; OnAttached(); IsAttached = true; }
        public virtual void SendDetached() { if (!IsAttached) return; OnDetached(); IsAttached = false; }
        /// <summary>Called for every property change of the element the effect is attached to.</summary>
        public virtual void SendOnElementPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args) { }
        /// <summary>Lets a platform layer attach a resolved effect to an element.</summary>
        public void SetElement(Element element) => Element = element;
    }

    public class RoutingEffect : Effect
    {
        protected RoutingEffect() { }
        protected RoutingEffect(string effectId) => ResolveId = effectId;
    }

    public interface IAttachedObject { void AttachTo(BindableObject bindable); void DetachFrom(BindableObject bindable); }

    public abstract class Behavior : BindableObject, IAttachedObject
    {
        protected Behavior() : this(typeof(BindableObject)) { }
        internal Behavior(Type associatedType) => AssociatedType = associatedType;
        protected Type AssociatedType { get; }
        void IAttachedObject.AttachTo(BindableObject bindable)
        {
            if (!AssociatedType.IsInstanceOfType(bindable)) throw new InvalidOperationException($"bindable not an instance of AssociatedType {AssociatedType}");
            OnAttachedTo(bindable);
        }
        void IAttachedObject.DetachFrom(BindableObject bindable) => OnDetachingFrom(bindable);
        protected virtual void OnAttachedTo(BindableObject bindable) { }
        protected virtual void OnDetachingFrom(BindableObject bindable) { }
    }

    public abstract class Behavior<T> : Behavior where T : BindableObject
    {
        protected Behavior() : base(typeof(T)) { }
        protected override void OnAttachedTo(BindableObject bindable) { base.OnAttachedTo(bindable); OnAttachedTo((T)bindable); }
        protected override void OnDetachingFrom(BindableObject bindable) { OnDetachingFrom((T)bindable); base.OnDetachingFrom(bindable); }
        protected virtual void OnAttachedTo(T bindable) { }
        protected virtual void OnDetachingFrom(T bindable) { }
    }

    public abstract class Brush : BindableObject
    {
        public static Brush Transparent => new SolidColorBrush(Colors.Transparent);
        public static Brush Default => new SolidColorBrush(null);
        public static implicit operator Brush(Color color) => new SolidColorBrush(color);
        public virtual bool IsEmpty => true;
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) => Color = color;
        public Color Color { get; set; }
        public override bool IsEmpty => Color == null;
    }
}

namespace Microsoft.Maui.Controls.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
        void UnregisterName(string name);
    }

    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);
        readonly Dictionary<string, object> _names = new();
        public object FindByName(string name) => _names.TryGetValue(name, out var o) ? o : null;
        public void RegisterName(string name, object scopedElement)
        {
            if (!_names.TryAdd(name, scopedElement)) throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
            if (scopedElement is Element e && string.IsNullOrEmpty(e.StyleId)) e.StyleId = name;
        }
        public void UnregisterName(string name) => _names.Remove(name);
        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);
        public static void SetNameScope(BindableObject bindable, INameScope value) => bindable.SetValue(NameScopeProperty, value);
    }
}

namespace Microsoft.Maui.Controls.Xaml
{
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) : Attribute
    {
        public XamlCompilationOptions XamlCompilationOptions { get; set; } = xamlCompilationOptions;
    }
}

namespace Microsoft.Maui.Controls.Xaml
{
    public interface IMarkupExtension { object ProvideValue(IServiceProvider serviceProvider); }
    public interface IMarkupExtension<out T> : IMarkupExtension { new T ProvideValue(IServiceProvider serviceProvider); }
}

// Namespaces the app imports without using a type from them (an internal marker keeps each one).
namespace Microsoft.Maui.Controls.Shapes { static class NamespaceMarker { } }
namespace Microsoft.Maui.Controls.Xaml.Internals { static class NamespaceMarker { } }
// Namespaces the Android files import; the Android stand-in puts its Android-typed MAUI pieces there.
namespace Microsoft.Maui.Platform { static class NamespaceMarker { } }
namespace Microsoft.Maui.Controls.Platform { static class NamespaceMarker { } }
namespace Microsoft.Maui.Controls.Platform.Compatibility { static class NamespaceMarker { } }
namespace Microsoft.Maui.Controls.Handlers.Compatibility { static class NamespaceMarker { } }
namespace Microsoft.Maui.Controls.Compatibility.Platform.Android { static class NamespaceMarker { } }
namespace Microsoft.Maui.Controls.Compatibility.Platform.Android.AppCompat { static class NamespaceMarker { } }
namespace FFImageLoading.Drawables { static class NamespaceMarker { } }
