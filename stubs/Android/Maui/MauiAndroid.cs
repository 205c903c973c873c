// Stands in for the Android-typed parts of .NET MAUI: MauiApplication, MauiAppCompatActivity, Platform.CurrentActivity,
// the compatibility renderers (native Android views for MAUI elements) and PlatformEffect, on top of the MAUI stand-in.
using System;
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Microsoft.Maui.Controls.Platform;
using Microsoft.Maui.Hosting;
using AView = Android.Views.View;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Application
    {
        protected MauiApplication(IntPtr handle, Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership) { }

        public static MauiApplication Current { get; private set; }
        public IServiceProvider Services { get; private set; }
        public MauiApp MauiApp { get; private set; }
        public IApplication Application { get; private set; }

        protected abstract MauiApp CreateMauiApp();

        // As on a phone: the MAUI app is built, then its Application is created (the app's constructor runs here)
        public override void OnCreate()
        {
            Current = this;
            MauiApp = CreateMauiApp();
            Services = MauiApp.Services;
            Application = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<IApplication>(Services);
            // Renderers, handlers and effects are attached here when an element enters the
            // application's tree, whereas MAUI creates them when an element's native view is built
            // for display.
            if (Application is Controls.Element root && Services.GetService(typeof(IMauiHandlersCollection)) is IMauiHandlersCollection handlers)
                root.DescendantAdded += (s, e) => Controls.Handlers.Compatibility.CompatibilityRenderers.Attach(e.Element, handlers.Handlers,
                    (Services.GetService(typeof(IEffectsBuilder)) as IEffectsBuilder)?.Effects);
            base.OnCreate();
        }
    }

    public class MauiAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        public MauiAppCompatActivity() { }

        static Controls.Application App => MauiApplication.Current?.Application as Controls.Application;

        // The window is created from the app's main page when the activity is (Application.OnStart once)
        protected internal override void OnCreate(Bundle savedInstanceState)
        {
            ApplicationModel.Platform.Init(this, savedInstanceState);
            base.OnCreate(savedInstanceState);
            App?.SetPlatformAppTheme(ThemeOf(Resources.Configuration));
            // No native content view is set here, whereas MAUI's activity builds the window's
            // native views and makes them its content.
            App?.SendStart();
        }

        // the device's dark mode is the app's platform theme (AppThemeBinding, RequestedThemeChanged)
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            App?.SetPlatformAppTheme(ThemeOf(newConfig));
        }

        static ApplicationModel.AppTheme ThemeOf(Android.Content.Res.Configuration configuration) =>
            (configuration.UiMode & Android.Content.Res.UiMode.NightMask) == Android.Content.Res.UiMode.NightYes ? ApplicationModel.AppTheme.Dark : ApplicationModel.AppTheme.Light;

        protected internal override void OnStop()
        {
            base.OnStop();
            App?.SendSleep();
        }

        protected internal override void OnRestart()
        {
            base.OnRestart();
            App?.SendResume();
        }

        // Popups first, then modal pages, then the page: the activity finishes when nothing handled it
        public override void OnBackPressed()
        {
            if (App?.SendBackButtonPressed() != true)
                base.OnBackPressed();
        }

        protected internal override void OnResume()
        {
            ApplicationModel.Platform.CurrentActivity = this;
            ApplicationModel.Platform.ReadPermissions();
            base.OnResume();
        }

        protected internal override void OnDestroy()
        {
            if (ApplicationModel.Platform.CurrentActivity == this) ApplicationModel.Platform.CurrentActivity = null;
            base.OnDestroy();
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; internal set; }
        public static Context AppContext => Application.Context;

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
            ReadPermissions();
        }

        // Essentials' permissions on Android are the app's runtime grants (read again when an activity resumes)
        internal static void ReadPermissions()
        {
            foreach (var (type, permission) in new[] { (typeof(Permissions.ContactsRead), "android.permission.READ_CONTACTS"),
                (typeof(Permissions.ContactsWrite), "android.permission.WRITE_CONTACTS"), (typeof(Permissions.PostNotifications), Android.Manifest.Permission.PostNotifications) })
                Permissions.Statuses[type] = Android.StandIn.Device.Granted(permission) ? PermissionStatus.Granted : PermissionStatus.Denied;
        }
        /// <summary>
        /// Empty here, whereas MAUI registers activity lifecycle callbacks that track the current
        /// activity; this stub sets CurrentActivity from MauiAppCompatActivity instead.
        /// </summary>
        public static void Init(Application application) { }
        /// <summary>
        /// Empty here, whereas MAUI completes the pending permission requests with the grant
        /// results.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }
}

namespace Microsoft.Maui.Controls.Platform
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    /// <summary>An effect on an Android view: Control is the element's native view, Container its renderer.</summary>
    public abstract class PlatformEffect : Effect
    {
        public AView Control { get; set; }
        public ViewGroup Container { get; set; }

        /// <summary>Attaches the effect to an element and its native view (what MAUI's platform layer does).</summary>
        public void Attach(Element element, AView control, ViewGroup container = null)
        {
            SetElement(element);
            Control = control;
            Container = container;
            SendAttached();
        }

        public override void SendOnElementPropertyChanged(PropertyChangedEventArgs args) => OnElementPropertyChanged(args);
        protected virtual void OnElementPropertyChanged(PropertyChangedEventArgs args) { }
    }
}

namespace Microsoft.Maui.Controls.Platform.Compatibility
{
    public interface IShellContext { }
}

namespace Microsoft.Maui.Controls.Handlers.Compatibility
{
    /// <summary>MAUI's platform layer for the compatibility renderers: an element that enters the app's tree (a page shown, a view
    /// added to a shown page) gets the renderer registered for its type (or a base type), bound once with SetElement; else the
    /// native view of its handler (buttons, labels, layouts, images carrying an effect), whose mapper runs. Then each of its
    /// routing effects registered with ConfigureEffects gets its platform effect, attached to that native view.</summary>
    static class CompatibilityRenderers
    {
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Element, object> Attached = new();
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Effect, PlatformEffect> Resolved = new();

        public static void Attach(Element element, System.Collections.Generic.IDictionary<Type, Type> registered, System.Collections.Generic.IDictionary<Type, Type> effects = null)
        {
            if (element is VisualElement view)
            {
                if (!Attached.TryGetValue(view, out var renderer) && RendererFor(view.GetType(), registered) is { } type)
                {
                    try
                    {
                        renderer = Activator.CreateInstance(type, ApplicationModel.Platform.CurrentActivity ?? Android.App.Application.Context);
                        Attached.Add(view, renderer);
                        type.GetMethod("SetElement").Invoke(renderer, new object[] { view });
                    }
                    catch (Exception e)
                    {
                        Android.Util.Log.Error("MauiRenderer", type.Name + ": " + (e.InnerException ?? e).Message);
                    }
                }
                if (renderer == null && view.Handler == null) view.Handler = HandlerFor(view, effects);
                if (effects != null) AttachEffects(view, effects, renderer);
            }
            foreach (var child in System.Linq.Enumerable.ToList(element.LogicalChildren))
                Attach(child, registered, effects);
        }

        static Microsoft.Maui.Handlers.IElementHandler HandlerFor(VisualElement view, System.Collections.Generic.IDictionary<Type, Type> effects)
        {
            Context context = ApplicationModel.Platform.CurrentActivity ?? Android.App.Application.Context;
            // Only buttons, labels, layouts, and images or cached images carrying a registered
            // effect get a handler, and a label honours only tail truncation; every other element
            // is left without one, whereas MAUI gives every view its handler.
            return view switch
            {
                Button => new Microsoft.Maui.Handlers.ButtonHandler { PlatformView = new AndroidX.AppCompat.Widget.AppCompatButton(context) },
                Label label => new Microsoft.Maui.Handlers.LabelHandler { PlatformView = label.LineBreakMode == LineBreakMode.TailTruncation
                    ? new AndroidX.AppCompat.Widget.AppCompatTextView(context) { Ellipsize = Android.Text.TextUtils.TruncateAt.End } : new AndroidX.AppCompat.Widget.AppCompatTextView(context) },
                Layout => new Microsoft.Maui.Handlers.LayoutHandler { PlatformView = new Android.Widget.FrameLayout(context) },
                Image or FFImageLoading.Maui.CachedImage when effects != null && System.Linq.Enumerable.Any(view.Effects, e => effects.ContainsKey(e.GetType())) =>
                    new Microsoft.Maui.Handlers.ViewHandler { PlatformView = new Android.Widget.ImageView(context) },
                _ => null,
            };
        }

        static void AttachEffects(VisualElement view, System.Collections.Generic.IDictionary<Type, Type> effects, object renderer)
        {
            foreach (var effect in System.Linq.Enumerable.ToList(view.Effects))
            {
                if (!effects.TryGetValue(effect.GetType(), out var type) || Resolved.TryGetValue(effect, out _)) continue;
                try
                {
                    var platform = (PlatformEffect)Activator.CreateInstance(type);
                    Resolved.Add(effect, platform);
                    var control = renderer?.GetType().GetProperty("Control")?.GetValue(renderer) as AView ?? view.Handler?.PlatformView as AView;
                    platform.Attach(view, control, renderer as ViewGroup);
                    // Effects are never detached here: removing the effect or the view neither
                    // calls OnDetached nor unhooks this handler, whereas MAUI detaches an effect
                    // when it is removed.
                    view.PropertyChanged += (s, e) => platform.SendOnElementPropertyChanged(e);
                }
                catch (Exception e)
                {
                    Android.Util.Log.Error("MauiEffect", type.Name + ": " + (e.InnerException ?? e).Message);
                }
            }
        }

        static Type RendererFor(Type type, System.Collections.Generic.IDictionary<Type, Type> registered)
        {
            for (; type != null; type = type.BaseType)
                if (registered.TryGetValue(type, out var renderer) && IsRenderer(renderer)) return renderer;
            return null;
        }

        static bool IsRenderer(Type type)
        {
            for (; type != null; type = type.BaseType)
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(VisualElementRenderer<>)) return true;
            return false;
        }
    }

    /// <summary>A renderer: an Android view group showing a MAUI element through its native Control.</summary>
    public abstract class VisualElementRenderer<TElement> : Android.Widget.FrameLayout where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }

        /// <summary>Binds the renderer to an element (MAUI's platform layer does this): OnElementChanged, then property changes.</summary>
        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= ElementPropertyChanged;
            Element = element;
            if (element != null) element.PropertyChanged += ElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        void ElementPropertyChanged(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            if (ChildCount > 0) GetChildAt(0).Layout(0, 0, r - l, b - t);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null) Element.PropertyChanged -= ElementPropertyChanged;
            base.Dispose(disposing);
        }
    }

    public abstract class ViewRenderer<TView, TPlatformView> : VisualElementRenderer<TView> where TView : View where TPlatformView : AView
    {
        protected ViewRenderer(Context context) : base(context) { }

        public TPlatformView Control { get; private set; }

        protected void SetNativeControl(TPlatformView control)
        {
            if (Control != null) RemoveView(Control);
            Control = control;
            if (control != null) AddView(control);
        }
    }

    public class ViewRenderer : ViewRenderer<View, AView>
    {
        public ViewRenderer(Context context) : base(context) { }
    }

    public class ListViewRenderer : ViewRenderer<ListView, Android.Widget.ListView>
    {
        public ListViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            // The native list gets no adapter, so it shows no rows, whereas MAUI's renderer fills
            // it from the element's items.
            if (e.NewElement != null && Control == null) SetNativeControl(new Android.Widget.ListView(Context));
            base.OnElementChanged(e);
        }
    }
}

namespace Microsoft.Maui.Controls.Compatibility.Platform.Android
{
    using Microsoft.Maui.Controls.Handlers.Compatibility;

    public class ProgressBarRenderer : ViewRenderer<ProgressBar, global::Android.Widget.ProgressBar>
    {
        public ProgressBarRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<ProgressBar> e)
        {
            if (e.NewElement != null && Control == null) SetNativeControl(new global::Android.Widget.ProgressBar(Context) { Max = 10000 });
            if (e.NewElement != null) Control.Progress = (int)(e.NewElement.Progress * 10000);
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ProgressBar.ProgressProperty.PropertyName && Control != null) Control.Progress = (int)(Element.Progress * 10000);
            base.OnElementPropertyChanged(sender, e);
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, global::Android.Widget.EditText>
    {
        public EntryRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            // Text flows only from the Entry to the EditText; typing in the native view does not
            // update Entry.Text, whereas MAUI's renderer writes edits back to the element.
            if (e.NewElement != null && Control == null) SetNativeControl(new global::Android.Widget.EditText(Context));
            if (e.NewElement != null) Control.Text = e.NewElement.Text ?? "";
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Entry.TextProperty.PropertyName && Control != null) Control.Text = Element.Text ?? "";
            base.OnElementPropertyChanged(sender, e);
        }
    }
}

namespace Microsoft.Maui.Controls.Compatibility.Platform.Android.AppCompat
{
    using AndroidX.AppCompat.Widget;
    using Microsoft.Maui.Controls.Handlers.Compatibility;

    public class SwitchRenderer : ViewRenderer<Switch, SwitchCompat>
    {
        public SwitchRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Switch> e)
        {
            if (e.NewElement != null && Control == null)
            {
                var control = new SwitchCompat(Context);
                control.CheckedChange += (s, a) => { if (Element != null) Element.IsToggled = a.IsChecked; };
                SetNativeControl(control);
            }
            if (e.NewElement != null) Control.Checked = e.NewElement.IsToggled;
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == Switch.IsToggledProperty.PropertyName && Control != null) Control.Checked = Element.IsToggled;
            base.OnElementPropertyChanged(sender, e);
        }
    }
}
