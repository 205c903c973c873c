using FFImageLoading.Maui;
using Lorvevo.AppSettings;
using Lorvevo.Effects;
using Lorvevo.Logger;
using Lorvevo.Mobile.Utils;
using Lorvevo.Models;
using Lorvevo.Sync.Models;
using Lorvevo.Utilities;
using Lorvevo.ViewModels;
using Lorvevo.Views.CustomViews;
using Lorvevo.ViewModels.Transactional;
using Lorvevo.Views.Transactional;
using Lorvevo.ViewModels.NonTransactional;
using Lorvevo.Views;
using Lorvevo.Views.NonTransactional;
using Mopups.Hosting;
using PanCardView;
using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Controls.Compatibility;
using Microsoft.Maui.Controls.Internals;

namespace Lorvevo.Mobile
{
    public static class MauiProgram
    {
        public static Microsoft.Maui.Hosting.MauiApp App { get; private set; }
        public static IServiceProvider Services => App.Services;

        static void ConfigureHandlers()
        {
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
            Action<Microsoft.Maui.Handlers.ILabelHandler, Microsoft.Maui.ILabel> action = (handler, label) =>
            {
                var platformView = handler.PlatformView as AndroidX.AppCompat.Widget.AppCompatTextView;
                var element = label as Microsoft.Maui.Controls.Label;
                if (element != null && platformView.Ellipsize == Android.Text.TextUtils.TruncateAt.End)
                {
                    platformView.SetMaxLines(element.MaxLines);
                }
            };

            LabelHandler.Mapper.AppendToMapping(nameof(Label.LineBreakMode), action);
            LabelHandler.Mapper.AppendToMapping(nameof(Label.MaxLines), action);
        }

        static void AddTappableGridHandler()
        {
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
