// Stand-in for Microsoft.Maui.Controls Element/NavigableElement/VisualElement/View: the element tree (Parent,
// BindingContext inheritance, resources, implicit styles, name scopes), the properties the app and its XAML set, no rendering.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Handlers;

namespace Microsoft.Maui.Controls
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute(string name) : Attribute { public string Name { get; } = name; }

    /// <summary>A list that tells its owner when items come and go (children, effects, behaviors, gestures...).</summary>
    public class ObservableOwnedList<T>(Action<T> added, Action<T> removed) : Collection<T>
    {
        public event EventHandler Changed;
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); added?.Invoke(item); Changed?.Invoke(this, EventArgs.Empty); }
        protected override void SetItem(int index, T item) { var old = this[index]; base.SetItem(index, item); removed?.Invoke(old); added?.Invoke(item); Changed?.Invoke(this, EventArgs.Empty); }
        protected override void RemoveItem(int index) { var old = this[index]; base.RemoveItem(index); removed?.Invoke(old); Changed?.Invoke(this, EventArgs.Empty); }
        protected override void ClearItems() { var old = this.ToList(); base.ClearItems(); foreach (var o in old) removed?.Invoke(o); Changed?.Invoke(this, EventArgs.Empty); }
    }

    public class ElementEventArgs(Element element) : EventArgs { public Element Element { get; } = element; }

    public abstract class Element : BindableObject, IElement
    {
        readonly List<Element> _logicalChildren = new();
        Element _parent;
        IElementHandler _handler;
        IList<Effect> _effects;

        public Guid Id { get; } = Guid.NewGuid();
        public string StyleId { get; set; }
        public string AutomationId { get; set; }
        public string ClassId { get; set; }

        public Element Parent
        {
            get => _parent;
            set
            {
                if (_parent == value) return;
                OnParentChanging(new ParentChangingEventArgs(_parent, value));
                _parent = value;
                if (value != null && IsBindingContextInherited) SetInheritedBindingContext(this, value.BindingContext);
                else RefreshBindingContextBinding();
                OnParentSet();
                OnPropertyChanged(nameof(Parent));
                ParentChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public Element RealParent => _parent;
        public event EventHandler<ParentChangingEventArgs> ParentChanging;
        public event EventHandler ParentChanged;
        public event EventHandler<ElementEventArgs> ChildAdded;
        public event EventHandler<ElementEventArgs> ChildRemoved;
        public event EventHandler<ElementEventArgs> DescendantAdded;
        public event EventHandler<ElementEventArgs> DescendantRemoved;

        protected virtual void OnParentChanging(ParentChangingEventArgs args) => ParentChanging?.Invoke(this, args);
        protected virtual void OnParentSet() { }

        /// <summary>The elements this one owns in the logical tree (BindingContext flows to them).</summary>
        public IReadOnlyList<Element> LogicalChildren => _logicalChildren;

        public void AddLogicalChild(Element element)
        {
            if (element == null || _logicalChildren.Contains(element)) return;
            element.Parent?.RemoveLogicalChild(element);
            _logicalChildren.Add(element);
            element.Parent = this;
            OnChildAdded(element);
        }

        public bool RemoveLogicalChild(Element element)
        {
            if (element == null || !_logicalChildren.Remove(element)) return false;
            if (element.Parent == this) element.Parent = null;
            OnChildRemoved(element, _logicalChildren.Count);
            return true;
        }

        /// <summary>
        /// DescendantAdded and DescendantRemoved are raised up the parent chain for the added or
        /// removed child only, whereas MAUI raises them for each of that child's descendants too.
        /// </summary>
        protected virtual void OnChildAdded(Element child) { ChildAdded?.Invoke(this, new(child)); for (var e = this; e != null; e = e.Parent) e.DescendantAdded?.Invoke(this, new(child)); }
        protected virtual void OnChildRemoved(Element child, int oldLogicalIndex) { ChildRemoved?.Invoke(this, new(child)); for (var e = this; e != null; e = e.Parent) e.DescendantRemoved?.Invoke(this, new(child)); }

        internal override void PropagateBindingContext()
        {
            foreach (var child in _logicalChildren.ToList())
                if (child.IsBindingContextInherited) SetInheritedBindingContext(child, BindingContext);
                else child.RefreshBindingContextBinding();
        }

        public IList<Effect> Effects => _effects ??= new ObservableOwnedList<Effect>(e => e.AttachTo(this), e => e.DetachFrom());

        public object FindByName(string name)
        {
            for (Element e = this; e != null; e = e.Parent)
                if (NameScope.GetNameScope(e) is INameScope ns) return ns.FindByName(name);
            return null;
        }

        /// <summary>Resource lookup up the tree, then in the application's resources.</summary>
        public bool TryFindResource(string key, out object value)
        {
            for (Element e = this; e != null; e = e.Parent)
            {
                var rd = e is VisualElement ve ? ve.ResourcesIfCreated : e is Application a ? a.ResourcesIfCreated : null;
                if (rd != null && rd.TryGetValue(key, out value)) return true;
            }
            value = null;
            return Application.Current?.ResourcesIfCreated is { } ar && ar.TryGetValue(key, out value);
        }

        public IElementHandler Handler
        {
            get => _handler;
            set
            {
                if (_handler == value) return;
                HandlerChanging?.Invoke(this, new HandlerChangingEventArgs(_handler, value));
                _handler = value;
                value?.SetVirtualView(this);
                OnHandlerChanged();
                HandlerChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        IElement IElement.Parent => Parent;
        public event EventHandler<HandlerChangingEventArgs> HandlerChanging;
        public event EventHandler HandlerChanged;
        protected virtual void OnHandlerChanged() { }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (_effects != null) foreach (var e in _effects) e.SendOnElementPropertyChanged(new PropertyChangedEventArgs(propertyName));
            _handler?.UpdateValue(propertyName);
        }
    }

    public class ParentChangingEventArgs(Element oldParent, Element newParent) : EventArgs
    {
        public Element OldParent { get; } = oldParent;
        public Element NewParent { get; } = newParent;
    }

    public class HandlerChangingEventArgs(IElementHandler oldHandler, IElementHandler newHandler) : EventArgs
    {
        public IElementHandler OldHandler { get; } = oldHandler;
        public IElementHandler NewHandler { get; } = newHandler;
    }

    public abstract class NavigableElement : Element
    {
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(NavigableElement), null,
            propertyChanged: (b, o, n) => { ((Style)o)?.Unapply(b); ((Style)n)?.Apply(b); });
        Style _implicitStyle;
        INavigation _navigation;

        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        /// <summary>
        /// A plain property in this stub, so setting it applies no class styles, whereas MAUI
        /// merges the styles whose class names it lists.
        /// </summary>
        public IList<string> StyleClass { get; set; }
        public INavigation Navigation { get => _navigation ??= new NavigationProxy(this); internal set => _navigation = value; }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            // Only a style keyed by the exact runtime type's full name is looked up, once, when a
            // parent is set; MAUI also uses base-type styles marked ApplyToDerivedTypes and
            // follows later resource changes.
            if (_implicitStyle == null && !IsSet(StyleProperty) && TryFindResource(GetType().FullName, out var s) && s is Style style)
            {
                _implicitStyle = style;
                style.Apply(this);
            }
        }
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public struct LayoutOptions : IEquatable<LayoutOptions>
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }
        public static readonly LayoutOptions Start = new(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new(LayoutAlignment.Fill, true);
        public bool Equals(LayoutOptions o) => Alignment == o.Alignment && Expands == o.Expands;
        public override bool Equals(object obj) => obj is LayoutOptions l && Equals(l);
        public override int GetHashCode() => HashCode.Combine(Alignment, Expands);
        public static bool operator ==(LayoutOptions a, LayoutOptions b) => a.Equals(b);
        public static bool operator !=(LayoutOptions a, LayoutOptions b) => !a.Equals(b);
    }

    public interface IAnimatable { void BatchBegin(); void BatchCommit(); }

    public class FocusEventArgs(VisualElement visualElement, bool isFocused) : EventArgs
    {
        public VisualElement VisualElement { get; } = visualElement;
        public bool IsFocused { get; } = isFocused;
    }

    public partial class VisualElement : NavigableElement, IAnimatable, IView
    {
        static BindableProperty P<T>(string name, T def = default, BindingMode mode = BindingMode.OneWay, BindableProperty.BindingPropertyChangedDelegate changed = null)
            => BindableProperty.Create(name, typeof(T), typeof(VisualElement), def, mode, propertyChanged: changed);

        public static readonly BindableProperty IsVisibleProperty = P(nameof(IsVisible), true);
        public static readonly BindableProperty IsEnabledProperty = P(nameof(IsEnabled), true);
        public static readonly BindableProperty OpacityProperty = P(nameof(Opacity), 1d);
        public static readonly BindableProperty BackgroundColorProperty = P<Color>(nameof(BackgroundColor));
        public static readonly BindableProperty BackgroundProperty = P<Brush>(nameof(Background));
        public static readonly BindableProperty WidthRequestProperty = P(nameof(WidthRequest), -1d);
        public static readonly BindableProperty HeightRequestProperty = P(nameof(HeightRequest), -1d);
        public static readonly BindableProperty MinimumWidthRequestProperty = P(nameof(MinimumWidthRequest), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = P(nameof(MinimumHeightRequest), -1d);
        public static readonly BindableProperty MaximumWidthRequestProperty = P(nameof(MaximumWidthRequest), double.PositiveInfinity);
        public static readonly BindableProperty MaximumHeightRequestProperty = P(nameof(MaximumHeightRequest), double.PositiveInfinity);
        public static readonly BindableProperty TranslationXProperty = P<double>(nameof(TranslationX));
        public static readonly BindableProperty TranslationYProperty = P<double>(nameof(TranslationY));
        public static readonly BindableProperty ScaleProperty = P(nameof(Scale), 1d);
        public static readonly BindableProperty ScaleXProperty = P(nameof(ScaleX), 1d);
        public static readonly BindableProperty ScaleYProperty = P(nameof(ScaleY), 1d);
        public static readonly BindableProperty RotationProperty = P<double>(nameof(Rotation));
        public static readonly BindableProperty RotationXProperty = P<double>(nameof(RotationX));
        public static readonly BindableProperty RotationYProperty = P<double>(nameof(RotationY));
        public static readonly BindableProperty AnchorXProperty = P(nameof(AnchorX), 0.5);
        public static readonly BindableProperty AnchorYProperty = P(nameof(AnchorY), 0.5);
        public static readonly BindableProperty InputTransparentProperty = P<bool>(nameof(InputTransparent));
        public static readonly BindableProperty FlowDirectionProperty = P<FlowDirection>(nameof(FlowDirection));
        public static readonly BindableProperty ZIndexProperty = P<int>(nameof(ZIndex));
        static readonly BindablePropertyKey XPropertyKey = BindableProperty.CreateReadOnly(nameof(X), typeof(double), typeof(VisualElement), 0d);
        static readonly BindablePropertyKey YPropertyKey = BindableProperty.CreateReadOnly(nameof(Y), typeof(double), typeof(VisualElement), 0d);
        static readonly BindablePropertyKey WidthPropertyKey = BindableProperty.CreateReadOnly(nameof(Width), typeof(double), typeof(VisualElement), -1d);
        static readonly BindablePropertyKey HeightPropertyKey = BindableProperty.CreateReadOnly(nameof(Height), typeof(double), typeof(VisualElement), -1d);
        static readonly BindablePropertyKey IsFocusedPropertyKey = BindableProperty.CreateReadOnly(nameof(IsFocused), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty XProperty = XPropertyKey.BindableProperty;
        public static readonly BindableProperty YProperty = YPropertyKey.BindableProperty;
        public static readonly BindableProperty WidthProperty = WidthPropertyKey.BindableProperty;
        public static readonly BindableProperty HeightProperty = HeightPropertyKey.BindableProperty;
        public static readonly BindableProperty IsFocusedProperty = IsFocusedPropertyKey.BindableProperty;

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        // as in MAUI, a view inside a disabled one is disabled too
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty) && (Parent is not VisualElement parent || parent.IsEnabled); set => SetValue(IsEnabledProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
        public double MaximumWidthRequest { get => (double)GetValue(MaximumWidthRequestProperty); set => SetValue(MaximumWidthRequestProperty, value); }
        public double MaximumHeightRequest { get => (double)GetValue(MaximumHeightRequestProperty); set => SetValue(MaximumHeightRequestProperty, value); }
        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
        public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }
        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
        public double ScaleX { get => (double)GetValue(ScaleXProperty); set => SetValue(ScaleXProperty, value); }
        public double ScaleY { get => (double)GetValue(ScaleYProperty); set => SetValue(ScaleYProperty, value); }
        public double Rotation { get => (double)GetValue(RotationProperty); set => SetValue(RotationProperty, value); }
        public double RotationX { get => (double)GetValue(RotationXProperty); set => SetValue(RotationXProperty, value); }
        public double RotationY { get => (double)GetValue(RotationYProperty); set => SetValue(RotationYProperty, value); }
        public double AnchorX { get => (double)GetValue(AnchorXProperty); set => SetValue(AnchorXProperty, value); }
        public double AnchorY { get => (double)GetValue(AnchorYProperty); set => SetValue(AnchorYProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public FlowDirection FlowDirection { get => (FlowDirection)GetValue(FlowDirectionProperty); set => SetValue(FlowDirectionProperty, value); }
        public int ZIndex { get => (int)GetValue(ZIndexProperty); set => SetValue(ZIndexProperty, value); }
        public double X => (double)GetValue(XProperty);
        public double Y => (double)GetValue(YProperty);
        public double Width => (double)GetValue(WidthProperty);
        public double Height => (double)GetValue(HeightProperty);
        public Rect Bounds => new(X, Y, Width, Height);
        public Rect Frame => Bounds;
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);
        public bool IsLoaded { get; private set; }

        ResourceDictionary _resources;
        internal ResourceDictionary ResourcesIfCreated => _resources;
        public ResourceDictionary Resources { get => _resources ??= new ResourceDictionary(); set => _resources = value; }

        IList<Behavior> _behaviors;
        public IList<Behavior> Behaviors => _behaviors ??= new ObservableOwnedList<Behavior>(b => ((IAttachedObject)b).AttachTo(this), b => ((IAttachedObject)b).DetachFrom(this));
        /// <summary>
        /// A plain list in this stub, so an added trigger is never attached to the element, whereas
        /// MAUI's collection attaches each trigger it is given.
        /// </summary>
        public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();

        public Window Window { get { for (Element e = this; e != null; e = e.Parent) if (e is Window w) return w; return null; } }

        public event EventHandler SizeChanged;
        public event EventHandler MeasureInvalidated;
        public event EventHandler Loaded;
        public event EventHandler Unloaded;
        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        /// <summary>
        /// Focus sets IsFocused and raises Focused directly, with no handler involved, whereas MAUI
        /// asks the platform view for focus and reports whether it got it.
        /// </summary>
        public bool Focus() { if (!IsEnabled || !IsVisible) return false; SetValue(IsFocusedPropertyKey, true); Focused?.Invoke(this, new(this, true)); return true; }
        public void Unfocus() { if (!IsFocused) return; SetValue(IsFocusedPropertyKey, false); Unfocused?.Invoke(this, new(this, false)); }
        public void InvalidateMeasure() => MeasureInvalidated?.Invoke(this, EventArgs.Empty);
        /// <summary>
        /// Both are empty in this stub, whereas MAUI counts nested batches and raises
        /// BatchCommitted when the count returns to zero.
        /// </summary>
        public void BatchBegin() { }
        public void BatchCommit() { }

        /// <summary>Estimated size of the element (nothing is drawn; explicit requests win, text is estimated).</summary>
        public virtual SizeRequest Measure(double widthConstraint, double heightConstraint, MeasureFlags flags = MeasureFlags.None)
        {
            if (!IsVisible) return new SizeRequest(Size.Zero);
            var s = MeasureOverride(widthConstraint, heightConstraint);
            var w = WidthRequest >= 0 ? WidthRequest : s.Width;
            var h = HeightRequest >= 0 ? HeightRequest : s.Height;
            if ((flags & MeasureFlags.IncludeMargins) != 0 && this is View v) { w += v.Margin.HorizontalThickness; h += v.Margin.VerticalThickness; }
            return new SizeRequest(new Size(w, h));
        }

        protected virtual Size MeasureOverride(double widthConstraint, double heightConstraint) => new(Math.Max(0, WidthRequest), Math.Max(0, HeightRequest));

        /// <summary>Gives the element its bounds (the host does it with the window size; layouts do it for their children).</summary>
        public void Layout(Rect bounds)
        {
            SetValue(XPropertyKey, bounds.X);
            SetValue(YPropertyKey, bounds.Y);
            var changed = Width != bounds.Width || Height != bounds.Height;
            SetValue(WidthPropertyKey, bounds.Width);
            SetValue(HeightPropertyKey, bounds.Height);
            if (!changed) return;
            OnSizeAllocated(bounds.Width, bounds.Height);
            SizeChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnSizeAllocated(double width, double height) { }

        /// <summary>Raises Loaded/Unloaded on this element and its logical descendants (the page goes on/off screen).</summary>
        public void SendLoaded(bool loaded)
        {
            if (IsLoaded != loaded) { IsLoaded = loaded; (loaded ? Loaded : Unloaded)?.Invoke(this, EventArgs.Empty); }
            foreach (var c in LogicalChildren) if (c is VisualElement ve) ve.SendLoaded(loaded);
        }
    }

    public partial class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        IList<IGestureRecognizer> _gestures;

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers => _gestures ??= new ObservableOwnedList<IGestureRecognizer>(g => AddLogicalChild(g as Element), g => RemoveLogicalChild(g as Element));
    }

    /// <summary>
    /// An empty class in this stub, whereas MAUI's TriggerBase holds EnterActions and ExitActions
    /// and applies its conditions once attached.
    /// </summary>
    public abstract class TriggerBase : BindableObject { }
}
