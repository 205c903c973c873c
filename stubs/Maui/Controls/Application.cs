// Stand-in for Microsoft.Maui.Controls Application and Window: Current, MainPage, Resources, themes, lifecycle
// (OnStart/OnSleep/OnResume driven by a host), the window's page and modal stack, the back button.
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    public class AppThemeChangedEventArgs(AppTheme appTheme) : EventArgs { public AppTheme RequestedTheme { get; } = appTheme; }

    public class ModalEventArgs(Page modal) : EventArgs { public Page Modal { get; } = modal; }
    public class ModalPushedEventArgs(Page modal) : ModalEventArgs(modal);
    public class ModalPoppedEventArgs(Page modal) : ModalEventArgs(modal);

    public class Application : Element, IApplication
    {
        static Application _current;
        readonly List<Window> _windows = new();
        ResourceDictionary _resources;
        AppTheme _userAppTheme;
        Page _pendingMainPage;

        public Application() => Current = this;

        public static Application Current
        {
            get => _current;
            set => _current = value;
        }

        internal ResourceDictionary ResourcesIfCreated => _resources;
        public ResourceDictionary Resources { get => _resources ??= new ResourceDictionary(); set => _resources = value; }
        public IReadOnlyList<Window> Windows => _windows;
        public bool IsStarted { get; private set; }

        /// <summary>The page of the first window (the window is created by the host; until then the page waits).</summary>
        public Page MainPage
        {
            get => _windows.Count > 0 ? _windows[0].Page : _pendingMainPage;
            set
            {
                if (_windows.Count > 0) _windows[0].Page = value;
                else _pendingMainPage = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Theme of the device (the host sets it); RequestedTheme follows UserAppTheme when set.</summary>
        public AppTheme PlatformAppTheme { get; private set; } = AppTheme.Light;
        public AppTheme RequestedTheme => _userAppTheme != AppTheme.Unspecified ? _userAppTheme : PlatformAppTheme;
        public AppTheme UserAppTheme
        {
            get => _userAppTheme;
            set { var old = RequestedTheme; _userAppTheme = value; ThemeMaybeChanged(old); }
        }
        public event EventHandler<AppThemeChangedEventArgs> RequestedThemeChanged;
        public event EventHandler<ModalPushedEventArgs> ModalPushed;
        public event EventHandler<ModalPoppedEventArgs> ModalPopped;

        /// <summary>
        /// The device theme starts as Light and changes only when the host calls this method,
        /// unlike MAUI, where PlatformAppTheme comes from the operating system's own setting.
        /// </summary>
        public void SetPlatformAppTheme(AppTheme theme) { var old = RequestedTheme; PlatformAppTheme = theme; ThemeMaybeChanged(old); }

        void ThemeMaybeChanged(AppTheme old)
        {
            if (old == RequestedTheme) return;
            ThemeExpression.ThemeChanged();
            OnPropertyChanged(nameof(RequestedTheme));
            RequestedThemeChanged?.Invoke(this, new AppThemeChangedEventArgs(RequestedTheme));
        }

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }
        protected virtual Window CreateWindow(IActivationState activationState) => new Window(_pendingMainPage ?? throw new InvalidOperationException("MainPage must be set before the window is created."));

        internal void RaiseModalPushed(Page p) => ModalPushed?.Invoke(this, new(p));
        internal void RaiseModalPopped(Page p) => ModalPopped?.Invoke(this, new(p));

        // ---- host side (what the platform does: Android activity, launcher, tests) ----

        /// <summary>Creates the first window through CreateWindow, sizes it like a phone, calls OnStart once, then shows the window's page.</summary>
        public Window SendStart(IActivationState activationState = null)
        {
            if (_windows.Count == 0)
            {
                var w = CreateWindow(activationState);
                _pendingMainPage = null;
                _windows.Add(w);
                AddLogicalChild(w);
                var d = Devices.DeviceDisplay.MainDisplayInfo;
                w.SetSize(d.Width / d.Density, d.Height / d.Density);
            }
            if (!IsStarted) { IsStarted = true; OnStart(); }
            _windows[0].Activate();
            return _windows[0];
        }

        public void SendSleep() { foreach (var w in _windows) w.Deactivate(); OnSleep(); }
        public void SendResume() { foreach (var w in _windows) w.Activate(); OnResume(); }

        /// <summary>The system back button: popups first, then modal pages, then the page's own navigation. False = leave the app.</summary>
        public bool SendBackButtonPressed()
        {
            if (global::Mopups.Services.MopupService.Instance.SendBackButtonPressed()) return true;
            var w = _windows.FirstOrDefault();
            if (w == null) return false;
            if (w.Modals.Count > 0)
            {
                if (w.Modals[^1].SendBackButtonPressed()) return true;
                _ = w.PopModalAsync();
                return true;
            }
            return w.Page?.SendBackButtonPressed() == true;
        }

        /// <summary>The page the user sees: the top modal page, else the window's page, going down into navigation stacks and tabs.</summary>
        public Page GetVisiblePage()
        {
            var w = _windows.FirstOrDefault();
            var p = w == null ? MainPage : w.Modals.Count > 0 ? w.Modals[^1] : w.Page;
            while (p?.VisibleChild is { } c) p = c;
            return p;
        }
    }

    public class Window : NavigableElement, IWindow
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Window), null);
        public static readonly BindableProperty PageProperty = BindableProperty.Create(nameof(Page), typeof(Page), typeof(Window), null,
            propertyChanged: (b, o, n) => ((Window)b).PageChanged((Page)o, (Page)n));
        readonly List<Page> _modals = new();

        public Window() { }
        public Window(Page page) => Page = page;

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Page Page { get => (Page)GetValue(PageProperty); set => SetValue(PageProperty, value); }
        /// <summary>
        /// X and Y are plain properties here that nothing reads and that raise no change, unlike
        /// MAUI, where they are bindable properties that move the window on desktop platforms.
        /// </summary>
        public double X { get; set; }
        public double Y { get; set; }
        /// <summary>
        /// Width and Height change only through SetSize, which the host calls, unlike MAUI, where
        /// they are public bindable properties that can be set to resize a desktop window.
        /// </summary>
        public double Width { get; private set; } = -1;
        public double Height { get; private set; } = -1;
        public bool IsActivated { get; private set; }
        internal IReadOnlyList<Page> Modals => _modals;
        public IReadOnlyList<Page> ModalStack => _modals;

        public event EventHandler Created;
        public event EventHandler Activated;
        public event EventHandler Deactivated;
        public event EventHandler Stopped;
        public event EventHandler Resumed;
        public event EventHandler Destroying;
        public event EventHandler SizeChanged;

        Page Top => _modals.Count > 0 ? _modals[^1] : Page;

        void PageChanged(Page old, Page page)
        {
            // as in MAUI, a new page for the window drops the modal pages shown over the old one
            foreach (var m in _modals.AsEnumerable().Reverse().ToList()) { m.SendDisappearing(); _modals.Remove(m); RemoveLogicalChild(m); m.SendLoaded(false); }
            if (old != null) { old.SendDisappearing(); RemoveLogicalChild(old); old.SendLoaded(false); }
            if (page == null) return;
            AddLogicalChild(page);
            if (Width > 0) page.Arrange(new Rect(0, 0, Width, Height));
            if (IsActivated && _modals.Count == 0) page.SendAppearing();
        }

        public void SetSize(double width, double height)
        {
            Width = width; Height = height;
            Page?.Arrange(new Rect(0, 0, width, height));
            foreach (var m in _modals) m.Arrange(new Rect(0, 0, width, height));
            SizeChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void Activate()
        {
            if (IsActivated) return;
            IsActivated = true;
            Created?.Invoke(this, EventArgs.Empty);
            Created = null;
            Activated?.Invoke(this, EventArgs.Empty);
            // Resumed is raised on every activation, the first one included, unlike MAUI, which
            // does not raise it when the app first launches, only when a stopped window comes
            // back.
            Resumed?.Invoke(this, EventArgs.Empty);
            Top?.SendAppearing();
        }

        internal void Deactivate()
        {
            if (!IsActivated) return;
            IsActivated = false;
            Top?.SendDisappearing();
            Deactivated?.Invoke(this, EventArgs.Empty);
            Stopped?.Invoke(this, EventArgs.Empty);
        }

        public void Destroy() { Deactivate(); Destroying?.Invoke(this, EventArgs.Empty); }

        internal Task PushModalAsync(Page page)
        {
            if (_modals.Contains(page)) throw new InvalidOperationException("The page is already in the modal stack.");
            var old = Top;
            _modals.Add(page);
            AddLogicalChild(page);
            if (Width > 0) page.Arrange(new Rect(0, 0, Width, Height));
            if (IsActivated) { old?.SendDisappearing(); page.SendAppearing(); }
            (Parent as Application)?.RaiseModalPushed(page);
            return Task.CompletedTask;
        }

        internal Task<Page> PopModalAsync()
        {
            if (_modals.Count == 0) throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            var page = _modals[^1];
            if (IsActivated) page.SendDisappearing();
            _modals.RemoveAt(_modals.Count - 1);
            RemoveLogicalChild(page);
            page.SendLoaded(false);
            if (IsActivated) Top?.SendAppearing();
            (Parent as Application)?.RaiseModalPopped(page);
            return Task.FromResult(page);
        }
    }
}
