/*
 * Wraps video playback for data binding. State such as Status, Duration and Position is kept in
 * bindable properties. Actions such as play, pause, seek, mute, reload and tap are raised as
 * events for subscribers to carry out. The constructor wires each Command to its event-raising
 * method, so XAML controls reach the same events as direct calls. Setting Status to Playing or
 * setting Position clears Finished, and each change of Duration or Position recomputes TimeToEnd.
 * ShowPause and Muted are plain properties, so the code that changes them raises PropertyChanged
 * by hand to refresh bindings.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Lorvevo.Views.CustomViews;

public class CustomVideoPlayer : View
{
    public event EventHandler Tapped;

    public CustomVideoPlayer()
    {
        PlayCommand = new Command(Play);
        PauseCommand = new Command(Pause);
        StartedDragCommand = new Command(StartSeek);
        CompletedDragCommand = new Command(StopSeek);
        SwitchMuteCommand = new Command(OnSwitchMute);
        // Starts with the pause control shown before any Status arrives; the Status setter later
        // keeps it equal to whether playback is Playing.
        ShowPause = true;
    }

    public bool ShowPause { get; set; }

    public bool Muted { get; set; }

    public bool Finished { get; set; }

    public event EventHandler<bool> ShowingDetailsChanged;

    public static readonly BindableProperty IsShowingDetailsProperty =
        BindableProperty.Create(
            propertyName: nameof(IsShowingDetails),
            returnType: typeof(bool),
            declaringType: typeof(CustomVideoPlayer),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: HandleShowingDetailsChanged);

    public bool IsShowingDetails
    {
        get => (bool)GetValue(IsShowingDetailsProperty);
        set
        {
            SetValue(IsShowingDetailsProperty, value);
            ShowingDetailsChanged?.Invoke(this, value);
        }
    }

    /// <summary>
    /// Runs when the value changes, including through a binding, and routes it through the CLR
    /// setter so ShowingDetailsChanged is raised. The stored value already equals newValue by then,
    /// so that SetValue does not fire this callback again.
    /// </summary>
    private static void HandleShowingDetailsChanged(
        BindableObject bindable, object oldValue, object newValue)
    {
        var player = (CustomVideoPlayer)bindable;
        player.IsShowingDetails = (bool)newValue;
    }

    public static readonly BindableProperty AreTransportControlsEnabledProperty =
        BindableProperty.Create(
            propertyName: nameof(AreTransportControlsEnabled),
            returnType: typeof(bool),
            declaringType: typeof(CustomVideoPlayer),
            defaultValue: true);

    public bool AreTransportControlsEnabled
    {
        get => (bool)GetValue(AreTransportControlsEnabledProperty);
        set => SetValue(AreTransportControlsEnabledProperty, value);
    }

    public static readonly BindableProperty SourceProperty =
        BindableProperty.Create(
            propertyName: nameof(Source),
            returnType: typeof(string),
            declaringType: typeof(CustomVideoPlayer),
            defaultValue: null);

    public string Source
    {
        get => (string)GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }

    public static readonly BindableProperty AutoPlayProperty =
        BindableProperty.Create(
            propertyName: nameof(AutoPlay),
            returnType: typeof(bool),
            declaringType: typeof(CustomVideoPlayer),
            defaultValue: true);

	public bool PlayingPresentation { get; set; }

    public bool AutoPlay
    {
        get => (bool)GetValue(AutoPlayProperty);
        set => SetValue(AutoPlayProperty, value);
    }

    /// <summary>
    /// Status, Duration and TimeToEnd are read-only to bindings; only code holding their keys,
    /// through these setters, can change them.
    /// </summary>
    private static readonly BindablePropertyKey StatusPropertyKey =
        BindableProperty.CreateReadOnly(
            propertyName: nameof(Status),
            returnType: typeof(VideoStatus),
            declaringType: typeof(CustomVideoPlayer),
            defaultValue: VideoStatus.NotReady);

    public static readonly BindableProperty StatusProperty =
        StatusPropertyKey.BindableProperty;

    public VideoStatus Status
    {
        get => (VideoStatus)GetValue(StatusProperty);
        set
        {
            SetValue(StatusPropertyKey, value);
            // ShowPause is not bindable, so PropertyChanged is raised by hand; any status other
            // than Playing hides the pause control.
            ShowPause = value == VideoStatus.Playing;
            OnPropertyChanged(nameof(ShowPause));
			if (value == VideoStatus.Playing) {
				Finished = false;
			}
        }
    }

    /// <summary>
    /// Each change recomputes TimeToEnd; setting an equal value does not trigger the callback.
    /// </summary>
    private static readonly BindablePropertyKey DurationPropertyKey =
        BindableProperty.CreateReadOnly(
            propertyName: nameof(Duration),
            returnType: typeof(double),
            declaringType: typeof(CustomVideoPlayer),
            defaultValue: 0.0,
 			propertyChanged: (bindable,oldValue,newValue) => ((CustomVideoPlayer)bindable).SetTimeToEnd());

    public static readonly BindableProperty DurationProperty =
        DurationPropertyKey.BindableProperty;

    public double Duration
    {
        get => (double)GetValue(DurationProperty);
        set => SetValue(DurationPropertyKey, value);
    }

    public static readonly BindableProperty PositionProperty =
        BindableProperty.Create(
            propertyName: nameof(Position),
            returnType: typeof(double),
            declaringType: typeof(CustomVideoPlayer),
            defaultValue: 0.0,
			propertyChanged: (bindable,oldValue,newValue) => ((CustomVideoPlayer)bindable).SetTimeToEnd());

    /// <summary>
    /// Only a direct call to this setter raises SeekRequested and clears Finished; a binding writes
    /// PositionProperty through SetValue and skips both. Example: with Duration 120 and a new
    /// Position 45, the property callback sets TimeToEnd to 75.
    /// </summary>
    public double Position
    {
        get => (double)GetValue(PositionProperty);
        set
        {
            SetValue(PositionProperty, value);
            // Raised on every call, even when the value is unchanged and no TimeToEnd
            // recalculation occurs.
            SeekRequested?.Invoke(this, value);
            Finished = false;
        }
    }

    private static readonly BindablePropertyKey TimeToEndPropertyKey =
        BindableProperty.CreateReadOnly(
            propertyName: nameof(TimeToEnd),
            returnType: typeof(double),
            declaringType: typeof(CustomVideoPlayer),
            defaultValue: 0.0);

    public static readonly BindableProperty TimeToEndProperty =
        TimeToEndPropertyKey.BindableProperty;

    public double TimeToEnd
    {
        get => (double)GetValue(TimeToEndProperty);
        private set => SetValue(TimeToEndPropertyKey, value);
    }

    /// <summary>
    /// The result is not clamped, so a Position past Duration gives a negative TimeToEnd, for
    /// example 100 minus 110 gives -10.
    /// </summary>
    private void SetTimeToEnd() => TimeToEnd = Duration - Position;

    public event EventHandler AudioMuted;

    public event EventHandler AudioUnmuted;

    /// <summary>
    /// Toggles rather than sets, so two calls restore the original state; the event raised matches
    /// the new value of Muted.
    /// </summary>
    public void OnSwitchMute() {
        Muted = !Muted;
        OnPropertyChanged(nameof(Muted));
        if (Muted) {
            AudioMuted?.Invoke(this, EventArgs.Empty);
        }
        else {
            AudioUnmuted?.Invoke(this, EventArgs.Empty);
        }
    }

    public event EventHandler SeekStarted;

    public void StartSeek() =>
        SeekStarted?.Invoke(this, EventArgs.Empty);

    public event EventHandler SeekEnded;

    public void StopSeek() =>
        SeekEnded?.Invoke(this, EventArgs.Empty);

    public event EventHandler<double> SeekRequested;

    public event EventHandler PlayRequested;

    public void Play() =>
        PlayRequested?.Invoke(this, EventArgs.Empty);

    public event EventHandler ReloadRequested;

    public void Reload() =>
        ReloadRequested?.Invoke(this, EventArgs.Empty);

    public event EventHandler RefreshLayoutRequested;

    public void RefreshLayout() =>
        RefreshLayoutRequested?.Invoke(this, EventArgs.Empty);

    public event EventHandler PauseRequested;

    public void Pause() =>
        PauseRequested?.Invoke(this, EventArgs.Empty);

    public event EventHandler StopRequested;

    public void Stop() =>
        StopRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Passes null as the event args, unlike the other events, which pass EventArgs.Empty, so
    /// handlers must not read the args.
    /// </summary>
    public void Tap() => Tapped?.Invoke(this, null);

    public Command PlayCommand { get; set; }

    public Command PauseCommand { get; set; }

    public Command StartedDragCommand { get; set; }

    public Command CompletedDragCommand { get; set; }

    public Command SwitchMuteCommand { get; set; }

}
