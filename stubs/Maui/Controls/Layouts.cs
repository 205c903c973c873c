// Stand-in for Microsoft.Maui.Controls layouts: Layout/StackLayout/Grid (definitions, attached Row/Column/spans)/AbsoluteLayout,
// BindableLayout (children made from ItemsSource + ItemTemplate), Compatibility.Layout, ContentView, Frame, Border, ScrollView.
using System.Collections;
using System.Collections.Specialized;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace Microsoft.Maui.Controls
{
    [ContentProperty(nameof(Children))]
    public abstract class Layout : View, ILayout, IList<IView>
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));
        public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create(nameof(IsClippedToBounds), typeof(bool), typeof(Layout), false);
        public static readonly BindableProperty CascadeInputTransparentProperty = BindableProperty.Create(nameof(CascadeInputTransparent), typeof(bool), typeof(Layout), true);
        readonly ObservableOwnedList<IView> _children;
        protected Layout() => _children = new(v => { AddLogicalChild(v as Element); OnChildAdded(v); }, v => { RemoveLogicalChild(v as Element); OnChildRemoved(v); });

        public IList<IView> Children => _children;
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsClippedToBounds { get => (bool)GetValue(IsClippedToBoundsProperty); set => SetValue(IsClippedToBoundsProperty, value); }
        public bool CascadeInputTransparent { get => (bool)GetValue(CascadeInputTransparentProperty); set => SetValue(CascadeInputTransparentProperty, value); }
        protected virtual void OnChildAdded(IView view) { }
        protected virtual void OnChildRemoved(IView view) { }

        public IView this[int index] { get => _children[index]; set => _children[index] = value; }
        public int Count => _children.Count;
        public bool IsReadOnly => false;
        public void Add(IView child) => _children.Add(child);
        public void Clear() => _children.Clear();
        public bool Contains(IView item) => _children.Contains(item);
        public void CopyTo(IView[] array, int arrayIndex) => _children.CopyTo(array, arrayIndex);
        public int IndexOf(IView item) => _children.IndexOf(item);
        public void Insert(int index, IView item) => _children.Insert(index, item);
        public bool Remove(IView item) => _children.Remove(item);
        public void RemoveAt(int index) => _children.RemoveAt(index);
        public IEnumerator<IView> GetEnumerator() => _children.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Measures every child, hidden ones included, as if they were all stacked over one another
        /// and returns the largest width and height plus Padding; MAUI instead hands measuring to
        /// each layout's layout manager, so any subclass that does not override this method, such
        /// as AbsoluteLayout, gets this overlap sizing.
        /// </summary>
        protected override Size MeasureOverride(double widthConstraint, double heightConstraint)
        {
            double w = 0, h = 0;
            foreach (var c in _children.OfType<View>())
            {
                var r = c.Measure(widthConstraint, heightConstraint, MeasureFlags.IncludeMargins).Request;
                w = Math.Max(w, r.Width); h = Math.Max(h, r.Height);
            }
            return new Size(w + Padding.HorizontalThickness, h + Padding.VerticalThickness);
        }
    }

    public enum StackOrientation { Vertical, Horizontal }

    public abstract class StackBase : Layout
    {
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackBase), 0d);
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
        /// <summary>
        /// Children get the same constraints the stack itself received; MAUI's stacks measure
        /// children with an unbounded length along the stacking axis.
        /// </summary>
        internal Size MeasureStack(bool horizontal, double wc, double hc)
        {
            double main = 0, cross = 0; var n = 0;
            foreach (var c in Children.OfType<View>().Where(v => v.IsVisible))
            {
                var r = c.Measure(wc, hc, MeasureFlags.IncludeMargins).Request;
                main += horizontal ? r.Width : r.Height; cross = Math.Max(cross, horizontal ? r.Height : r.Width); n++;
            }
            main += Math.Max(0, n - 1) * Spacing;
            return horizontal ? new Size(main + Padding.HorizontalThickness, cross + Padding.VerticalThickness) : new Size(cross + Padding.HorizontalThickness, main + Padding.VerticalThickness);
        }
    }

    public class StackLayout : StackBase
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        protected override Size MeasureOverride(double w, double h) => MeasureStack(Orientation == StackOrientation.Horizontal, w, h);
    }

    public class VerticalStackLayout : StackBase { protected override Size MeasureOverride(double w, double h) => MeasureStack(false, w, h); }
    public class HorizontalStackLayout : StackBase { protected override Size MeasureOverride(double w, double h) => MeasureStack(true, w, h); }

    public abstract class DefinitionBase : BindableObject { public event EventHandler SizeChanged; protected void RaiseSizeChanged() => SizeChanged?.Invoke(this, EventArgs.Empty); }

    public sealed class RowDefinition : DefinitionBase
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star,
            propertyChanged: (b, o, n) => ((RowDefinition)b).RaiseSizeChanged());
        public RowDefinition() { }
        public RowDefinition(GridLength height) => Height = height;
        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
    }

    public sealed class ColumnDefinition : DefinitionBase
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star,
            propertyChanged: (b, o, n) => ((ColumnDefinition)b).RaiseSizeChanged());
        public ColumnDefinition() { }
        public ColumnDefinition(GridLength width) => Width = width;
        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    }

    public class DefinitionCollection<T> : IList<T>, ICollection where T : DefinitionBase
    {
        readonly List<T> _list = new();
        internal DefinitionCollection() { }
        internal DefinitionCollection(params T[] items) => _list.AddRange(items);
        public T this[int index] { get => _list[index]; set => _list[index] = value; }
        public int Count => _list.Count;
        public bool IsReadOnly => false;
        public void Add(T item) => _list.Add(item);
        public void Clear() => _list.Clear();
        public bool Contains(T item) => _list.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => _list.CopyTo(array, arrayIndex);
        public int IndexOf(T item) => _list.IndexOf(item);
        public void Insert(int index, T item) => _list.Insert(index, item);
        public bool Remove(T item) => _list.Remove(item);
        public void RemoveAt(int index) => _list.RemoveAt(index);
        public IEnumerator<T> GetEnumerator() => _list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        void ICollection.CopyTo(Array array, int index) => ((ICollection)_list).CopyTo(array, index);
        bool ICollection.IsSynchronized => false;
        object ICollection.SyncRoot => _list;
    }

    public sealed class RowDefinitionCollection : DefinitionCollection<RowDefinition>
    {
        public RowDefinitionCollection() { }
        public RowDefinitionCollection(params RowDefinition[] definitions) : base(definitions) { }
    }

    public sealed class ColumnDefinitionCollection : DefinitionCollection<ColumnDefinition>
    {
        public ColumnDefinitionCollection() { }
        public ColumnDefinitionCollection(params ColumnDefinition[] definitions) : base(definitions) { }
    }

    public class Grid : Layout
    {
        static BindableProperty Attached(string name, int def) => BindableProperty.CreateAttached(name, typeof(int), typeof(Grid), def, validateValue: (b, v) => (int)v >= (def == 1 ? 1 : 0));
        public static readonly BindableProperty RowProperty = Attached("Row", 0);
        public static readonly BindableProperty ColumnProperty = Attached("Column", 0);
        public static readonly BindableProperty RowSpanProperty = Attached("RowSpan", 1);
        public static readonly BindableProperty ColumnSpanProperty = Attached("ColumnSpan", 1);
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 0d);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 0d);
        public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create(nameof(RowDefinitions), typeof(RowDefinitionCollection), typeof(Grid), null, defaultValueCreator: _ => new RowDefinitionCollection());
        public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create(nameof(ColumnDefinitions), typeof(ColumnDefinitionCollection), typeof(Grid), null, defaultValueCreator: _ => new ColumnDefinitionCollection());

        public RowDefinitionCollection RowDefinitions { get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty); set => SetValue(RowDefinitionsProperty, value); }
        public ColumnDefinitionCollection ColumnDefinitions { get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); set => SetValue(ColumnDefinitionsProperty, value); }
        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }

        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
        public static int GetRowSpan(BindableObject bindable) => (int)bindable.GetValue(RowSpanProperty);
        public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);
        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

        /// <summary>
        /// Unlike MAUI, star rows and columns are sized like Auto, by their largest child, and
        /// children spanning more than one row or column add nothing to any size; only absolute
        /// lengths replace the measured value. For example, two star rows holding children 30 and
        /// 50 high with RowSpacing 10 measure 30 + 50 + 10 = 90. Row and column indices past the
        /// last definition are clamped onto it.
        /// </summary>
        protected override Size MeasureOverride(double widthConstraint, double heightConstraint)
        {
            double Length(GridLength l, double measured) => l.IsAbsolute ? l.Value : measured;
            var rows = Math.Max(1, RowDefinitions.Count); var cols = Math.Max(1, ColumnDefinitions.Count);
            var rh = new double[rows]; var cw = new double[cols];
            foreach (var c in Children.OfType<View>().Where(v => v.IsVisible))
            {
                var r = c.Measure(widthConstraint, heightConstraint, MeasureFlags.IncludeMargins).Request;
                int ri = Math.Min(GetRow(c), rows - 1), ci = Math.Min(GetColumn(c), cols - 1);
                if (GetRowSpan(c) == 1) rh[ri] = Math.Max(rh[ri], r.Height);
                if (GetColumnSpan(c) == 1) cw[ci] = Math.Max(cw[ci], r.Width);
            }
            var h = Enumerable.Range(0, rows).Sum(i => i < RowDefinitions.Count ? Length(RowDefinitions[i].Height, rh[i]) : rh[i]) + (rows - 1) * RowSpacing;
            var w = Enumerable.Range(0, cols).Sum(i => i < ColumnDefinitions.Count ? Length(ColumnDefinitions[i].Width, cw[i]) : cw[i]) + (cols - 1) * ColumnSpacing;
            return new Size(w + Padding.HorizontalThickness, h + Padding.VerticalThickness);
        }
    }

    public static class GridExtensions
    {
        public static void Add(this Grid grid, IView view, int column = 0, int row = 0) { Grid.SetColumn((BindableObject)view, column); Grid.SetRow((BindableObject)view, row); grid.Add(view); }
        public static void AddWithSpan(this Grid grid, IView view, int row = 0, int column = 0, int rowSpan = 1, int columnSpan = 1)
        { var b = (BindableObject)view; Grid.SetRow(b, row); Grid.SetColumn(b, column); Grid.SetRowSpan(b, rowSpan); Grid.SetColumnSpan(b, columnSpan); grid.Add(view); }
    }

    /// <summary>
    /// No MeasureOverride here, so LayoutBounds and LayoutFlags play no part in sizing: the base
    /// Layout measure takes the largest child and ignores each child's position, unlike MAUI's
    /// AbsoluteLayout.
    /// </summary>
    public class AbsoluteLayout : Layout
    {
        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rect), typeof(AbsoluteLayout), new Rect(0, 0, -1, -1));
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);
        public const double AutoSize = -1;
        public static Rect GetLayoutBounds(BindableObject bindable) => (Rect)bindable.GetValue(LayoutBoundsProperty);
        public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject bindable) => (AbsoluteLayoutFlags)bindable.GetValue(LayoutFlagsProperty);
        public static void SetLayoutBounds(BindableObject bindable, Rect bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);
        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);
    }

    /// <summary>Fills a layout's children from ItemsSource with ItemTemplate (re-done when the source collection changes).</summary>
    public static class BindableLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(Layout), null, propertyChanged: (b, o, n) => Changed(b, o as IEnumerable));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(Layout), null, propertyChanged: (b, o, n) => Changed(b, null));
        public static readonly BindableProperty ItemTemplateSelectorProperty = BindableProperty.CreateAttached("ItemTemplateSelector", typeof(DataTemplateSelector), typeof(Layout), null, propertyChanged: (b, o, n) => Changed(b, null));
        public static readonly BindableProperty EmptyViewProperty = BindableProperty.CreateAttached("EmptyView", typeof(object), typeof(Layout), null, propertyChanged: (b, o, n) => Changed(b, null));
        static readonly BindableProperty HandlerProperty = BindableProperty.CreateAttached("BindableLayoutHandler", typeof(NotifyCollectionChangedEventHandler), typeof(Layout), null);

        public static IEnumerable GetItemsSource(BindableObject b) => (IEnumerable)b.GetValue(ItemsSourceProperty);
        public static void SetItemsSource(BindableObject b, IEnumerable value) => b.SetValue(ItemsSourceProperty, value);
        public static DataTemplate GetItemTemplate(BindableObject b) => (DataTemplate)b.GetValue(ItemTemplateProperty);
        public static void SetItemTemplate(BindableObject b, DataTemplate value) => b.SetValue(ItemTemplateProperty, value);
        public static DataTemplateSelector GetItemTemplateSelector(BindableObject b) => (DataTemplateSelector)b.GetValue(ItemTemplateSelectorProperty);
        public static void SetItemTemplateSelector(BindableObject b, DataTemplateSelector value) => b.SetValue(ItemTemplateSelectorProperty, value);
        public static object GetEmptyView(BindableObject b) => b.GetValue(EmptyViewProperty);
        public static void SetEmptyView(BindableObject b, object value) => b.SetValue(EmptyViewProperty, value);

        /// <summary>
        /// Any change to the source collection rebuilds every child through Fill, whereas MAUI's
        /// BindableLayout applies adds, removes, moves and replaces item by item.
        /// </summary>
        static void Changed(BindableObject b, IEnumerable oldSource)
        {
            if (oldSource is INotifyCollectionChanged oc && b.GetValue(HandlerProperty) is NotifyCollectionChangedEventHandler h) oc.CollectionChanged -= h;
            var source = GetItemsSource(b);
            if (source is INotifyCollectionChanged nc && b.GetValue(HandlerProperty) == null)
            {
                NotifyCollectionChangedEventHandler handler = (_, _) => Fill(b);
                b.SetValue(HandlerProperty, handler);
                nc.CollectionChanged += handler;
            }
            else if (oldSource != null && oldSource != source && source is INotifyCollectionChanged nc2 && b.GetValue(HandlerProperty) is NotifyCollectionChangedEventHandler h2) nc2.CollectionChanged += h2;
            Fill(b);
        }

        static void Fill(BindableObject b)
        {
            if (b is not Layout layout) return;
            var source = GetItemsSource(b);
            DataTemplate template = (DataTemplate)GetItemTemplateSelector(b) ?? GetItemTemplate(b);
            layout.Children.Clear();
            if (source == null) return;
            var any = false;
            foreach (var item in source)
            {
                any = true;
                var content = template != null ? template.CreateContent(item, layout) : new Label { Text = item?.ToString() };
                if (content is ViewCell cell) content = cell.View;
                if (content is View v) { if (template == null) v.BindingContext = item; layout.Children.Add(v); }
            }
            if (!any && GetEmptyView(b) is { } empty) layout.Children.Add(empty as View ?? new Label { Text = empty.ToString() });
        }
    }

    public class TemplatedView : Compatibility.Layout
    {
        public static readonly BindableProperty ControlTemplateProperty = BindableProperty.Create(nameof(ControlTemplate), typeof(ControlTemplate), typeof(TemplatedView), null);
        public ControlTemplate ControlTemplate { get => (ControlTemplate)GetValue(ControlTemplateProperty); set => SetValue(ControlTemplateProperty, value); }
    }

    public class ControlTemplate : ElementTemplate { public ControlTemplate() { } public ControlTemplate(Func<object> createTemplate) : base(createTemplate) { } }

    [ContentProperty(nameof(Content))]
    public class ContentView : TemplatedView
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
            propertyChanged: (b, o, n) => ((ContentView)b).ReplaceChild((View)o, (View)n));
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), null);
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1f);
        public Frame() => SetStyleValue(PaddingProperty, new Thickness(20));
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }

    [ContentProperty(nameof(Content))]
    public class Border : View
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(Border), null,
            propertyChanged: (b, o, n) => { ((Border)b).RemoveLogicalChild((View)o); ((Border)b).AddLogicalChild((View)n); });
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Border), default(Thickness));
        public static readonly BindableProperty StrokeProperty = BindableProperty.Create(nameof(Stroke), typeof(Brush), typeof(Border), null);
        public static readonly BindableProperty StrokeThicknessProperty = BindableProperty.Create(nameof(StrokeThickness), typeof(double), typeof(Border), 1d);
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public Brush Stroke { get => (Brush)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
        public double StrokeThickness { get => (double)GetValue(StrokeThicknessProperty); set => SetValue(StrokeThicknessProperty, value); }
        protected override Size MeasureOverride(double w, double h) => Content?.Measure(w, h, MeasureFlags.IncludeMargins).Request is { } r ? new Size(r.Width + Padding.HorizontalThickness, r.Height + Padding.VerticalThickness) : Size.Zero;
    }

    public enum ScrollToPosition { MakeVisible, Start, Center, End }

    public class ScrolledEventArgs(double x, double y) : EventArgs { public double ScrollX { get; } = x; public double ScrollY { get; } = y; }

    [ContentProperty(nameof(Content))]
    public class ScrollView : Compatibility.Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ScrollView), null,
            propertyChanged: (b, o, n) => ((ScrollView)b).ReplaceChild((View)o, (View)n));
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ScrollOrientation), typeof(ScrollView), ScrollOrientation.Vertical);
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ScrollView), ScrollBarVisibility.Default);
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ScrollView), ScrollBarVisibility.Default);
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        public double ScrollX { get; private set; }
        public double ScrollY { get; private set; }
        public event EventHandler<ScrolledEventArgs> Scrolled;
        /// <summary>
        /// Sets ScrollX and ScrollY and raises Scrolled at once, ignoring animated, and does not
        /// clamp to the content's size; in MAUI the scroll offsets come from the platform scroll
        /// view.
        /// </summary>
        public Task ScrollToAsync(double x, double y, bool animated) { ScrollX = x; ScrollY = y; Scrolled?.Invoke(this, new(x, y)); return Task.CompletedTask; }
        /// <summary>
        /// Scrolls only vertically to the element's Y and ignores the position argument, so Start,
        /// Center, End and MakeVisible all behave the same; MAUI positions the element according to
        /// the requested ScrollToPosition.
        /// </summary>
        public Task ScrollToAsync(Element element, ScrollToPosition position, bool animated) => ScrollToAsync(0, element is VisualElement v ? v.Y : 0, animated);
    }
}

namespace Microsoft.Maui.Controls.Compatibility
{
    /// <summary>Base of ContentView/Frame/ScrollView (MAUI keeps them on the compatibility layout with Padding).</summary>
    public abstract class Layout : View, ILayout
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));
        public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create(nameof(IsClippedToBounds), typeof(bool), typeof(Layout), false);
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsClippedToBounds { get => (bool)GetValue(IsClippedToBoundsProperty); set => SetValue(IsClippedToBoundsProperty, value); }
        public IReadOnlyList<Element> Children => LogicalChildren;
        protected virtual void LayoutChildren(double x, double y, double width, double height) { }
        public void ForceLayout() => LayoutChildren(0, 0, Width, Height);
        internal void ReplaceChild(View oldChild, View newChild) { RemoveLogicalChild(oldChild); AddLogicalChild(newChild); }
        protected override Size MeasureOverride(double widthConstraint, double heightConstraint)
        {
            double w = 0, h = 0;
            foreach (var c in LogicalChildren.OfType<View>()) { var r = c.Measure(widthConstraint, heightConstraint, MeasureFlags.IncludeMargins).Request; w = Math.Max(w, r.Width); h = Math.Max(h, r.Height); }
            return new Size(w + Padding.HorizontalThickness, h + Padding.VerticalThickness);
        }
    }
}
