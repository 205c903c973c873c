// Stand-in for Microsoft.Maui.Controls pages and navigation: Page lifecycle (appearing/disappearing, back button, size),
// ContentPage, NavigationPage (stack, Pushed/Popped), MultiPage/TabbedPage, INavigation (usable from a page's construction,
// resolved at call time), the modal stack of the Window.
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    public interface INavigation
    {
        IReadOnlyList<Page> NavigationStack { get; }
        IReadOnlyList<Page> ModalStack { get; }
        void InsertPageBefore(Page page, Page before);
        Task<Page> PopAsync();
        Task<Page> PopAsync(bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PopToRootAsync();
        Task PopToRootAsync(bool animated);
        Task PushAsync(Page page);
        Task PushAsync(Page page, bool animated);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        void RemovePage(Page page);
    }

    public class NavigationEventArgs(Page page) : EventArgs { public Page Page { get; } = page; }

    /// <summary>The Navigation of an element: finds, when called, the NavigationPage holding the element and its Window.</summary>
    sealed class NavigationProxy(Element owner) : INavigation
    {
        NavigationPage Stack()
        {
            for (var e = owner; e != null; e = e.Parent) if (e is NavigationPage np) return np;
            return null;
        }
        NavigationPage RequireStack() => Stack() ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        Window Win() => owner as Window ?? (owner as VisualElement)?.Window ?? Application.Current?.Windows.FirstOrDefault()
            ?? throw new InvalidOperationException("No window: the application has no main page yet.");

        public IReadOnlyList<Page> NavigationStack => Stack()?.Stack ?? (owner is Page p ? [p] : []);
        public IReadOnlyList<Page> ModalStack => (owner as VisualElement)?.Window?.Modals ?? Application.Current?.Windows.FirstOrDefault()?.Modals ?? [];
        public void InsertPageBefore(Page page, Page before) => RequireStack().InsertPageBefore(page, before);
        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated) => RequireStack().PopAsync(animated);
        public Task<Page> PopModalAsync() => PopModalAsync(true);
        public Task<Page> PopModalAsync(bool animated) => Win().PopModalAsync();
        public Task PopToRootAsync() => PopToRootAsync(true);
        public Task PopToRootAsync(bool animated) => RequireStack().PopToRootAsync(animated);
        public Task PushAsync(Page page) => PushAsync(page, true);
        public Task PushAsync(Page page, bool animated) => RequireStack().PushAsync(page, animated);
        public Task PushModalAsync(Page page) => PushModalAsync(page, true);
        public Task PushModalAsync(Page page, bool animated) => Win().PushModalAsync(page);
        public void RemovePage(Page page) => RequireStack().RemovePage(page);
    }

    public class Page : VisualElement, PlatformConfiguration.IElementConfiguration<Page>
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page), null);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false);
        public static readonly BindableProperty BackgroundImageSourceProperty = BindableProperty.Create(nameof(BackgroundImageSource), typeof(ImageSource), typeof(Page), null);

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public ImageSource BackgroundImageSource { get => (ImageSource)GetValue(BackgroundImageSourceProperty); set => SetValue(BackgroundImageSourceProperty, value); }
        public IList<ToolbarItem> ToolbarItems { get; } = new List<ToolbarItem>();

        /// <summary>True between the page's Appearing and Disappearing.</summary>
        public bool HasAppeared { get; private set; }
        public event EventHandler Appearing;
        public event EventHandler Disappearing;
        public event EventHandler LayoutChanged;
        /// <summary>
        /// In this stub, NavigatedTo and NavigatedFrom are raised from every SendAppearing and
        /// SendDisappearing, always with a null page. MAUI raises them from navigation and passes
        /// the page navigated from or to.
        /// </summary>
        public event EventHandler<NavigatedToEventArgs> NavigatedTo;
        public event EventHandler<NavigatedFromEventArgs> NavigatedFrom;

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;
        protected virtual void LayoutChildren(double x, double y, double width, double height) { }
        protected virtual void OnNavigatedTo(NavigatedToEventArgs args) => NavigatedTo?.Invoke(this, args);
        protected virtual void OnNavigatedFrom(NavigatedFromEventArgs args) => NavigatedFrom?.Invoke(this, args);

        /// <summary>The page the user sees inside this one (the top of a NavigationPage, the current tab), or null.</summary>
        internal virtual Page VisibleChild => null;

        public void SendAppearing()
        {
            if (HasAppeared) return;
            HasAppeared = true;
            SendLoaded(true);
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            OnNavigatedTo(new NavigatedToEventArgs(null));
            VisibleChild?.SendAppearing();
        }

        public void SendDisappearing()
        {
            if (!HasAppeared) return;
            VisibleChild?.SendDisappearing();
            HasAppeared = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
            OnNavigatedFrom(new NavigatedFromEventArgs(null));
        }

        /// <summary>The system back button: true when the page handled it.</summary>
        public bool SendBackButtonPressed() => OnBackButtonPressed();

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            LayoutChildren(Padding.Left, Padding.Top, width - Padding.HorizontalThickness, height - Padding.VerticalThickness);
            LayoutChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Gives the page (and the pages inside it) the window's size.</summary>
        internal virtual void Arrange(Rect bounds) => Layout(bounds);

        public PlatformConfiguration.IPlatformElementConfiguration<T, Page> On<T>() where T : PlatformConfiguration.IConfigPlatform => new PlatformConfiguration.PlatformConfigurationRegistry<T, Page>(this);
    }

    public class NavigatedToEventArgs(Page previousPage) : EventArgs { public Page PreviousPage { get; } = previousPage; }
    public class NavigatedFromEventArgs(Page destinationPage) : EventArgs { public Page DestinationPage { get; } = destinationPage; }

    public class ToolbarItem : Element
    {
        public string Text { get; set; }
        public System.Windows.Input.ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public ImageSource IconImageSource { get; set; }
        public event EventHandler Clicked;
        public void SendClicked() { Clicked?.Invoke(this, EventArgs.Empty); if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter); }
    }

    public class TemplatedPage : Page
    {
        public static readonly BindableProperty ControlTemplateProperty = BindableProperty.Create(nameof(ControlTemplate), typeof(ControlTemplate), typeof(TemplatedPage), null);
        public ControlTemplate ControlTemplate { get => (ControlTemplate)GetValue(ControlTemplateProperty); set => SetValue(ControlTemplateProperty, value); }
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : TemplatedPage
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => { var p = (ContentPage)b; p.RemoveLogicalChild((View)o); p.AddLogicalChild((View)n); if (p.HasAppeared) ((View)n)?.SendLoaded(true); });
        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public bool HideSoftInputOnTapped { get; set; }
        protected override void LayoutChildren(double x, double y, double width, double height) => Content?.Layout(new Rect(x, y, width, height));
    }

    public class NavigationPage : Page, PlatformConfiguration.IElementConfiguration<NavigationPage>
    {
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty BackButtonTitleProperty = BindableProperty.CreateAttached("BackButtonTitle", typeof(string), typeof(NavigationPage), null);
        public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(NavigationPage), null);
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), null);
        public static readonly BindableProperty BarBackgroundProperty = BindableProperty.Create(nameof(BarBackground), typeof(Brush), typeof(NavigationPage), null);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), null);
        readonly List<Page> _stack = new();

        public NavigationPage() { }
        public NavigationPage(Page root) : this() { if (root == null) throw new ArgumentNullException(nameof(root)); Push(root); }

        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);
        public static bool GetHasBackButton(Page page) => (bool)page.GetValue(HasBackButtonProperty);
        public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);
        public static string GetBackButtonTitle(BindableObject page) => (string)page.GetValue(BackButtonTitleProperty);
        public static void SetBackButtonTitle(BindableObject page, string value) => page.SetValue(BackButtonTitleProperty, value);
        public static View GetTitleView(BindableObject bindable) => (View)bindable.GetValue(TitleViewProperty);
        public static void SetTitleView(BindableObject bindable, View value) => bindable.SetValue(TitleViewProperty, value);

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Brush BarBackground { get => (Brush)GetValue(BarBackgroundProperty); set => SetValue(BarBackgroundProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Page RootPage => _stack.FirstOrDefault();
        public Page CurrentPage => _stack.LastOrDefault();
        internal IReadOnlyList<Page> Stack => _stack;
        internal override Page VisibleChild => CurrentPage;

        public event EventHandler<NavigationEventArgs> Pushed;
        public event EventHandler<NavigationEventArgs> Popped;
        public event EventHandler<NavigationEventArgs> PoppedToRoot;

        void Push(Page page)
        {
            if (_stack.Contains(page)) throw new InvalidOperationException("Page must not already be in the navigation stack.");
            _stack.Add(page);
            AddLogicalChild(page);
            OnPropertyChanged(nameof(CurrentPage));
        }

        public Task PushAsync(Page page) => PushAsync(page, true);

        public async Task PushAsync(Page page, bool animated)
        {
            var old = CurrentPage;
            Push(page);
            // The animated flag is ignored: the push completes before the returned task is handed
            // back.
            if (!HasAppeared) { Pushed?.Invoke(this, new(page)); return; }
            old?.SendDisappearing();
            if (Width > 0) page.Arrange(Bounds);
            page.SendAppearing();
            Pushed?.Invoke(this, new(page));
            await Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        public Task<Page> PopAsync(bool animated)
        {
            if (_stack.Count <= 1) return Task.FromResult<Page>(null);
            var page = CurrentPage;
            if (HasAppeared) page.SendDisappearing();
            _stack.Remove(page);
            RemoveLogicalChild(page);
            page.SendLoaded(false);
            OnPropertyChanged(nameof(CurrentPage));
            if (HasAppeared) CurrentPage.SendAppearing();
            Popped?.Invoke(this, new(page));
            return Task.FromResult(page);
        }

        public async Task PopToRootAsync(bool animated = true)
        {
            if (_stack.Count <= 1) return;
            var top = CurrentPage;
            if (HasAppeared) top.SendDisappearing();
            foreach (var p in _stack.Skip(1).ToList()) { _stack.Remove(p); RemoveLogicalChild(p); p.SendLoaded(false); }
            OnPropertyChanged(nameof(CurrentPage));
            if (HasAppeared) CurrentPage.SendAppearing();
            PoppedToRoot?.Invoke(this, new(top));
            await Task.CompletedTask;
        }

        internal void InsertPageBefore(Page page, Page before)
        {
            // Unlike MAUI, which rejects a page that is already in the navigation stack, this stub
            // inserts it again. It also does not raise the CurrentPage property change.
            var i = _stack.IndexOf(before);
            if (i < 0) throw new ArgumentException("before must be in the navigation stack");
            _stack.Insert(i, page);
            AddLogicalChild(page);
        }

        internal void RemovePage(Page page)
        {
            if (page == CurrentPage && _stack.Count > 1) { _ = PopAsync(false); return; }
            if (page == RootPage && _stack.Count == 1) throw new InvalidOperationException("Cannot remove root page when it is also the currently displayed page.");
            if (!_stack.Remove(page)) throw new ArgumentException("Page to remove must be contained on this Navigation Page");
            RemoveLogicalChild(page);
            page.SendLoaded(false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage?.SendBackButtonPressed() == true) return true;
            if (_stack.Count <= 1) return false;
            _ = PopAsync();
            return true;
        }

        internal override void Arrange(Rect bounds) { Layout(bounds); CurrentPage?.Arrange(bounds); }

        public new PlatformConfiguration.IPlatformElementConfiguration<T, NavigationPage> On<T>() where T : PlatformConfiguration.IConfigPlatform => new PlatformConfiguration.PlatformConfigurationRegistry<T, NavigationPage>(this);
    }

    [ContentProperty(nameof(Children))]
    public abstract class MultiPage<T> : Page where T : Page
    {
        readonly ObservableOwnedList<T> _children;
        T _current;
        protected MultiPage() => _children = new(c => { AddLogicalChild(c); if (_current == null) CurrentPage = c; }, c => { RemoveLogicalChild(c); if (c == _current) CurrentPage = _children.FirstOrDefault(); });

        public IList<T> Children => _children;
        /// <summary>
        /// ItemsSource and ItemTemplate are only stored here; setting them creates no child pages.
        /// MAUI builds one page per item from the template.
        /// </summary>
        public System.Collections.IEnumerable ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }
        public object SelectedItem { get; set; }
        public event EventHandler CurrentPageChanged;
        internal override Page VisibleChild => _current;

        public T CurrentPage
        {
            get => _current;
            set
            {
                if (_current == value) return;
                var old = _current;
                var shown = HasAppeared;
                if (shown) old?.SendDisappearing();
                OnPropertyChanging();
                _current = value;
                SelectedItem = value;
                OnPropertyChanged();
                if (shown) { if (Width > 0) value?.Arrange(Bounds); value?.SendAppearing(); }
                OnCurrentPageChanged();
            }
        }

        protected virtual void OnCurrentPageChanged() => CurrentPageChanged?.Invoke(this, EventArgs.Empty);
        protected override bool OnBackButtonPressed() => _current?.SendBackButtonPressed() == true;
        internal override void Arrange(Rect bounds) { Layout(bounds); _current?.Arrange(bounds); }
    }

    public class TabbedPage : MultiPage<Page>, PlatformConfiguration.IElementConfiguration<TabbedPage>
    {
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(TabbedPage), null);
        public static readonly BindableProperty BarBackgroundProperty = BindableProperty.Create(nameof(BarBackground), typeof(Brush), typeof(TabbedPage), null);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(TabbedPage), null);
        public static readonly BindableProperty SelectedTabColorProperty = BindableProperty.Create(nameof(SelectedTabColor), typeof(Color), typeof(TabbedPage), null);
        public static readonly BindableProperty UnselectedTabColorProperty = BindableProperty.Create(nameof(UnselectedTabColor), typeof(Color), typeof(TabbedPage), null);
        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Brush BarBackground { get => (Brush)GetValue(BarBackgroundProperty); set => SetValue(BarBackgroundProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Color SelectedTabColor { get => (Color)GetValue(SelectedTabColorProperty); set => SetValue(SelectedTabColorProperty, value); }
        public Color UnselectedTabColor { get => (Color)GetValue(UnselectedTabColorProperty); set => SetValue(UnselectedTabColorProperty, value); }
        public new PlatformConfiguration.IPlatformElementConfiguration<T, TabbedPage> On<T>() where T : PlatformConfiguration.IConfigPlatform => new PlatformConfiguration.PlatformConfigurationRegistry<T, TabbedPage>(this);
    }
}
