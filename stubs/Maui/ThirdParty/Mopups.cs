// Stand-in for Mopups (popup pages over the current page): the popup stack with PushAsync/PopAsync/PopAllAsync,
// Appearing/Disappearing of popups, back button pops the top popup first; animation types are accepted and ignored.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;
using Mopups.Animations;
using Mopups.Pages;

namespace Mopups.Enums
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }
}

namespace Mopups.Animations
{
    using Mopups.Enums;

    public interface IPopupAnimation
    {
        void Preparing(View content, PopupPage page);
        void Disposing(View content, PopupPage page);
        Task Appearing(View content, PopupPage page);
        Task Disappearing(View content, PopupPage page);
    }

    public abstract class BaseAnimation : IPopupAnimation
    {
        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
        public Easing EasingIn { get; set; } = Easing.Linear;
        public Easing EasingOut { get; set; } = Easing.Linear;
        public virtual void Preparing(View content, PopupPage page) { }
        public virtual void Disposing(View content, PopupPage page) { }
        public virtual Task Appearing(View content, PopupPage page) => Task.CompletedTask;
        public virtual Task Disappearing(View content, PopupPage page) => Task.CompletedTask;
    }

    public class FadeAnimation : BaseAnimation { public bool HasBackgroundAnimation { get; set; } = true; }

    public class MoveAnimation : FadeAnimation
    {
        public MoveAnimation() : this(MoveAnimationOptions.Bottom, MoveAnimationOptions.Bottom) { }
        public MoveAnimation(MoveAnimationOptions positionIn, MoveAnimationOptions positionOut) { PositionIn = positionIn; PositionOut = positionOut; }
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
    }

    public class ScaleAnimation : MoveAnimation
    {
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;
    }
}

namespace Mopups.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty AnimationProperty = BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage), null);
        public static readonly BindableProperty IsAnimationEnabledProperty = BindableProperty.Create(nameof(IsAnimationEnabled), typeof(bool), typeof(PopupPage), true);
        public static readonly BindableProperty HasSystemPaddingProperty = BindableProperty.Create(nameof(HasSystemPadding), typeof(bool), typeof(PopupPage), true);
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty = BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);
        public static readonly BindableProperty BackgroundInputTransparentProperty = BindableProperty.Create(nameof(BackgroundInputTransparent), typeof(bool), typeof(PopupPage), false);
        public static readonly BindableProperty BackgroundClickedCommandProperty = BindableProperty.Create(nameof(BackgroundClickedCommand), typeof(System.Windows.Input.ICommand), typeof(PopupPage), null);
        public static readonly BindableProperty BackgroundClickedCommandParameterProperty = BindableProperty.Create(nameof(BackgroundClickedCommandParameter), typeof(object), typeof(PopupPage), null);

        public PopupPage() => SetStyleValue(BackgroundColorProperty, Color.FromArgb("#80000000"));

        public IPopupAnimation Animation { get => (IPopupAnimation)GetValue(AnimationProperty); set => SetValue(AnimationProperty, value); }
        public bool IsAnimationEnabled { get => (bool)GetValue(IsAnimationEnabledProperty); set => SetValue(IsAnimationEnabledProperty, value); }
        public bool HasSystemPadding { get => (bool)GetValue(HasSystemPaddingProperty); set => SetValue(HasSystemPaddingProperty, value); }
        public bool CloseWhenBackgroundIsClicked { get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty); set => SetValue(CloseWhenBackgroundIsClickedProperty, value); }
        public bool BackgroundInputTransparent { get => (bool)GetValue(BackgroundInputTransparentProperty); set => SetValue(BackgroundInputTransparentProperty, value); }
        public System.Windows.Input.ICommand BackgroundClickedCommand { get => (System.Windows.Input.ICommand)GetValue(BackgroundClickedCommandProperty); set => SetValue(BackgroundClickedCommandProperty, value); }
        public object BackgroundClickedCommandParameter { get => GetValue(BackgroundClickedCommandParameterProperty); set => SetValue(BackgroundClickedCommandParameterProperty, value); }
        public event EventHandler BackgroundClicked;

        protected virtual void OnAppearingAnimationBegin() { }
        protected virtual void OnAppearingAnimationEnd() { }
        protected virtual void OnDisappearingAnimationBegin() { }
        protected virtual void OnDisappearingAnimationEnd() { }
        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;

        internal void SendAppearingAnimation(bool begin) { if (begin) OnAppearingAnimationBegin(); else OnAppearingAnimationEnd(); }
        internal void SendDisappearingAnimation(bool begin) { if (begin) OnDisappearingAnimationBegin(); else OnDisappearingAnimationEnd(); }

        /// <summary>A tap outside the popup's content.</summary>
        public async Task SendBackgroundClick()
        {
            BackgroundClicked?.Invoke(this, EventArgs.Empty);
            if (BackgroundClickedCommand?.CanExecute(BackgroundClickedCommandParameter) == true) BackgroundClickedCommand.Execute(BackgroundClickedCommandParameter);
            if (OnBackgroundClicked()) await Services.MopupService.Instance.RemovePageAsync(this);
        }
    }
}

namespace Mopups.Events
{
    public class PopupNavigationEventArgs(PopupPage page, bool isAnimated) : EventArgs
    {
        public PopupPage Page { get; } = page;
        public bool IsAnimated { get; } = isAnimated;
    }
}

namespace Mopups.Interfaces
{
    using Mopups.Events;

    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        event EventHandler<PopupNavigationEventArgs> Pushing;
        event EventHandler<PopupNavigationEventArgs> Pushed;
        event EventHandler<PopupNavigationEventArgs> Popping;
        event EventHandler<PopupNavigationEventArgs> Popped;
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Mopups.Services
{
    using Mopups.Events;
    using Mopups.Interfaces;

    public class PopupNavigation : IPopupNavigation
    {
        readonly List<PopupPage> _stack = new();
        public IReadOnlyList<PopupPage> PopupStack => _stack;
        public event EventHandler<PopupNavigationEventArgs> Pushing;
        public event EventHandler<PopupNavigationEventArgs> Pushed;
        public event EventHandler<PopupNavigationEventArgs> Popping;
        public event EventHandler<PopupNavigationEventArgs> Popped;

        /// <summary>
        /// The animate flag and the page's Animation are never run; the appearing hooks fire back
        /// to back around SendAppearing, unlike Mopups, which awaits the animation between the
        /// begin and end hooks.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            ArgumentNullException.ThrowIfNull(page);
            if (_stack.Contains(page)) throw new InvalidOperationException("This page is already in the popup stack.");
            Pushing?.Invoke(this, new(page, animate));
            _stack.Add(page);
            Application.Current?.AddLogicalChild(page);
            if (Application.Current?.Windows.FirstOrDefault() is { Width: > 0 } w) page.Layout(new Rect(0, 0, w.Width, w.Height));
            page.SendAppearingAnimation(true);
            page.SendAppearing();
            page.SendAppearingAnimation(false);
            Pushed?.Invoke(this, new(page, animate));
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true) =>
            _stack.Count > 0 ? RemovePageAsync(_stack[^1], animate) : throw new InvalidOperationException("No Page in PopupStack");

        public async Task PopAllAsync(bool animate = true)
        {
            if (_stack.Count == 0) throw new InvalidOperationException("No Page in PopupStack");
            foreach (var p in _stack.AsEnumerable().Reverse().ToList()) await RemovePageAsync(p, animate);
        }

        /// <summary>
        /// No disappearing animation is played here either: the stack entry is removed
        /// synchronously and the returned task is always already complete.
        /// </summary>
        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            ArgumentNullException.ThrowIfNull(page);
            if (!_stack.Contains(page)) throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
            Popping?.Invoke(this, new(page, animate));
            page.SendDisappearingAnimation(true);
            page.SendDisappearing();
            page.SendDisappearingAnimation(false);
            _stack.Remove(page);
            Application.Current?.RemoveLogicalChild(page);
            page.SendLoaded(false);
            Popped?.Invoke(this, new(page, animate));
            return Task.CompletedTask;
        }

        /// <summary>The system back button: the top popup may handle it, else it is closed. False when no popup is open.</summary>
        public bool SendBackButtonPressed()
        {
            if (_stack.Count == 0) return false;
            var top = _stack[^1];
            if (!top.SendBackButtonPressed()) _ = RemovePageAsync(top);
            return true;
        }
    }

    public static class MopupService
    {
        static PopupNavigation _instance;
        public static PopupNavigation Instance { get => _instance ??= new PopupNavigation(); set => _instance = value; }
    }
}

namespace Mopups.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder ConfigureMopups(this MauiAppBuilder builder) => builder.ConfigureMopups(null);
        /// <summary>
        /// backPressHandler is ignored in this stub; Mopups calls it for a back press when no popup
        /// is open.
        /// </summary>
        public static MauiAppBuilder ConfigureMopups(this MauiAppBuilder builder, Action backPressHandler)
        {
            builder.Services.AddSingleton<Mopups.Interfaces.IPopupNavigation>(_ => Mopups.Services.MopupService.Instance);
            return builder;
        }
    }
}
