// Stand-in for Microsoft.Maui.Controls BindableObject/BindableProperty (value store with defaults, validate,
// changing/changed/coerce callbacks, attached and read-only properties, BindingContext inheritance hooks).
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Microsoft.Maui.Controls
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);

        public static readonly object UnsetValue = new();

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        public bool IsReadOnly { get; }
        internal bool IsAttached { get; }
        internal ValidateValueDelegate ValidateValue { get; }
        internal BindingPropertyChangedDelegate PropertyChanged { get; }
        internal BindingPropertyChangingDelegate PropertyChanging { get; }
        internal CoerceValueDelegate CoerceValue { get; }
        internal CreateDefaultValueDelegate DefaultValueCreator { get; }

        BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode,
            ValidateValueDelegate validateValue, BindingPropertyChangedDelegate propertyChanged, BindingPropertyChangingDelegate propertyChanging,
            CoerceValueDelegate coerceValue, CreateDefaultValueDelegate defaultValueCreator, bool isReadOnly, bool isAttached)
        {
            PropertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
            ReturnType = returnType ?? throw new ArgumentNullException(nameof(returnType));
            DeclaringType = declaringType;
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null) defaultValue = Activator.CreateInstance(returnType);
            else if (defaultValue != null && !returnType.IsInstanceOfType(defaultValue)) defaultValue = TypeConversion.Convert(defaultValue, returnType);
            DefaultValue = defaultValue;
            DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
            ValidateValue = validateValue; PropertyChanged = propertyChanged; PropertyChanging = propertyChanging;
            CoerceValue = coerceValue; DefaultValueCreator = defaultValueCreator; IsReadOnly = isReadOnly; IsAttached = isAttached;
        }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null, BindingMode defaultBindingMode = BindingMode.OneWay,
            ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false, false);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode = BindingMode.OneWay,
            ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false, true);

        public static BindablePropertyKey CreateReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode = BindingMode.OneWayToSource,
            ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new(new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true, false));

        public static BindablePropertyKey CreateAttachedReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode = BindingMode.OneWayToSource,
            ValidateValueDelegate validateValue = null, BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new(new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true, true));

        public override string ToString() => $"{DeclaringType?.Name}.{PropertyName}";
    }

    public sealed class BindablePropertyKey
    {
        internal BindablePropertyKey(BindableProperty property) => BindableProperty = property;
        public BindableProperty BindableProperty { get; }
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        internal enum ValueSource { Default, Inherited, Style, Local }

        internal sealed class Slot
        {
            public object Value;
            public ValueSource Source;
            public BindingExpression Binding;
            public BindingExpression StyleBinding;
        }

        readonly Dictionary<BindableProperty, Slot> _slots = new();

        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject), null,
            propertyChanged: (b, o, n) => b.BindingContextChangedCore());

        public object BindingContext { get => GetValue(BindingContextProperty); set => SetValue(BindingContextProperty, value); }

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        Slot GetSlot(BindableProperty p, bool create)
        {
            if (_slots.TryGetValue(p, out var s) || !create) return s;
            s = new Slot { Value = p.DefaultValueCreator != null ? p.DefaultValueCreator(this) : p.DefaultValue };
            _slots[p] = s;
            return s;
        }

        public object GetValue(BindableProperty property)
        {
            ArgumentNullException.ThrowIfNull(property);
            var s = GetSlot(property, false);
            if (s != null) return s.Value;
            return property.DefaultValueCreator != null ? GetSlot(property, true).Value : property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            ArgumentNullException.ThrowIfNull(property);
            if (property.IsReadOnly) throw new InvalidOperationException($"The BindableProperty \"{property.PropertyName}\" is readonly.");
            SetLocal(property, value);
        }

        public void SetValue(BindablePropertyKey propertyKey, object value) => SetLocal(propertyKey.BindableProperty, value);

        void SetLocal(BindableProperty p, object value)
        {
            var s = GetSlot(p, false);
            if (s?.Binding != null && s.Binding.Mode is BindingMode.OneWay or BindingMode.OneTime) { s.Binding.Unapply(); s.Binding = null; }
            SetValueCore(p, value, ValueSource.Local, false);
        }

        public void ClearValue(BindableProperty property)
        {
            if (property.IsReadOnly) throw new InvalidOperationException($"The BindableProperty \"{property.PropertyName}\" is readonly.");
            ClearValueCore(property);
        }

        public void ClearValue(BindablePropertyKey propertyKey) => ClearValueCore(propertyKey.BindableProperty);

        void ClearValueCore(BindableProperty p)
        {
            var s = GetSlot(p, false);
            if (s == null) return;
            var old = s.Value;
            var def = p.DefaultValueCreator != null ? p.DefaultValueCreator(this) : p.DefaultValue;
            s.Source = ValueSource.Default;
            Store(p, s, old, def);
        }

        public bool IsSet(BindableProperty targetProperty) => GetSlot(targetProperty, false) is { Source: not ValueSource.Default };

        public void CoerceValue(BindableProperty property)
        {
            var s = GetSlot(property, false);
            if (property.CoerceValue == null || s == null) return;
            Store(property, s, s.Value, property.CoerceValue(this, s.Value));
        }

        internal void SetValueCore(BindableProperty p, object value, ValueSource source, bool fromBinding)
        {
            if (value == BindableProperty.UnsetValue) { ClearValueCore(p); return; }
            value = TypeConversion.Convert(value, p.ReturnType);
            if (p.ValidateValue != null && !p.ValidateValue(this, value))
                throw new ArgumentException($"Value is an invalid value for {p.PropertyName}", nameof(value));
            if (p.CoerceValue != null) value = p.CoerceValue(this, value);
            var s = GetSlot(p, true);
            // Only four sources are ranked here (default, inherited, style, local), and a later
            // style value replaces an earlier one. MAUI also has precedence levels for values set
            // by triggers and visual states.
            if (source < s.Source && !(source == ValueSource.Style && s.Source == ValueSource.Style)) return;
            if (source == ValueSource.Inherited && s.Source > ValueSource.Inherited) return;
            s.Source = source;
            Store(p, s, s.Value, value);
            if (!fromBinding && s.Binding != null && s.Binding.Mode is BindingMode.TwoWay or BindingMode.OneWayToSource) s.Binding.UpdateSource();
        }

        void Store(BindableProperty p, Slot s, object old, object value)
        {
            if (Equals(old, value)) { s.Value = value; return; }
            p.PropertyChanging?.Invoke(this, old, value);
            OnPropertyChanging(p.PropertyName);
            s.Value = value;
            p.PropertyChanged?.Invoke(this, old, value);
            OnPropertyChanged(p.PropertyName);
        }

        /// <summary>Sets a value with style precedence (a local value wins); used by Style setters.</summary>
        internal void SetStyleValue(BindableProperty p, object value) => SetValueCore(p, value, ValueSource.Style, false);

        internal void ClearStyleValue(BindableProperty p)
        {
            var s = GetSlot(p, false);
            if (s?.StyleBinding != null) { s.StyleBinding.Unapply(); s.StyleBinding = null; }
            if (s?.Source == ValueSource.Style) ClearValueCore(p);
        }

        internal void SetStyleBinding(BindableProperty p, BindingBase binding)
        {
            var s = GetSlot(p, true);
            if (s.Source == ValueSource.Local) return;
            s.StyleBinding?.Unapply();
            s.StyleBinding = binding.CreateExpression(this, p, ValueSource.Style);
            s.StyleBinding.Apply();
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            ArgumentNullException.ThrowIfNull(targetProperty);
            ArgumentNullException.ThrowIfNull(binding);
            var s = GetSlot(targetProperty, true);
            s.Binding?.Unapply();
            s.Binding = binding.CreateExpression(this, targetProperty, ValueSource.Local);
            s.Binding.Apply();
        }

        public void RemoveBinding(BindableProperty property)
        {
            var s = GetSlot(property, false);
            if (s?.Binding == null) return;
            s.Binding.Unapply();
            s.Binding = null;
        }

        /// <summary>The binding set on a property, if any (the XAML loader and tests may read it).</summary>
        public BindingBase GetBinding(BindableProperty property) => GetSlot(property, false)?.Binding?.Binding;

        public static void SetInheritedBindingContext(BindableObject bindable, object value) => bindable.SetValueCore(BindingContextProperty, value, ValueSource.Inherited, false);

        /// <summary>Re-reads a BindingContext binding (its source is the parent's context).</summary>
        internal void RefreshBindingContextBinding() => GetSlot(BindingContextProperty, false)?.Binding?.OnContextChanged();

        internal bool IsBindingContextInherited => GetSlot(BindingContextProperty, false)?.Source is null or ValueSource.Default or ValueSource.Inherited;

        void BindingContextChangedCore()
        {
            ApplyBindings();
            PropagateBindingContext();
            OnBindingContextChanged();
        }

        protected void ApplyBindings()
        {
            foreach (var s in _slots.Values.ToList())
            {
                s.Binding?.OnContextChanged();
                s.StyleBinding?.OnContextChanged();
            }
        }

        internal virtual void PropagateBindingContext() { }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null) => PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

        public void UnapplyBindings()
        {
            foreach (var s in _slots.Values) { s.Binding?.Unapply(); s.StyleBinding?.Unapply(); }
        }
    }
}
