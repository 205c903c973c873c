// Stand-in for Microsoft.Maui.Hosting (MauiApp, MauiAppBuilder with a real service container, fonts, handlers,
// effects, lifecycle events) and Microsoft.Maui.Controls.Hosting.UseMauiApp. Registrations are kept for a platform layer.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.LifecycleEvents;

namespace Microsoft.Maui.Hosting
{
    public sealed class MauiApp : IDisposable, IAsyncDisposable
    {
        readonly ServiceProvider _services;
        internal MauiApp(ServiceProvider services) => _services = services;
        public IServiceProvider Services => _services;
        /// <summary>
        /// The useDefaults argument is ignored here, and the builder starts with only the font,
        /// handler, effect, lifecycle and logging registrations below; in MAUI, true also registers
        /// the default handlers, fonts and other platform services.
        /// </summary>
        public static MauiAppBuilder CreateBuilder(bool useDefaults = true) => new();
        public void Dispose() => _services.Dispose();
        public ValueTask DisposeAsync() => _services.DisposeAsync();
    }

    public sealed class MauiAppBuilder
    {
        readonly List<Action<IServiceProvider>> _onBuilt = new();
        internal MauiAppBuilder()
        {
            Services.AddSingleton<IFontCollection>(Fonts);
            Services.AddSingleton<IMauiHandlersCollection>(Handlers);
            Services.AddSingleton<IEffectsBuilder>(Effects);
            Services.AddSingleton<ILifecycleEventService>(Lifecycle);
            Services.AddLogging(l => Logging = l);
        }
        public ILoggingBuilder Logging { get; private set; }
        public IServiceCollection Services { get; } = new ServiceCollection();
        internal FontCollection Fonts { get; } = new();
        internal MauiHandlersCollection Handlers { get; } = new();
        internal EffectsBuilder Effects { get; } = new();
        internal LifecycleEventService Lifecycle { get; } = new();
        internal void OnBuilt(Action<IServiceProvider> action) => _onBuilt.Add(action);

        public MauiApp Build()
        {
            var sp = Services.BuildServiceProvider();
            foreach (var a in _onBuilt) a(sp);
            return new MauiApp(sp);
        }
    }

    public record FontDescriptor(string Filename, string Alias, System.Reflection.Assembly Assembly);
    public interface IFontCollection : IList<FontDescriptor> { }
    sealed class FontCollection : List<FontDescriptor>, IFontCollection { }

    /// <summary>View type → handler (or compatibility renderer) type, as registered by the app.</summary>
    public interface IMauiHandlersCollection { IDictionary<Type, Type> Handlers { get; } }
    sealed class MauiHandlersCollection : IMauiHandlersCollection { public IDictionary<Type, Type> Handlers { get; } = new Dictionary<Type, Type>(); }

    /// <summary>Routing effect type → platform effect type, as registered by the app.</summary>
    public interface IEffectsBuilder
    {
        IDictionary<Type, Type> Effects { get; }
        IEffectsBuilder Add(Type TEffect, Type TPlatformEffect);
        IEffectsBuilder Add<TEffect, TPlatformEffect>() where TEffect : Controls.RoutingEffect where TPlatformEffect : Controls.Effect;
    }
    sealed class EffectsBuilder : IEffectsBuilder
    {
        public IDictionary<Type, Type> Effects { get; } = new Dictionary<Type, Type>();
        public IEffectsBuilder Add(Type TEffect, Type TPlatformEffect) { Effects[TEffect] = TPlatformEffect; return this; }
        public IEffectsBuilder Add<TEffect, TPlatformEffect>() where TEffect : Controls.RoutingEffect where TPlatformEffect : Controls.Effect => Add(typeof(TEffect), typeof(TPlatformEffect));
    }

    public static class HostingExtensions
    {
        public static MauiAppBuilder ConfigureFonts(this MauiAppBuilder builder, Action<IFontCollection> configureDelegate) { configureDelegate?.Invoke(builder.Fonts); return builder; }
        public static IFontCollection AddFont(this IFontCollection fontCollection, string filename, string alias = null) { fontCollection.Add(new FontDescriptor(filename, alias, null)); return fontCollection; }
        public static MauiAppBuilder ConfigureMauiHandlers(this MauiAppBuilder builder, Action<IMauiHandlersCollection> configureDelegate) { configureDelegate?.Invoke(builder.Handlers); return builder; }
        public static IMauiHandlersCollection AddHandler(this IMauiHandlersCollection handlers, Type viewType, Type handlerType) { handlers.Handlers[viewType] = handlerType; return handlers; }
        public static IMauiHandlersCollection AddHandler<TType, TTypeRender>(this IMauiHandlersCollection handlers) => handlers.AddHandler(typeof(TType), typeof(TTypeRender));
        public static IMauiHandlersCollection AddCompatibilityRenderer(this IMauiHandlersCollection handlers, Type controlType, Type rendererType) => handlers.AddHandler(controlType, rendererType);
        public static IMauiHandlersCollection AddCompatibilityRenderer<TControlType, TRenderer>(this IMauiHandlersCollection handlers) => handlers.AddHandler(typeof(TControlType), typeof(TRenderer));
        public static MauiAppBuilder ConfigureEffects(this MauiAppBuilder builder, Action<IEffectsBuilder> configureDelegate) { configureDelegate?.Invoke(builder.Effects); return builder; }
        public static MauiAppBuilder ConfigureLifecycleEvents(this MauiAppBuilder builder, Action<ILifecycleBuilder> configureDelegate) { configureDelegate?.Invoke(builder.Lifecycle); return builder; }
    }
}

namespace Microsoft.Maui.LifecycleEvents
{
    public interface ILifecycleBuilder { void AddEvent<TDelegate>(string eventName, TDelegate action) where TDelegate : Delegate; }

    public interface ILifecycleEventService
    {
        IEnumerable<TDelegate> GetEventDelegates<TDelegate>(string eventName) where TDelegate : Delegate;
        bool ContainsEvent(string eventName);
    }

    sealed class LifecycleEventService : ILifecycleBuilder, ILifecycleEventService
    {
        readonly Dictionary<string, List<Delegate>> _events = new();
        public void AddEvent<TDelegate>(string eventName, TDelegate action) where TDelegate : Delegate
        {
            if (!_events.TryGetValue(eventName, out var l)) _events[eventName] = l = new();
            l.Add(action);
        }
        public IEnumerable<TDelegate> GetEventDelegates<TDelegate>(string eventName) where TDelegate : Delegate => _events.TryGetValue(eventName, out var l) ? l.OfType<TDelegate>() : [];
        public bool ContainsEvent(string eventName) => _events.ContainsKey(eventName);
    }

    public static class LifecycleEventServiceExtensions
    {
        public static void InvokeEvents<TDelegate>(this ILifecycleEventService service, string eventName, Action<TDelegate> action) where TDelegate : Delegate
        { foreach (var d in service.GetEventDelegates<TDelegate>(eventName)) action(d); }
    }
}

namespace Microsoft.Maui.Controls.Hosting
{
    using Microsoft.Maui.Hosting;

    public static class AppHostBuilderExtensions
    {
        /// <summary>Registers the application type: resolved once, as IApplication and Application.</summary>
        public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder) where TApp : class, IApplication
        {
            builder.Services.AddSingleton<TApp>();
            builder.Services.AddSingleton<IApplication>(sp => sp.GetRequiredService<TApp>());
            builder.Services.AddSingleton(sp => sp.GetRequiredService<TApp>() as Application);
            return builder;
        }

        public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder, Func<IServiceProvider, TApp> implementationFactory) where TApp : class, IApplication
        {
            builder.Services.AddSingleton(implementationFactory);
            builder.Services.AddSingleton<IApplication>(sp => sp.GetRequiredService<TApp>());
            builder.Services.AddSingleton(sp => sp.GetRequiredService<TApp>() as Application);
            return builder;
        }
    }
}
