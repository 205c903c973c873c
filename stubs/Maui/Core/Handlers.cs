// Stand-in for Microsoft.Maui.Handlers (handlers and property mappers): nothing is rendered; a platform layer
// (the Android stand-in) may give views a handler, and mapper actions run when a mapped property changes.
namespace Microsoft.Maui
{
    public interface IPropertyMapper
    {
        IEnumerable<string> GetKeys();
        void UpdateProperties(Handlers.IElementHandler handler, IElement view);
        void UpdateProperty(Handlers.IElementHandler handler, IElement view, string key);
    }

    public interface IPropertyMapper<out TVirtualView, out TViewHandler> : IPropertyMapper where TVirtualView : IElement where TViewHandler : Handlers.IElementHandler
    {
        void AppendToMapping(string key, Action<TViewHandler, TVirtualView> method);
        void PrependToMapping(string key, Action<TViewHandler, TVirtualView> method);
        void ModifyMapping(string key, Action<TViewHandler, TVirtualView, Action<Handlers.IElementHandler, IElement>> method);
    }

    public class PropertyMapper<TVirtualView, TViewHandler> : IPropertyMapper<TVirtualView, TViewHandler>
        where TVirtualView : IElement where TViewHandler : Handlers.IElementHandler
    {
        readonly Dictionary<string, Action<Handlers.IElementHandler, IElement>> _map = new();
        readonly IPropertyMapper[] _chained;
        public PropertyMapper(params IPropertyMapper[] chained) => _chained = chained ?? [];
        public Action<TViewHandler, TVirtualView> this[string key] { set => _map[key] = (h, v) => value((TViewHandler)h, (TVirtualView)v); }
        /// <summary>
        /// Only this mapper's own entries are searched, so appending, prepending or modifying a key
        /// that only a chained mapper maps replaces the chained action instead of wrapping it,
        /// unlike MAUI, where the lookup falls back to the chained mappers.
        /// </summary>
        Action<Handlers.IElementHandler, IElement> Get(string key) => _map.TryGetValue(key, out var a) ? a : null;
        public void AppendToMapping(string key, Action<TViewHandler, TVirtualView> method)
        {
            var prev = Get(key);
            _map[key] = (h, v) => { prev?.Invoke(h, v); if (h is TViewHandler th && v is TVirtualView tv) method(th, tv); };
        }
        public void PrependToMapping(string key, Action<TViewHandler, TVirtualView> method)
        {
            var prev = Get(key);
            _map[key] = (h, v) => { if (h is TViewHandler th && v is TVirtualView tv) method(th, tv); prev?.Invoke(h, v); };
        }
        public void ModifyMapping(string key, Action<TViewHandler, TVirtualView, Action<Handlers.IElementHandler, IElement>> method)
        {
            var prev = Get(key) ?? ((_, _) => { });
            _map[key] = (h, v) => { if (h is TViewHandler th && v is TVirtualView tv) method(th, tv, prev); else prev(h, v); };
        }
        public IEnumerable<string> GetKeys() => _map.Keys.Concat(_chained.SelectMany(c => c.GetKeys())).Distinct();
        public void UpdateProperties(Handlers.IElementHandler handler, IElement view) { foreach (var k in GetKeys().ToList()) UpdateProperty(handler, view, k); }
        public void UpdateProperty(Handlers.IElementHandler handler, IElement view, string key)
        {
            if (_map.TryGetValue(key, out var a)) a(handler, view);
            else foreach (var c in _chained) c.UpdateProperty(handler, view, key);
        }
    }
}

namespace Microsoft.Maui.Handlers
{
    public interface IElementHandler
    {
        object PlatformView { get; }
        IElement VirtualView { get; }
        IMauiContext MauiContext { get; }
        void SetMauiContext(IMauiContext mauiContext);
        void SetVirtualView(IElement view);
        void UpdateValue(string property);
        void DisconnectHandler();
    }
    public interface IViewHandler : IElementHandler { }
    public interface ILabelHandler : IViewHandler { new ILabel VirtualView { get; } }
    public interface IButtonHandler : IViewHandler { new IButton VirtualView { get; } }
    public interface ILayoutHandler : IViewHandler { new ILayout VirtualView { get; } }
    public interface IImageHandler : IViewHandler { new IImage VirtualView { get; } }
    public interface IEntryHandler : IViewHandler { new IEntry VirtualView { get; } }

    /// <summary>Base of the handlers: holds the platform object a platform layer gives it and runs its mapper.</summary>
    public abstract class ElementHandler : IElementHandler
    {
        readonly IPropertyMapper _mapper;
        protected ElementHandler(IPropertyMapper mapper) => _mapper = mapper;
        public object PlatformView { get; set; }
        public IElement VirtualView { get; private set; }
        public IMauiContext MauiContext { get; private set; }
        public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
        /// <summary>
        /// Unlike MAUI, this stub neither creates a platform view nor sets the view's Handler to
        /// this handler; it only stores the view and runs every mapped property.
        /// </summary>
        public virtual void SetVirtualView(IElement view) { VirtualView = view; _mapper?.UpdateProperties(this, view); }
        public virtual void UpdateValue(string property) { if (VirtualView != null) _mapper?.UpdateProperty(this, VirtualView, property); }
        /// <summary>
        /// Unlike MAUI, disconnecting keeps PlatformView and the view's Handler as they were and
        /// only drops the virtual view.
        /// </summary>
        public virtual void DisconnectHandler() { VirtualView = null; }
    }

    public class ViewHandler : ElementHandler, IViewHandler
    {
        public static IPropertyMapper<IView, IViewHandler> ViewMapper = new PropertyMapper<IView, IViewHandler>();
        public ViewHandler(IPropertyMapper mapper = null) : base(mapper ?? ViewMapper) { }
    }

    public class LabelHandler : ViewHandler, ILabelHandler
    {
        public static IPropertyMapper<ILabel, ILabelHandler> Mapper = new PropertyMapper<ILabel, ILabelHandler>(ViewMapper);
        public LabelHandler() : base(Mapper) { }
        ILabel ILabelHandler.VirtualView => (ILabel)VirtualView;
    }

    public class ButtonHandler : ViewHandler, IButtonHandler
    {
        public static IPropertyMapper<IButton, IButtonHandler> Mapper = new PropertyMapper<IButton, IButtonHandler>(ViewMapper);
        public ButtonHandler() : base(Mapper) { }
        IButton IButtonHandler.VirtualView => (IButton)VirtualView;
    }

    public class LayoutHandler : ViewHandler, ILayoutHandler
    {
        public static IPropertyMapper<ILayout, ILayoutHandler> Mapper = new PropertyMapper<ILayout, ILayoutHandler>(ViewMapper);
        public LayoutHandler() : base(Mapper) { }
        ILayout ILayoutHandler.VirtualView => (ILayout)VirtualView;
    }

    public class ImageHandler : ViewHandler, IImageHandler
    {
        public static IPropertyMapper<IImage, IImageHandler> Mapper = new PropertyMapper<IImage, IImageHandler>(ViewMapper);
        public ImageHandler() : base(Mapper) { }
        IImage IImageHandler.VirtualView => (IImage)VirtualView;
    }

    public class EntryHandler : ViewHandler, IEntryHandler
    {
        public static IPropertyMapper<IEntry, IEntryHandler> Mapper = new PropertyMapper<IEntry, IEntryHandler>(ViewMapper);
        public EntryHandler() : base(Mapper) { }
        IEntry IEntryHandler.VirtualView => (IEntry)VirtualView;
    }
}
