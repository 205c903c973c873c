// Stand-in for Microsoft.Maui.Controls item views: ListView/Cell/ViewCell, CollectionView, CarouselView, IndicatorView,
// RefreshView. Rows are made from ItemsSource + ItemTemplate (TemplatedItems) and re-made when the source changes.
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    public enum ListViewCachingStrategy { RetainElement = 0, RecycleElement = 1, RecycleElementAndDataTemplate = 3 }
    public enum ListViewSelectionMode { None, Single }
    public enum SeparatorVisibility { Default, None }
    public enum SelectionMode { None, Single, Multiple }
    public enum ItemsUpdatingScrollMode { KeepItemsInView, KeepScrollOffset, KeepLastItemInView }
    public enum IndicatorShape { Circle, Square }

    public abstract class Cell : Element
    {
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(Cell), true);
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Height { get; set; } = -1;
        public IList<MenuItem> ContextActions { get; } = new List<MenuItem>();
        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        public event EventHandler Tapped;
        protected virtual void OnAppearing() => Appearing?.Invoke(this, EventArgs.Empty);
        protected virtual void OnDisappearing() => Disappearing?.Invoke(this, EventArgs.Empty);
        protected virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);
        public void SendAppearing() => OnAppearing();
        public void SendDisappearing() => OnDisappearing();
        public void SendTapped() => OnTapped();
    }

    public class MenuItem : Element
    {
        public string Text { get; set; }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public event EventHandler Clicked;
        public void SendClicked() { Clicked?.Invoke(this, EventArgs.Empty); if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter); }
    }

    [ContentProperty(nameof(View))]
    public class ViewCell : Cell
    {
        View _view;
        public View View { get => _view; set { if (_view == value) return; RemoveLogicalChild(_view); _view = value; AddLogicalChild(value); OnPropertyChanged(); } }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell), null);
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(TextCell), null);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
    }

    /// <summary>Keeps the realised rows of an items view in step with its ItemsSource.</summary>
    sealed class ItemsRealizer<TVisual> where TVisual : Element
    {
        readonly Element _owner;
        readonly Func<object, TVisual> _make;
        readonly List<TVisual> _items = new();
        IEnumerable _source;
        public ItemsRealizer(Element owner, Func<object, TVisual> make) { _owner = owner; _make = make; }
        public IReadOnlyList<TVisual> Items => _items;
        public event EventHandler Changed;
        public void SetSource(IEnumerable source)
        {
            if (_source is INotifyCollectionChanged o) o.CollectionChanged -= OnChanged;
            _source = source;
            if (_source is INotifyCollectionChanged n) n.CollectionChanged += OnChanged;
            Refresh();
        }
        void OnChanged(object s, NotifyCollectionChangedEventArgs e) => Refresh();
        public void Refresh()
        {
            foreach (var i in _items) _owner.RemoveLogicalChild(i);
            _items.Clear();
            // Every change to the source rebuilds all rows, whatever the CollectionChanged action,
            // unlike MAUI's templated item list, which applies adds, removes, moves and replaces
            // one by one.
            if (_source != null) foreach (var item in _source.Cast<object>().ToList()) { var v = _make(item); if (v != null) { _items.Add(v); _owner.AddLogicalChild(v); if (v.BindingContext != item) v.BindingContext = item; } }
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    public abstract class ItemsView<TVisual> : View where TVisual : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).Realize());
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).Realize());
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        internal abstract void Realize();
    }

    public class ItemVisibilityEventArgs(object item, int itemIndex) : EventArgs { public object Item { get; } = item; public int ItemIndex { get; } = itemIndex; }
    public class SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) : EventArgs { public object SelectedItem { get; } = selectedItem; public int SelectedItemIndex { get; } = selectedItemIndex; }
    public class ItemTappedEventArgs(object group, object item, int itemIndex) : EventArgs { public object Group { get; } = group; public object Item { get; } = item; public int ItemIndex { get; } = itemIndex; }
    public class ScrollToRequestedEventArgs(object item, ScrollToPosition position, bool animated) : EventArgs { public object Item { get; } = item; public ScrollToPosition Position { get; } = position; public bool ShouldAnimate { get; } = animated; }

    public class ListView : ItemsView<Cell>
    {
        static BindableProperty P<T>(string name, T def = default, BindingMode mode = BindingMode.OneWay, BindableProperty.BindingPropertyChangedDelegate changed = null)
            => BindableProperty.Create(name, typeof(T), typeof(ListView), def, mode, propertyChanged: changed);
        public static readonly BindableProperty HasUnevenRowsProperty = P<bool>(nameof(HasUnevenRows));
        public static readonly BindableProperty RowHeightProperty = P(nameof(RowHeight), -1);
        public static readonly BindableProperty SelectionModeProperty = P(nameof(SelectionMode), ListViewSelectionMode.Single);
        public static readonly BindableProperty SeparatorVisibilityProperty = P(nameof(SeparatorVisibility), SeparatorVisibility.Default);
        public static readonly BindableProperty SeparatorColorProperty = P<Color>(nameof(SeparatorColor));
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = P<bool>(nameof(IsPullToRefreshEnabled));
        public static readonly BindableProperty IsRefreshingProperty = P<bool>(nameof(IsRefreshing), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = P<ICommand>(nameof(RefreshCommand));
        public static readonly BindableProperty RefreshControlColorProperty = P<Color>(nameof(RefreshControlColor));
        public static readonly BindableProperty SelectedItemProperty = P<object>(nameof(SelectedItem), null, BindingMode.OneWayToSource,
            (b, o, n) => { var l = (ListView)b; l.ItemSelected?.Invoke(l, new SelectedItemChangedEventArgs(n, l.IndexOf(n))); });
        public static readonly BindableProperty HeaderProperty = P<object>(nameof(Header));
        public static readonly BindableProperty FooterProperty = P<object>(nameof(Footer));
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = P(nameof(HorizontalScrollBarVisibility), ScrollBarVisibility.Default);
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = P(nameof(VerticalScrollBarVisibility), ScrollBarVisibility.Default);
        readonly ItemsRealizer<Cell> _rows;

        public ListView() : this(ListViewCachingStrategy.RecycleElement) { }
        public ListView(ListViewCachingStrategy cachingStrategy)
        {
            CachingStrategy = cachingStrategy;
            _rows = new(this, MakeCell);
        }

        public ListViewCachingStrategy CachingStrategy { get; }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }
        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }
        public Color RefreshControlColor { get => (Color)GetValue(RefreshControlColorProperty); set => SetValue(RefreshControlColorProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }

        /// <summary>The rows made from ItemsSource with ItemTemplate (one cell per item).</summary>
        public IReadOnlyList<Cell> TemplatedItems => _rows.Items;
        public object LastScrollTarget { get; private set; }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<ItemVisibilityEventArgs> ItemAppearing;
        public event EventHandler<ItemVisibilityEventArgs> ItemDisappearing;
        public event EventHandler Refreshing;
        public event EventHandler<ScrollToRequestedEventArgs> ScrollToRequested;

        int IndexOf(object item) => ItemsSource?.Cast<object>().ToList().IndexOf(item) ?? -1;
        internal override void Realize() => _rows.SetSource(ItemsSource);

        protected virtual Cell CreateDefault(object item) => new TextCell { Text = item?.ToString() };

        Cell MakeCell(object item)
        {
            var content = ItemTemplate != null ? ItemTemplate.CreateContent(item, this) : CreateDefault(item);
            // A template whose content is a View is wrapped in a ViewCell, and any other content
            // silently drops the row, unlike MAUI's ListView, which needs a Cell from the template
            // and throws an invalid cast otherwise.
            return content as Cell ?? (content is View v ? new ViewCell { View = v } : null);
        }

        public void ScrollTo(object item, ScrollToPosition position, bool animated) { LastScrollTarget = item; ScrollToRequested?.Invoke(this, new(item, position, animated)); }
        public void BeginRefresh() { IsRefreshing = true; Refreshing?.Invoke(this, EventArgs.Empty); if (RefreshCommand?.CanExecute(null) == true) RefreshCommand.Execute(null); }
        public void EndRefresh() => IsRefreshing = false;

        /// <summary>A tap on a row: selection (unless SelectionMode is None), ItemTapped, the cell's Tapped.</summary>
        public void SendItemTapped(object item)
        {
            var i = IndexOf(item);
            if (SelectionMode != ListViewSelectionMode.None) SelectedItem = item;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, i));
            if (i >= 0 && i < TemplatedItems.Count) TemplatedItems[i].SendTapped();
        }
        public void SendItemAppearing(object item) => ItemAppearing?.Invoke(this, new(item, IndexOf(item)));
        public void SendItemDisappearing(object item) => ItemDisappearing?.Invoke(this, new(item, IndexOf(item)));
    }

    public class ScrollToRequestEventArgs(int index, object item, ScrollToPosition position, bool animate) : EventArgs
    { public int Index { get; } = index; public object Item { get; } = item; public ScrollToPosition ScrollToPosition { get; } = position; public bool IsAnimated { get; } = animate; }
    public class ItemsViewScrolledEventArgs : EventArgs { public int FirstVisibleItemIndex { get; init; } public int LastVisibleItemIndex { get; init; } }

    public abstract class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView), null, propertyChanged: (b, o, n) => ((ItemsView)b)._items.SetSource((IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView), null, propertyChanged: (b, o, n) => ((ItemsView)b)._items.Refresh());
        public static readonly BindableProperty EmptyViewProperty = BindableProperty.Create(nameof(EmptyView), typeof(object), typeof(ItemsView), null);
        public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ItemsView), ScrollBarVisibility.Default);
        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ItemsView), ScrollBarVisibility.Default);
        public static readonly BindableProperty RemainingItemsThresholdProperty = BindableProperty.Create(nameof(RemainingItemsThreshold), typeof(int), typeof(ItemsView), -1);
        public static readonly BindableProperty RemainingItemsThresholdReachedCommandProperty = BindableProperty.Create(nameof(RemainingItemsThresholdReachedCommand), typeof(ICommand), typeof(ItemsView), null);
        readonly ItemsRealizer<View> _items;
        protected ItemsView() => _items = new(this, Make);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public object EmptyView { get => GetValue(EmptyViewProperty); set => SetValue(EmptyViewProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        public int RemainingItemsThreshold { get => (int)GetValue(RemainingItemsThresholdProperty); set => SetValue(RemainingItemsThresholdProperty, value); }
        public ICommand RemainingItemsThresholdReachedCommand { get => (ICommand)GetValue(RemainingItemsThresholdReachedCommandProperty); set => SetValue(RemainingItemsThresholdReachedCommandProperty, value); }
        public ItemsUpdatingScrollMode ItemsUpdatingScrollMode { get; set; }

        /// <summary>The views made from ItemsSource with ItemTemplate (a ViewCell template gives its View).</summary>
        public IReadOnlyList<View> RealizedItems => _items.Items;
        public event EventHandler<ScrollToRequestEventArgs> ScrollToRequested;
        public event EventHandler<ItemsViewScrolledEventArgs> Scrolled;
        public event EventHandler RemainingItemsThresholdReached;
        internal event EventHandler ItemsChanged { add => _items.Changed += value; remove => _items.Changed -= value; }

        View Make(object item)
        {
            var content = ItemTemplate != null ? ItemTemplate.CreateContent(item, this) : new Label { Text = item?.ToString() };
            if (content is ViewCell vc) { var v = vc.View; vc.View = null; v.BindingContext = item; return v; }
            return content as View;
        }

        /// <summary>
        /// groupIndex is dropped from the event arguments in this stub, while MAUI passes it on in
        /// ScrollToRequestEventArgs.
        /// </summary>
        public void ScrollTo(int index, int groupIndex = -1, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true) => ScrollToRequested?.Invoke(this, new(index, null, position, animate));
        /// <summary>
        /// group is ignored in this stub, while MAUI passes it on with the item.
        /// </summary>
        public void ScrollTo(object item, object group = null, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true) => ScrollToRequested?.Invoke(this, new(-1, item, position, animate));
        public void SendScrolled(ItemsViewScrolledEventArgs e) => Scrolled?.Invoke(this, e);
        /// <summary>
        /// The command runs with a null parameter and no CanExecute check, unlike MAUI, which
        /// passes RemainingItemsThresholdReachedCommandParameter and runs the command only when
        /// CanExecute allows it.
        /// </summary>
        public void SendRemainingItemsThresholdReached() { RemainingItemsThresholdReached?.Invoke(this, EventArgs.Empty); RemainingItemsThresholdReachedCommand?.Execute(null); }
    }

    public class StructuredItemsView : ItemsView
    {
        public object Header { get; set; }
        public object Footer { get; set; }
        /// <summary>
        /// ItemsLayout is null by default in this stub, while MAUI defaults to a vertical linear
        /// layout.
        /// </summary>
        public IItemsLayout ItemsLayout { get; set; }
        public ItemSizingStrategy ItemSizingStrategy { get; set; }
    }

    public interface IItemsLayout { }
    public enum ItemSizingStrategy { MeasureAllItems, MeasureFirstItem }

    public class SelectionChangedEventArgs(IReadOnlyList<object> previous, IReadOnlyList<object> current) : EventArgs
    { public IReadOnlyList<object> PreviousSelection { get; } = previous; public IReadOnlyList<object> CurrentSelection { get; } = current; }

    public class SelectableItemsView : StructuredItemsView
    {
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SelectableItemsView), SelectionMode.None);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SelectableItemsView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SelectableItemsView)b).SelectionChanged?.Invoke(b, new SelectionChangedEventArgs(o == null ? [] : [o], n == null ? [] : [n])));
        public static readonly BindableProperty SelectionChangedCommandProperty = BindableProperty.Create(nameof(SelectionChangedCommand), typeof(ICommand), typeof(SelectableItemsView), null);
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ICommand SelectionChangedCommand { get => (ICommand)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
    }

    public class CollectionView : SelectableItemsView { }

    public class PositionChangedEventArgs(int previousPosition, int currentPosition) : EventArgs { public int PreviousPosition { get; } = previousPosition; public int CurrentPosition { get; } = currentPosition; }
    public class CurrentItemChangedEventArgs(object previousItem, object currentItem) : EventArgs { public object PreviousItem { get; } = previousItem; public object CurrentItem { get; } = currentItem; }

    public class CarouselView : ItemsView
    {
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselView), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselView)b).PositionSet((int)o, (int)n));
        public static readonly BindableProperty CurrentItemProperty = BindableProperty.Create(nameof(CurrentItem), typeof(object), typeof(CarouselView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselView)b).CurrentItemSet(o, n));
        public static readonly BindableProperty LoopProperty = BindableProperty.Create(nameof(Loop), typeof(bool), typeof(CarouselView), true);
        public static readonly BindableProperty IsSwipeEnabledProperty = BindableProperty.Create(nameof(IsSwipeEnabled), typeof(bool), typeof(CarouselView), true);
        public static readonly BindableProperty IsBounceEnabledProperty = BindableProperty.Create(nameof(IsBounceEnabled), typeof(bool), typeof(CarouselView), true);
        public static readonly BindableProperty PeekAreaInsetsProperty = BindableProperty.Create(nameof(PeekAreaInsets), typeof(Thickness), typeof(CarouselView), default(Thickness));
        public static readonly BindableProperty IndicatorViewProperty = BindableProperty.Create(nameof(IndicatorView), typeof(IndicatorView), typeof(CarouselView), null,
            propertyChanged: (b, o, n) => ((CarouselView)b).SyncIndicator());
        bool _syncing;

        public CarouselView() => ItemsChanged += (_, _) => { SyncIndicator(); if (CurrentItem == null || Position >= Count) { Position = 0; CurrentItem = ItemAt(0); } };
        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public object CurrentItem { get => GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }
        public bool Loop { get => (bool)GetValue(LoopProperty); set => SetValue(LoopProperty, value); }
        public bool IsSwipeEnabled { get => (bool)GetValue(IsSwipeEnabledProperty); set => SetValue(IsSwipeEnabledProperty, value); }
        public bool IsBounceEnabled { get => (bool)GetValue(IsBounceEnabledProperty); set => SetValue(IsBounceEnabledProperty, value); }
        public Thickness PeekAreaInsets { get => (Thickness)GetValue(PeekAreaInsetsProperty); set => SetValue(PeekAreaInsetsProperty, value); }
        public IndicatorView IndicatorView { get => (IndicatorView)GetValue(IndicatorViewProperty); set => SetValue(IndicatorViewProperty, value); }
        public bool IsDragging { get; private set; }
        public bool IsScrollAnimated { get; set; } = true;
        public event EventHandler<PositionChangedEventArgs> PositionChanged;
        public event EventHandler<CurrentItemChangedEventArgs> CurrentItemChanged;
        public ICommand PositionChangedCommand { get; set; }
        public ICommand CurrentItemChangedCommand { get; set; }

        int Count => ItemsSource?.Cast<object>().Count() ?? 0;
        object ItemAt(int i) => ItemsSource?.Cast<object>().ElementAtOrDefault(i);

        void PositionSet(int old, int now)
        {
            if (!_syncing) { _syncing = true; CurrentItem = ItemAt(now); _syncing = false; }
            PositionChanged?.Invoke(this, new(old, now));
            // The command gets the new position as its argument and is not checked with
            // CanExecute, unlike MAUI, which passes PositionChangedCommandParameter after a
            // CanExecute check.
            PositionChangedCommand?.Execute(now);
            SyncIndicator();
        }

        void CurrentItemSet(object old, object now)
        {
            if (!_syncing) { _syncing = true; var i = ItemsSource?.Cast<object>().ToList().IndexOf(now) ?? -1; if (i >= 0) Position = i; _syncing = false; }
            CurrentItemChanged?.Invoke(this, new(old, now));
            // The command gets the new item as its argument and is not checked with CanExecute,
            // unlike MAUI, which passes CurrentItemChangedCommandParameter after a CanExecute
            // check.
            CurrentItemChangedCommand?.Execute(now);
        }

        void SyncIndicator() { if (IndicatorView is { } iv) { iv.Count = Count; iv.Position = Position; } }

        /// <summary>A user swipe to the next (+1) or previous (-1) item.</summary>
        public void SendSwipe(int delta)
        {
            if (!IsSwipeEnabled || Count == 0) return;
            var p = Position + delta;
            p = Loop ? (p % Count + Count) % Count : Math.Clamp(p, 0, Count - 1);
            IsDragging = true; Position = p; IsDragging = false;
        }
    }

    public class IndicatorView : TemplatedView
    {
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(IndicatorView), 0, BindingMode.TwoWay);
        public static readonly BindableProperty CountProperty = BindableProperty.Create(nameof(Count), typeof(int), typeof(IndicatorView), 0);
        public static readonly BindableProperty IndicatorColorProperty = BindableProperty.Create(nameof(IndicatorColor), typeof(Color), typeof(IndicatorView), null);
        public static readonly BindableProperty SelectedIndicatorColorProperty = BindableProperty.Create(nameof(SelectedIndicatorColor), typeof(Color), typeof(IndicatorView), null);
        public static readonly BindableProperty IndicatorSizeProperty = BindableProperty.Create(nameof(IndicatorSize), typeof(double), typeof(IndicatorView), 6d);
        public static readonly BindableProperty IndicatorsShapeProperty = BindableProperty.Create(nameof(IndicatorsShape), typeof(IndicatorShape), typeof(IndicatorView), IndicatorShape.Circle);
        public static readonly BindableProperty IndicatorTemplateProperty = BindableProperty.Create(nameof(IndicatorTemplate), typeof(DataTemplate), typeof(IndicatorView), null);
        public static readonly BindableProperty MaximumVisibleProperty = BindableProperty.Create(nameof(MaximumVisible), typeof(int), typeof(IndicatorView), int.MaxValue);
        public static readonly BindableProperty HideSingleProperty = BindableProperty.Create(nameof(HideSingle), typeof(bool), typeof(IndicatorView), true);
        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public int Count { get => (int)GetValue(CountProperty); set => SetValue(CountProperty, value); }
        public Color IndicatorColor { get => (Color)GetValue(IndicatorColorProperty); set => SetValue(IndicatorColorProperty, value); }
        public Color SelectedIndicatorColor { get => (Color)GetValue(SelectedIndicatorColorProperty); set => SetValue(SelectedIndicatorColorProperty, value); }
        public double IndicatorSize { get => (double)GetValue(IndicatorSizeProperty); set => SetValue(IndicatorSizeProperty, value); }
        public IndicatorShape IndicatorsShape { get => (IndicatorShape)GetValue(IndicatorsShapeProperty); set => SetValue(IndicatorsShapeProperty, value); }
        public DataTemplate IndicatorTemplate { get => (DataTemplate)GetValue(IndicatorTemplateProperty); set => SetValue(IndicatorTemplateProperty, value); }
        public int MaximumVisible { get => (int)GetValue(MaximumVisibleProperty); set => SetValue(MaximumVisibleProperty, value); }
        public bool HideSingle { get => (bool)GetValue(HideSingleProperty); set => SetValue(HideSingleProperty, value); }
        /// <summary>
        /// This is a plain property and setting it leaves Count unchanged, unlike MAUI, where
        /// ItemsSource is bindable and its items set Count.
        /// </summary>
        public IEnumerable ItemsSource { get; set; }
    }

    public class RefreshView : ContentView
    {
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(RefreshView), false, BindingMode.TwoWay);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(RefreshView), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(RefreshView), null);
        public static readonly BindableProperty RefreshColorProperty = BindableProperty.Create(nameof(RefreshColor), typeof(Color), typeof(RefreshView), null);
        /// <summary>
        /// Setting IsRefreshing to true here raises nothing and runs no command, because only
        /// SendRefresh does that, unlike MAUI, where the change to true itself raises Refreshing
        /// and executes Command.
        /// </summary>
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public Color RefreshColor { get => (Color)GetValue(RefreshColorProperty); set => SetValue(RefreshColorProperty, value); }
        public event EventHandler Refreshing;
        /// <summary>A user pull-to-refresh.</summary>
        public void SendRefresh()
        {
            if (!IsEnabled) return;
            IsRefreshing = true;
            Refreshing?.Invoke(this, EventArgs.Empty);
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
        }
    }
}
