/*
 * Builds the Android MAUI application. It registers the app class, third-party plugins, font
 * aliases, compatibility renderers, platform effects and Android service singletons, then patches
 * global handler mappers before building. The built app is kept in a static property so code
 * outside dependency injection can resolve services through Services.
 */
using FFImageLoading.Maui;
using Lorvevo.Effects;
using Lorvevo.Logger;
using Lorvevo.Models;
using Lorvevo.ViewModels;
using Lorvevo.Views.CustomViews;
using Lorvevo.Views;
using Mopups.Hosting;
using PanCardView;
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Controls.Compatibility;
using Microsoft.Maui.Controls.Internals;
using Lorvevo.Services;
using Lorvevo.Maui.Droid.Services;
using Lorvevo.Maui.Droid.Renderer;

namespace Lorvevo.Mobile
{
    public static class MauiProgram
    {
        /// <summary>
        /// Null until CreateMauiApp runs. Services dereferences it, so reading Services before then
        /// throws NullReferenceException.
        /// </summary>
        public static Microsoft.Maui.Hosting.MauiApp App { get; private set; }
        public static IServiceProvider Services => App.Services;

        public static Microsoft.Maui.Hosting.MauiApp CreateMauiApp()
        {
            var builder = Microsoft.Maui.Hosting.MauiApp.CreateBuilder();
            builder
                .UseMauiApp<Lorvevo.App>()
                .UseMauiCommunityToolkit()
                .ConfigureMopups()
                .UseFFImageLoading()
                .UseCardsView()
                .ConfigureFonts(fonts =>
                {
                    // The second argument is the alias that FontFamily refers to, so renaming it
                    // breaks any style that uses the old name.
                    fonts.AddFont("BeVietnam-Regular.ttf", "BeVietnam-Regular");
                    fonts.AddFont("BeVietnam-Medium.ttf", "BeVietnam-Medium");
                    fonts.AddFont("BeVietnam-SemiBold.ttf", "BeVietnam-SemiBold");
                    fonts.AddFont("BeVietnam-Bold.ttf", "BeVietnam-Bold");
                    fonts.AddFont("BeVietnam-ExtraBold.ttf", "BeVietnam-ExtraBold");
                    fonts.AddFont("BeVietnam-Thin.ttf", "BeVietnam-Thin");
                })
                .ConfigureMauiHandlers(handlers =>
                {
                    // Each pair maps a shared control type to its Android compatibility renderer.
                    // Switch is routed to a custom renderer too.
                    handlers.AddCompatibilityRenderer<CustomVideoPlayer, VideoPlayerRenderer>();
                    handlers.AddCompatibilityRenderer<TransfersListView, TransfersListViewRenderer>();
                    handlers.AddCompatibilityRenderer<GalleryListView, GalleryListViewRenderer>();
                    handlers.AddCompatibilityRenderer<AlbumListView, AlbumListViewRenderer>();
                    handlers.AddCompatibilityRenderer<Switch, SwitchCustomRenderer>();
                    handlers.AddCompatibilityRenderer<ThinProgressBar, ThinProgressBarRenderer>();
                    handlers.AddCompatibilityRenderer<BorderlessEntry, BorderlessEntryRenderer>();
                })
                .ConfigureEffects(effects =>
                {
                    // Binds each cross-platform effect type to the Android PlatformEffect that
                    // runs when an element adds that effect.
                    effects.Add<Lorvevo.Effects.UnderlineEffect, Lorvevo.Maui.Droid.Effects.UnderlineEffect>();
                    effects.Add<Lorvevo.Effects.RoundedCornersEffect, Lorvevo.Maui.Droid.Effects.RoundedCornersEffect>();
                });

            // Registered as singletons, so every resolver in the app shares one instance of each.
            builder.Services.AddSingleton<IToaster, Toaster_droid>();
            builder.Services.AddSingleton<IMediaReader, MediaReader_droid>();
            builder.Services.AddSingleton<INotificationManager, NotificationManager_droid>();
            builder.Services.AddSingleton<IStatusBarChanger, StatusBarChanger>();
            builder.Services.AddSingleton<IChromecastService, ChromecastService>();
            builder.Services.AddSingleton<IPermissionsManager, PermissionsManager>();
            builder.Services.AddSingleton<IRemoteConfigService, RemoteConfigService>();

            // Mapper changes are static and affect handlers created afterwards, so they are made
            // before Build and before any page exists.
            ConfigureHandlers();

            App = builder.Build();
            return App;
        }

        static void ConfigureHandlers()
        {
            // Runs after the default button mapping. Clearing StateListAnimator removes the
            // state-driven elevation animation, and lowering both the TextView and View minimum
            // widths to 5 pixels lets buttons shrink to fit their content.
            ButtonHandler.Mapper.AppendToMapping("CustomButtons", (handler, view) =>
            {
                (handler.PlatformView as Android.Views.View).StateListAnimator = null;
                (handler.PlatformView as Android.Widget.TextView).SetMinWidth(5);
                (handler.PlatformView as Android.Views.View).SetMinimumWidth(5);
            });

            AllowMultiLineTruncation();

            AddTappableGridHandler();
        }

        static void AllowMultiLineTruncation()
        {
            // Only labels whose native ellipsize is End, which is what tail truncation maps to,
            // get MaxLines applied. For example, TailTruncation with MaxLines 3 shows three lines
            // ending in an ellipsis.
            Action<Microsoft.Maui.Handlers.ILabelHandler, Microsoft.Maui.ILabel> action = (handler, label) =>
            {
                var platformView = handler.PlatformView as AndroidX.AppCompat.Widget.AppCompatTextView;
                var element = label as Microsoft.Maui.Controls.Label;
                if (element != null && platformView.Ellipsize == Android.Text.TextUtils.TruncateAt.End)
                {
                    platformView.SetMaxLines(element.MaxLines);
                }
            };

            // Attached to both properties so the result is correct whichever of LineBreakMode or
            // MaxLines is mapped last.
            LabelHandler.Mapper.AppendToMapping(nameof(Label.LineBreakMode), action);
            LabelHandler.Mapper.AppendToMapping(nameof(Label.MaxLines), action);
        }

        static void AddTappableGridHandler()
        {
            // Appended under its own key, so it runs when the handler maps all properties. Views
            // that are not a TappableGrid are left untouched. For a TappableGrid, each native
            // Click calls Tap and each LongClick calls LongPress.
            LayoutHandler.Mapper.AppendToMapping("TappableGrid", (handler, view) =>
            {
                // Handle both tap and long press gestures on a grid from .net MAUI
                if (view is TappableGrid tg)
                {
                    (handler.PlatformView as Android.Views.View).LongClick += (o, s) => { tg.LongPress(); };
                    (handler.PlatformView as Android.Views.View).Click += (o, s) => { tg.Tap(); };
                }
            });
        }
    }
}
