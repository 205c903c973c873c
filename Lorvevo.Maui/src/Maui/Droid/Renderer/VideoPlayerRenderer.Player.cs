/*
 * Connects the shared CustomVideoPlayer element to a native ScalableVideoView on Android. Element
 * events drive play, pause, seek, mute and reload. Property changes reload the source, toggle the
 * transport controls or start position tracking. Play goes to the phone's player or to the
 * Chromecast, depending on _isCasting.
 */
using System.ComponentModel;
using Lorvevo.Models;
using Lorvevo.Views.CustomViews;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Platform;

namespace Lorvevo.Maui.Droid.Renderer;

public partial class VideoPlayerRenderer
{
	/// <summary>
	/// Cancels the position loop started for the current Playing status; it is replaced on each
	/// status change.
	/// </summary>
	private CancellationTokenSource _ctsPosition;

	// Le lecteur natif (ScalableVideoView) et les demandes du CustomVideoPlayer
	protected override void OnElementChanged(ElementChangedEventArgs<View> e)
	{
		base.OnElementChanged(e);

		// Handlers come off the old element first, so a detached player no longer drives this
		// renderer.
		if (e.OldElement is CustomVideoPlayer oldPlayer)
		{
			oldPlayer.PlayRequested -= OnPlayRequested;
			oldPlayer.PauseRequested -= OnPauseRequested;
			oldPlayer.StopRequested -= OnStopRequested;
			oldPlayer.SeekRequested -= OnSeekRequested;
			oldPlayer.SeekStarted -= OnSeekStarted;
			oldPlayer.SeekEnded -= OnSeekEnded;
			oldPlayer.AudioMuted -= OnAudioMuted;
			oldPlayer.AudioUnmuted -= OnAudioUnmuted;
			oldPlayer.ReloadRequested -= OnReloadRequested;
			oldPlayer.RefreshLayoutRequested -= OnRefreshLayoutRequested;
			oldPlayer.ShowingDetailsChanged -= OnShowingDetailsChanged;
		}

		if (e.NewElement is CustomVideoPlayer player)
		{
			// The native view is created once and kept when the element is replaced. This renderer
			// receives its prepared, error, info and completion callbacks.
			if (_videoView == null)
			{
				_videoView = new ScalableVideoView(Context);
				_videoView.SetOnPreparedListener(this);
				_videoView.SetOnErrorListener(this);
				_videoView.SetOnInfoListener(this);
				_videoView.Completion += VideoView_Completion;
				SetNativeControl(_videoView);
			}
			// Kept if it already exists across element changes.
			cts ??= new CancellationTokenSource();

			player.PlayRequested += OnPlayRequested;
			player.PauseRequested += OnPauseRequested;
			player.StopRequested += OnStopRequested;
			player.SeekRequested += OnSeekRequested;
			player.SeekStarted += OnSeekStarted;
			player.SeekEnded += OnSeekEnded;
			player.AudioMuted += OnAudioMuted;
			player.AudioUnmuted += OnAudioUnmuted;
			player.ReloadRequested += OnReloadRequested;
			player.RefreshLayoutRequested += OnRefreshLayoutRequested;
			player.ShowingDetailsChanged += OnShowingDetailsChanged;

			// The source loads without awaiting; any failure is only logged inside LoadSource.
			SetAreTransportControlsEnabled();
			_ = LoadSource();
		}
	}

	protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		base.OnElementPropertyChanged(sender, e);

		if (e.PropertyName == CustomVideoPlayer.SourceProperty.PropertyName)
		{
			_ = LoadSource();
		}
		else if (e.PropertyName == CustomVideoPlayer.AreTransportControlsEnabledProperty.PropertyName)
		{
			SetAreTransportControlsEnabled();
		}
		else if (e.PropertyName == CustomVideoPlayer.StatusProperty.PropertyName)
		{
			// La position n'est suivie que pendant la lecture sur le téléphone (le Chromecast envoie la sienne)
			_ctsPosition?.Cancel();
			// Every status change cancels the previous loop first, so an older loop is told to
			// stop before a new one begins.
			if (((CustomVideoPlayer)Element).Status == VideoStatus.Playing && !_isCasting)
			{
				_ctsPosition = new CancellationTokenSource();
				_ = UpdatePosition(_ctsPosition.Token);
			}
		}
	}

	/// <summary>
	/// Clears _unsupported before each load; that flag is what blocks play requests.
	/// </summary>
	private async Task LoadSource()
	{
		try
		{
			// Une photo n'a pas de source : rien à lire
			if (Element?.BindingContext is Media && !string.IsNullOrEmpty(((CustomVideoPlayer)Element).Source))
			{
				_unsupported = false;
				await SetSource();
			}
		}
		catch (Exception ex)
		{
			App.Analytics.LogException("VideoPlayerRenderer.LoadSource", ex);
		}
	}

	private void OnPlayRequested(object sender, EventArgs args)
	{
		try
		{
			// Play requests are ignored while the source is marked unsupported. Otherwise Status
			// becomes Playing, which starts position tracking when not casting.
			if (!_unsupported)
			{
				if (!_isCasting)
				{
					_videoView.Start();
				}
				else
				{
					_chromecast.Play();
				}

				((CustomVideoPlayer)Element).Status = VideoStatus.Playing;
			}
		}
		catch (Exception ex)
		{
			App.Analytics.LogException("VideoPlayerRenderer.OnPlayRequested", ex);
		}
	}

	/// <summary>
	/// A reload goes through the same checks as a source change.
	/// </summary>
	private void OnReloadRequested(object sender, EventArgs args)
	{
		_ = LoadSource();
	}
}
