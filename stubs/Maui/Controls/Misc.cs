// Stand-in for Microsoft.Maui.Controls animations (they end at once: the final value is set synchronously) and the
// platform-specific configuration markers the app sets (values are only stored).
namespace Microsoft.Maui.Controls
{
    public class Animation : IEnumerable<Animation>
    {
        readonly Action<double> _callback;
        readonly double _start, _end;
        readonly Easing _easing;
        readonly Action _finished;
        readonly List<Animation> _children = new();
        public Animation() { }
        public Animation(Action<double> callback, double start = 0, double end = 1, Easing easing = null, Action finished = null)
        { _callback = callback; _start = start; _end = end; _easing = easing; _finished = finished; }
        /// <summary>
        /// The beginAt and finishAt arguments are dropped, so a child animation runs over the whole
        /// of its parent's span. MAUI uses them to place the child within the parent's timeline.
        /// </summary>
        public void Add(double beginAt, double finishAt, Animation animation) => _children.Add(animation);
        public Animation Insert(double beginAt, double finishAt, Animation animation) { Add(beginAt, finishAt, animation); return this; }
        public Animation WithConcurrent(Animation animation, double beginAt = 0, double finishAt = 1) { Add(beginAt, finishAt, animation); return this; }
        /// <summary>
        /// Calls the callback once, with the end value only. The start value and the easing are
        /// never used, whereas MAUI calls the callback on each tick with eased in-between values.
        /// Children run in insertion order, and each finished callback fires after that animation's
        /// own children.
        /// </summary>
        internal void RunToEnd()
        {
            _callback?.Invoke(_end);
            foreach (var c in _children) c.RunToEnd();
            _finished?.Invoke();
        }
        public void Commit(IAnimatable owner, string name, uint rate = 16, uint length = 250, Easing easing = null, Action<double, bool> finished = null, Func<bool> repeat = null)
            => owner.Animate(name, this, rate, length, easing, finished, repeat);
        public IEnumerator<Animation> GetEnumerator() => _children.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class AnimationExtensions
    {
        /// <summary>
        /// Runs the whole animation synchronously before returning, and then reports it as not
        /// cancelled. The rate, length, easing and repeat arguments are ignored, so an animation
        /// never repeats and nothing is left running. MAUI ticks the animation over time.
        /// </summary>
        public static void Animate(this IAnimatable self, string name, Animation animation, uint rate = 16, uint length = 250, Easing easing = null, Action<double, bool> finished = null, Func<bool> repeat = null)
        {
            animation.RunToEnd();
            finished?.Invoke(1, false);
        }
        public static void Animate(this IAnimatable self, string name, Action<double> callback, double start, double end, uint rate = 16, uint length = 250, Easing easing = null, Action<double, bool> finished = null, Func<bool> repeat = null)
            => self.Animate(name, new Animation(callback, start, end), rate, length, easing, finished, repeat);
        public static void Animate(this IAnimatable self, string name, Action<double> callback, uint rate = 16, uint length = 250, Easing easing = null, Action<double, bool> finished = null, Func<bool> repeat = null)
            => self.Animate(name, new Animation(callback), rate, length, easing, finished, repeat);
        /// <summary>
        /// Always false, because no animation is ever left running to abort. MAUI returns true when
        /// it aborts a running animation under that handle.
        /// </summary>
        public static bool AbortAnimation(this IAnimatable self, string handle) => false;
        public static bool AnimationIsRunning(this IAnimatable self, string handle) => false;
    }

    public static class ViewExtensions
    {
        static Task<bool> Done => Task.FromResult(false);
        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null) { view.Opacity = opacity; return Done; }
        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null) { view.TranslationX = x; view.TranslationY = y; return Done; }
        public static Task<bool> ScaleTo(this VisualElement view, double scale, uint length = 250, Easing easing = null) { view.Scale = scale; return Done; }
        public static Task<bool> RelScaleTo(this VisualElement view, double dscale, uint length = 250, Easing easing = null) { view.Scale += dscale; return Done; }
        public static Task<bool> RotateTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null) { view.Rotation = rotation; return Done; }
        public static Task<bool> RelRotateTo(this VisualElement view, double drotation, uint length = 250, Easing easing = null) { view.Rotation += drotation; return Done; }
        public static Task<bool> LayoutTo(this VisualElement view, Microsoft.Maui.Graphics.Rect bounds, uint length = 250, Easing easing = null) { view.Layout(bounds); return Done; }
        public static void CancelAnimations(this VisualElement view) { }
    }
}

namespace Microsoft.Maui.Controls.PlatformConfiguration
{
    public interface IConfigPlatform { }
    public sealed class Android : IConfigPlatform { }
    public sealed class iOS : IConfigPlatform { }
    public sealed class Windows : IConfigPlatform { }
    public sealed class macOS : IConfigPlatform { }
    public sealed class Tizen : IConfigPlatform { }

    public interface IPlatformElementConfiguration<out TPlatform, out TElement> where TPlatform : IConfigPlatform where TElement : Element
    {
        TElement Element { get; }
    }

    public interface IElementConfiguration<out TElement> where TElement : Element { }

    public sealed class PlatformConfigurationRegistry<TPlatform, TElement>(TElement element) : IPlatformElementConfiguration<TPlatform, TElement>
        where TPlatform : IConfigPlatform where TElement : Element
    {
        public TElement Element { get; } = element;
    }
}

namespace Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific
{
    using FormsElement = Microsoft.Maui.Controls;

    public enum TranslucencyMode { Default, Translucent, Opaque }

    public static class Page
    {
        public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.Create("UseSafeArea", typeof(bool), typeof(Page), false);
        public static bool GetUseSafeArea(BindableObject element) => (bool)element.GetValue(UseSafeAreaProperty);
        public static void SetUseSafeArea(BindableObject element, bool value) => element.SetValue(UseSafeAreaProperty, value);
        public static IPlatformElementConfiguration<iOS, FormsElement.Page> SetUseSafeArea(this IPlatformElementConfiguration<iOS, FormsElement.Page> config, bool value)
        { SetUseSafeArea(config.Element, value); return config; }
        public static bool UsingSafeArea(this IPlatformElementConfiguration<iOS, FormsElement.Page> config) => GetUseSafeArea(config.Element);
    }

    public static class TabbedPage
    {
        public static readonly BindableProperty TranslucencyModeProperty = BindableProperty.Create("TranslucencyMode", typeof(TranslucencyMode), typeof(TabbedPage), TranslucencyMode.Default);
        public static TranslucencyMode GetTranslucencyMode(BindableObject element) => (TranslucencyMode)element.GetValue(TranslucencyModeProperty);
        public static void SetTranslucencyMode(BindableObject element, TranslucencyMode value) => element.SetValue(TranslucencyModeProperty, value);
    }
}

namespace Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific
{
    using FormsElement = Microsoft.Maui.Controls;

    public enum ToolbarPlacement { Default, Top, Bottom }

    public static class TabbedPage
    {
        static BindableProperty P<T>(string name, T def) => BindableProperty.Create(name, typeof(T), typeof(TabbedPage), def);
        public static readonly BindableProperty ToolbarPlacementProperty = P("ToolbarPlacement", ToolbarPlacement.Top);
        public static readonly BindableProperty IsSmoothScrollEnabledProperty = P("IsSmoothScrollEnabled", true);
        public static readonly BindableProperty OffscreenPageLimitProperty = P("OffscreenPageLimit", 3);
        public static readonly BindableProperty IsSwipePagingEnabledProperty = P("IsSwipePagingEnabled", true);
        public static ToolbarPlacement GetToolbarPlacement(BindableObject element) => (ToolbarPlacement)element.GetValue(ToolbarPlacementProperty);
        public static void SetToolbarPlacement(BindableObject element, ToolbarPlacement value) => element.SetValue(ToolbarPlacementProperty, value);
        public static bool GetIsSmoothScrollEnabled(BindableObject element) => (bool)element.GetValue(IsSmoothScrollEnabledProperty);
        public static void SetIsSmoothScrollEnabled(BindableObject element, bool value) => element.SetValue(IsSmoothScrollEnabledProperty, value);
        public static int GetOffscreenPageLimit(BindableObject element) => (int)element.GetValue(OffscreenPageLimitProperty);
        public static void SetOffscreenPageLimit(BindableObject element, int value) => element.SetValue(OffscreenPageLimitProperty, value);
        public static bool GetIsSwipePagingEnabled(BindableObject element) => (bool)element.GetValue(IsSwipePagingEnabledProperty);
        public static void SetIsSwipePagingEnabled(BindableObject element, bool value) => element.SetValue(IsSwipePagingEnabledProperty, value);
        public static IPlatformElementConfiguration<Android, FormsElement.TabbedPage> SetToolbarPlacement(this IPlatformElementConfiguration<Android, FormsElement.TabbedPage> config, ToolbarPlacement value)
        { SetToolbarPlacement(config.Element, value); return config; }
        public static IPlatformElementConfiguration<Android, FormsElement.TabbedPage> SetIsSwipePagingEnabled(this IPlatformElementConfiguration<Android, FormsElement.TabbedPage> config, bool value)
        { SetIsSwipePagingEnabled(config.Element, value); return config; }
        public static IPlatformElementConfiguration<Android, FormsElement.TabbedPage> SetOffscreenPageLimit(this IPlatformElementConfiguration<Android, FormsElement.TabbedPage> config, int value)
        { SetOffscreenPageLimit(config.Element, value); return config; }
    }
}

namespace Microsoft.Maui.Controls
{
    /// <summary>A value per platform (XAML &lt;OnPlatform&gt;): the stand-in device is Android (DeviceInfo.Platform).</summary>
    [ContentProperty(nameof(Platforms))]
    public class OnPlatform<T>
    {
        public IList<On> Platforms { get; } = new List<On>();
        public T Default { get; set; }
        public T Android { set => Platforms.Add(new On { Platform = ["Android"], Value = value }); }
        public T iOS { set => Platforms.Add(new On { Platform = ["iOS"], Value = value }); }
        /// <summary>The value for the current platform, else Default.</summary>
        public T Value => Platforms.FirstOrDefault(o => o.Platform?.Contains(Devices.DeviceInfo.Platform.ToString()) == true) is { } on ? (T)TypeConversion.Convert(on.Value, typeof(T)) : Default;
        public static implicit operator T(OnPlatform<T> onPlatform) => onPlatform.Value;
    }

    [ContentProperty(nameof(Value))]
    public class On
    {
        public IList<string> Platform { get; set; }
        public object Value { get; set; }
    }
}
