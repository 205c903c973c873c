/*
 * Shows a bound video on Android inside a scaling VideoView subclass. Play, pause, seek and mute
 * requests go either to the local media player or to the cast service, depending on whether
 * playback is remote. Shared flags (prepared, casting, muted, unsupported, seeking) and the last
 * position in milliseconds are read or written by the cast callbacks, the position polling loop,
 * the activity-pause message and the prepare callback. A web source is resolved from the best
 * available link, fetched once and cached on the bound media; a local source comes from a media
 * store row. Touches are sorted into vertical swipes, horizontal drags and taps, and the nested
 * view fits its measured size to the video according to a display mode.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using CommunityToolkit.Mvvm.Messaging;
using Lorvevo.Maui.Droid.Renderer;
using Lorvevo.Maui.Messages;
using Lorvevo.Models;
using Lorvevo.Services;
using Lorvevo.Views.CustomViews;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Handlers.Compatibility;
using Microsoft.Maui.Networking;

namespace Lorvevo.Maui.Droid.Renderer;

public partial class VideoPlayerRenderer : ViewRenderer, MediaPlayer.IOnPreparedListener,
	MediaPlayer.IOnErrorListener, MediaPlayer.IOnInfoListener
{
	private const int MAX_VOLUME = 100;

	/// <summary>
	/// The scaling view shown as the control's content. It is null after Dispose, which several
	/// handlers check before using it.
	/// </summary>
	private ScalableVideoView _videoView;
	private MediaController mediaController;
	/// <summary>
	/// Player handed over in OnPrepared. Volume changes need it, so muting before preparation only
	/// sets _muted, and OnPrepared applies it later.
	/// </summary>
	private MediaPlayer _mp;
	/// <summary>
	/// Cleared at the start of SetSource and set at the end of OnPrepared. A later OnPrepared that
	/// finds it already true restores the last position and status.
	/// </summary>
	private bool isPrepared;
	/// <summary>
	/// True only between OnSeekStarted and OnSeekEnded, so seek requests outside a drag are
	/// ignored.
	/// </summary>
	private bool _canSeek;
	/// <summary>
	/// Holds whether playback ran when a seek drag began, so OnSeekEnded resumes only in that case.
	/// </summary>
	private bool _wasPlaying;
	private bool _muted;
	/// <summary>
	/// Set when a local file fails in OnError. From then on the transport handlers do nothing and
	/// touches go straight to base dispatch.
	/// </summary>
	private bool _unsupported;
	private bool _showingDetails;
	private bool _isCasting;
	/// <summary>
	/// Milliseconds, written by the polling loop and by cast position events. It is used to return
	/// to the same point after an activity pause or a repeated preparation.
	/// </summary>
	private int _lastPosition;
	private IChromecastService _chromecast;
	/// <summary>
	/// SetSource returns early for web assets when this is null or cancelled. Cancelling it in
	/// Dispose ends the polling loop and any pending file request.
	/// </summary>
	private CancellationTokenSource cts;

	public VideoPlayerRenderer(Context context) : base(context)
	{
		// Resolved from the app's service provider and dereferenced at once, so the service must
		// be registered.
		_chromecast = App.Services.GetService<IChromecastService>();

		_chromecast.LocationChanged += Chromecast_LocationChanged;
		_chromecast.PositionChanged += Chromecast_PositionChanged;
		_chromecast.FinishedPlaying += Chromecast_FinishedPlaying;

		// Sets the initial casting state, so a renderer created while already casting sends
		// commands to the cast service from the start.
		_isCasting = _chromecast.Location == PlaybackLocation.REMOTE;

		// When the activity pauses, local playback stops at the last polled position. The
		// registration is removed again in Dispose.
		WeakReferenceMessenger.Default.Register<AndroidMessage>(this, (r, m) =>
		{
			if (m.Value == AndroidMessage.AndroidEvent.ActivityPaused &&
			    _videoView != null &&
			    isPrepared)
			{
				_videoView.Pause();
				_videoView.SeekTo(_lastPosition);
			}
		});
	}

	private void Chromecast_FinishedPlaying(object sender, EventArgs e)
	{
		// The cast session reached its end, so the element is marked paused. Errors are logged
		// rather than thrown because this runs from a cast service event.
		try
		{
			((CustomVideoPlayer)Element).Status = VideoStatus.Paused;
		}
		catch (Exception ex)
		{
			App.Analytics.LogException("Chromecast_FinishedPlaying", ex);
		}
	}

	private void Chromecast_PositionChanged(object sender, int position)
	{
		try
		{
			// Remote positions are ignored during local playback so they do not overwrite values
			// from the polling loop. For example, 90500 ms becomes 90.5 seconds.
			if (_isCasting)
			{
				// update element position property => refresh UI as well
				((CustomVideoPlayer)Element).Position = TimeSpan.FromMilliseconds(position).TotalSeconds;
				_lastPosition = position;
			}
		}
		catch (Exception ex)
		{
			App.Analytics.LogException("Chromecast_PositionChanged", ex);
		}
	}


	private void Chromecast_LocationChanged(object sender, PlaybackLocation location)
	{
		try
		{
			// Updated before the Element check so that later commands go to the right target even
			// while no element is attached.
			_isCasting = location == PlaybackLocation.REMOTE;

			if (Element == null)
			{
				return;
			}

			// Moving to remote pauses the local view and marks the element as playing. Moving back
			// to local turns Playing into Paused, because the local view is not running at that
			// point.
			if (_isCasting)
			{
				_videoView?.Pause();
				((CustomVideoPlayer)Element).Status = VideoStatus.Playing;
			}
			else
			{
				if (((CustomVideoPlayer)Element).Status == VideoStatus.Playing)
				{
					((CustomVideoPlayer)Element).Status = VideoStatus.Paused;
				}
			}
		}
		catch (Exception ex)
		{
			App.Analytics.LogException("Chromecast_LocationChanged", ex);
		}
	}

	/// <summary>
	/// Runs until the token is cancelled or the view or element goes away. Each pass copies the
	/// view's position into the element as seconds, but only while local playback runs, and waits 1
	/// ms between passes.
	/// </summary>
	private async Task UpdatePosition(CancellationToken ct)
	{
		while (!ct.IsCancellationRequested && _videoView != null && Element != null)
		{
			if (_videoView.IsPlaying && !_isCasting)
			{
				((CustomVideoPlayer)Element).Position = TimeSpan.FromMilliseconds(_videoView.CurrentPosition).TotalSeconds;
				_lastPosition = _videoView.CurrentPosition;
			}

			await Task.Delay(1);
		}
	}

	/// <summary>
	/// Shown details switch the view to aspect fill so the video covers its area. Hidden details
	/// restore the fitted original mode.
	/// </summary>
	private void OnShowingDetailsChanged(object sender, bool isShowing)
	{
		try
		{
			_showingDetails = isShowing;

			_videoView?.SetDisplayMode(_showingDetails
				? ScalableVideoView.DisplayMode.ASPECT_FILL
				: ScalableVideoView.DisplayMode.ORIGINAL);
		}
		catch (Exception ex)
		{
			App.Analytics.LogException("VideoPlayerRenderer.OnShowingDetailsChanged", ex);
		}
	}

	/// <summary>
	/// At the end of local playback the element is marked paused. Unless a presentation is playing,
	/// the view and the element position are rewound to 0 so the next start begins at the top.
	/// Finished is set in both cases.
	/// </summary>
	private void VideoView_Completion(object sender, EventArgs e)
	{
		_videoView.Pause();

		var customVideoPlayer = ((CustomVideoPlayer)Element);
		customVideoPlayer.Status = VideoStatus.Paused;
		if (!customVideoPlayer.PlayingPresentation)
		{
			_lastPosition = 0;
			_videoView.SeekTo(0);
			((CustomVideoPlayer)Element).Position = TimeSpan.FromMilliseconds(_videoView.CurrentPosition).TotalSeconds;
		}

		customVideoPlayer.Finished = true;
	}

	/// <summary>
	/// Cast events are unsubscribed first so their callbacks stop reaching this renderer. Listeners
	/// are cleared before the view is disposed. Errors are logged so that base.Dispose still runs.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		try
		{
			if (_chromecast != null)
			{
				_chromecast.LocationChanged -= Chromecast_LocationChanged;
				_chromecast.PositionChanged -= Chromecast_PositionChanged;
				_chromecast.FinishedPlaying -= Chromecast_FinishedPlaying;
			}

			if (Control != null && _videoView != null)
			{
				// The player is released only inside this branch, together with the view.
				_mp?.Dispose();
				_mp = null;

				_videoView.Completion -= VideoView_Completion;

				_videoView.SetOnPreparedListener(null);
				_videoView.SetOnErrorListener(null);
				_videoView.SetOnInfoListener(null);
				_videoView.Dispose();
				_videoView = null;
			}

			// Cancelling the token stops UpdatePosition and any GetFile call that is still
			// waiting.
			WeakReferenceMessenger.Default.Unregister<AndroidMessage>(this);
			cts?.Cancel();
			cts?.Dispose();
			cts = null;
		}
		catch (Exception ex)
		{
			App.Analytics.LogException("VideoPlayerRenderer.Dispose", ex);
		}

		base.Dispose(disposing);
	}

	/// <summary>
	/// When enabled, each call builds a new MediaController and links it to the view in both
	/// directions. When disabled, it is detached from both sides and dropped.
	/// </summary>
	private void SetAreTransportControlsEnabled()
	{
		if (((CustomVideoPlayer)Element).AreTransportControlsEnabled)
		{
			mediaController = new MediaController(Context);
			mediaController.SetMediaPlayer(_videoView);
			_videoView.SetMediaController(mediaController);
		}
		else
		{
			_videoView.SetMediaController(null);

			if (mediaController != null)
			{
				mediaController.SetMediaPlayer(null);
				mediaController = null;
			}
		}
	}

	/// <summary>
	/// Expects the binding context to be Media. A null UniqueId ends the call before anything is
	/// loaded and leaves AutoPlay as it is.
	/// </summary>
	private async Task SetSource()
	{
		isPrepared = false;
		var hasSetSource = false;

		var view = Element as CustomVideoPlayer;
		var media = ((Element as VisualElement)?.BindingContext as Media);
		if (media.UniqueId == null)
		{
			return;
		}

		// Resets the failure flag so a retry clears an earlier error. MediaLoading is cleared
		// later by OnPrepared, OnInfo, OnError or the network check.
		media.FailedToLoad = false;
		media.MediaLoading = true;

		if (media.IsWebAsset)
		{
			try
			{
				// With no live token the call returns before any request is made, and AutoPlay is
				// not cleared on this path.
				if (cts == null || cts.IsCancellationRequested)
				{
					return;
				}

				// get optimized path from api if not already set
				if (string.IsNullOrEmpty(media.OptimizedVideoPath))
				{
					var fileResponse = await App.RestClient.GetFile(media.AlbumFile.FileId, cts.Token);
					if (fileResponse.StatusCode == System.Net.HttpStatusCode.OK &&
					    fileResponse.Result?.Links != null)
					{
						media.OptimizedVideoPath = fileResponse.Result.Links.Video1080p ??
						                           fileResponse.Result.Links.Video720p ??
						                           fileResponse.Result.Links.Video480p ??
						                           fileResponse.Result.Links.Video240p ??
						                           fileResponse.Result.Links.Original;
					}
					else
					{
						media.OptimizedVideoPath = media.FilePath;
					}
				}

				// Connectivity is checked after the path is resolved, so a path fetched earlier
				// can already be cached when this fails.
				if (Connectivity.NetworkAccess != NetworkAccess.Internet)
				{
					App.Services.GetService<IToaster>()?.ShowError(Core.Resources.CommonStrings.error_internet_connection);
					media.FailedToLoad = true;
					media.MediaLoading = false;
					return;
				}

				var uri = Android.Net.Uri.Parse(media.OptimizedVideoPath);
				_videoView.SetVideoURI(uri);
				((CustomVideoPlayer)Element).Duration = TimeSpan.FromMilliseconds(_videoView.Duration).TotalSeconds;
				((CustomVideoPlayer)Element).Position = 0;
				hasSetSource = true;
			}
			catch (Exception ex)
			{
				// On failure hasSetSource stays false, so autoplay is skipped.
				Console.WriteLine("Exception " + ex.ToString());
			}
		}
		else if (!string.IsNullOrWhiteSpace(view.Source))
		{
			// For local media, Source is used as a media store row id. The external files
			// collection is queried for the _data column, which holds the file path.
			string[] columns =
			{
				"_data"
			}; // Which columns to return

			var selection = "_id=?"; // Which rows to return
			string[] selectionArgs =
			{
				view.Source
			};
			var uri = Android.Provider.MediaStore.Files.GetContentUri("external");
			var c = MainActivity.Current.ContentResolver.Query(
				uri,
				columns,
				selection,
				selectionArgs,
				null);

			// The index is -1 when there is no cursor. It is only read after MoveToNext finds a
			// row.
			var dataIndex =
				c?.GetColumnIndex("_data") ?? -1; // name of the file with path and filename
			if (c != null && c.MoveToNext())
			{
				try
				{
					var path = c.GetString(dataIndex);
					_videoView.SetVideoPath(path);
					((CustomVideoPlayer)Element).Duration = TimeSpan.FromMilliseconds(_videoView.Duration).TotalSeconds;
					((CustomVideoPlayer)Element).Position = 0;
					hasSetSource = true;
				}
				catch (Exception ex)
				{
					Console.WriteLine("Exception " + ex.ToString());
				}
			}

			// The cursor is closed and disposed whether or not a row was found.
			if (c != null)
			{
				c.Close();
			}

			if (c != null)
			{
				c.Dispose();
			}
		}
		else
		{
			// With neither a web asset nor a source, any current playback is stopped.
			_videoView?.StopPlayback();
		}

		// Playback starts automatically only if a source was actually set. AutoPlay is then
		// cleared, so later SetSource calls do not start playback unless it is set again.
		if (hasSetSource && view.AutoPlay)
		{
			_videoView.Start();
			((CustomVideoPlayer)Element).Status = VideoStatus.Playing;
		}

		view.AutoPlay = false;
	}

	/// <summary>
	/// Forces the view to redraw and measure again.
	/// </summary>
	private void OnRefreshLayoutRequested(object sender, EventArgs args)
	{
		try
		{
			_videoView.Invalidate();
			_videoView.RequestLayout();
		}
		catch (Exception ex)
		{
			App.Analytics.LogException("VideoPlayerRenderer.OnRefreshLayoutRequested", ex);
		}
	}

	/// <summary>
	/// Stop means pause and rewind to 0 on the local view only; the cast session is not touched.
	/// </summary>
	private void OnStopRequested(object sender, EventArgs args)
	{
		try
		{
			if (!_unsupported)
			{
				_videoView?.Pause();
				_videoView?.SeekTo(0);

				if (Element != null)
				{
					((CustomVideoPlayer)Element).Status = VideoStatus.Paused;
				}
			}
		}
		catch (Exception ex)
		{
			App.Analytics.LogException("VideoPlayerRenderer.OnStopRequested", ex);
		}
	}

	/// <summary>
	/// Pausing goes to the cast service while remote. MediaLoading is cleared only once prepared,
	/// so a pause during the first load leaves the loading state as it is.
	/// </summary>
	private void OnPauseRequested(object sender, EventArgs args)
	{
		try
		{
			if (!_unsupported)
			{
				if (!_isCasting)
				{
					_videoView.Pause();
				}
				else
				{
					_chromecast.Pause();
				}

				((CustomVideoPlayer)Element).Status = VideoStatus.Paused;

				if (isPrepared && ((CustomVideoPlayer)Element).BindingContext != null)
				{
					var media = ((CustomVideoPlayer)Element).BindingContext as Media;
					if (media != null)
					{
						media.MediaLoading = false;
					}
				}
			}
		}
		catch (Exception ex)
		{
			App.Analytics.LogException("VideoPlayerRenderer.OnPauseRequested", ex);
		}
	}

	/// <summary>
	/// The value is in seconds and becomes whole milliseconds, for example 12.345 s becomes 12345
	/// ms. It is ignored unless a seek drag is active.
	/// </summary>
	private void OnSeekRequested(object sender, double value)
	{
		try
		{
			if (_canSeek && !_unsupported)
			{
				var milliseconds = (int)TimeSpan.FromSeconds(value).TotalMilliseconds;

				if (!_isCasting)
				{
					_videoView.SeekTo(milliseconds);
				}
				else
				{
					_chromecast.SeekTo(milliseconds);
				}
			}
		}
		catch (Exception ex)
		{
			App.Analytics.LogException("VideoPlayerRenderer.OnSeekRequested", ex);
		}
	}

	/// <summary>
	/// Records whether playback was running, then pauses so the video does not play on while the
	/// user drags.
	/// </summary>
	private void OnSeekStarted(object sender, EventArgs args)
	{
		try
		{
			if (Element != null && !_unsupported)
			{
				_canSeek = true;
				_wasPlaying = ((CustomVideoPlayer)Element).Status == VideoStatus.Playing;

				if (!_isCasting)
				{
					_videoView.Pause();
				}
				else
				{
					_chromecast.Pause();
				}
			}
		}
		catch (Exception ex)
		{
			App.Analytics.LogException("VideoPlayerRenderer.OnSeekStarted", ex);
		}
	}

	/// <summary>
	/// Ends the drag window and resumes only if playback was running when the drag began.
	/// </summary>
	private void OnSeekEnded(object sender, EventArgs args)
	{
		try
		{
			if (!_unsupported)
			{
				_canSeek = false;

				if (_wasPlaying)
				{
					if (!_isCasting)
					{
						_videoView.Start();
					}
					else
					{
						_chromecast.Play();
					}
				}
			}
		}
		catch (Exception ex)
		{
			App.Analytics.LogException("VideoPlayerRenderer.OnSeekEnded", ex);
		}
	}

	/// <summary>
	/// A local mute sets both channels to 0 on the prepared player. Before preparation only the
	/// flag changes, and OnPrepared applies it.
	/// </summary>
	private void OnAudioMuted(object sender, EventArgs args)
	{
		try
		{
			if (!_unsupported)
			{
				if (_isCasting)
				{
					_chromecast?.SetMute(true);
				}
				else
				{
					if (_videoView != null && _mp != null)
					{
						_mp.SetVolume(0, 0);
					}
				}

				_muted = true;
			}
		}
		catch (Exception ex)
		{
			App.Analytics.LogException("VideoPlayerRenderer.OnAudioMuted", ex);
		}
	}

	private void OnAudioUnmuted(object sender, EventArgs args)
	{
		try
		{
			if (!_unsupported)
			{
				if (_isCasting)
				{
					_chromecast.SetMute(false);
				}
				else
				{
					if (_videoView != null && _mp != null)
					{
						_mp.SetVolume(1, 1);
					}
				}

				_muted = false;
			}
		}
		catch (Exception ex)
		{
			App.Analytics.LogException("VideoPlayerRenderer.OnAudioUnmuted", ex);
		}
	}

	#region MediaPlayer.IOnErrorListener implementation

	/// <summary>
	/// Errors on web assets show a connection or generic toast and mark the media as failed. Errors
	/// on local files mark it unsupported, which turns off the renderer's controls. Returning true
	/// marks the error as handled, so the player does not go on to call the completion listener.
	/// </summary>
	public bool OnError(MediaPlayer mp, [GeneratedEnum] MediaError what, int extra)
	{
		try
		{
			if (((CustomVideoPlayer)Element).BindingContext != null)
			{
				var media = ((CustomVideoPlayer)Element).BindingContext as Media;
				if (media != null)
				{
					if (media.IsWebAsset)
					{
						if (Connectivity.NetworkAccess != NetworkAccess.Internet)
						{
							App.Services.GetService<IToaster>()?.ShowError(Core.Resources.CommonStrings
								.error_internet_connection);
						}
						else
						{
							App.Services.GetService<IToaster>()?.ShowError(Core.Resources.CommonStrings.toast_error_something_wrong);
						}

						media.FailedToLoad = true;
					}
					else
					{
						_unsupported = true;
						media.Unsupported = true;
					}

					media.MediaLoading = false;
				}
			}
		}
		catch (Exception ex)
		{
			App.Analytics.LogException("VideoPlayerRenderer.OnError", ex);
		}

		return true;
	}

	#endregion

	#region MediaPlayer.IOnPreparedListener implementation

	/// <summary>
	/// Takes a partial wake lock, applies the mute state and sizes the view to the video. A
	/// repeated preparation, with isPrepared already true, seeks to the last position and restores
	/// the Playing or Paused status.
	/// </summary>
	public void OnPrepared(MediaPlayer mp)
	{
		try
		{
			mp.SetWakeMode(Context, WakeLockFlags.Partial);
			((CustomVideoPlayer)Element).Duration = TimeSpan.FromMilliseconds(_videoView.Duration).TotalSeconds;
			_mp = mp;

			if (_muted)
			{
				_mp.SetVolume(0f, 0f);
			}
			else
			{
				_mp.SetVolume(1, 1);
			}

			_videoView.SetVideoSize(_mp.VideoWidth, _mp.VideoHeight);
			_videoView.SetDisplayMode(_showingDetails
				? ScalableVideoView.DisplayMode.ASPECT_FILL
				: ScalableVideoView.DisplayMode.ORIGINAL);

			if (isPrepared)
			{
				_videoView.SeekTo(_lastPosition);

				if (((CustomVideoPlayer)Element).Status == VideoStatus.Playing)
				{
					_videoView.Start();
				}

				if (((CustomVideoPlayer)Element).Status == VideoStatus.Paused)
				{
					_videoView.Pause();
				}
			}

			isPrepared = true;

			// While casting, the local view is kept paused at 0 so it does not play alongside the
			// remote session.
			if (_isCasting)
			{
				_videoView.Pause();
				_videoView.SeekTo(0);
			}

			if (((CustomVideoPlayer)Element).BindingContext != null)
			{
				var media = ((CustomVideoPlayer)Element).BindingContext as Media;
				if (media != null)
				{
					media.MediaLoading = false;
				}
			}

			// The background is made transparent only once the video is ready.
			_videoView?.SetBackgroundColor(Android.Graphics.Color.Transparent);
		}
		catch (Exception ex)
		{
			App.Analytics.LogException("VideoPlayerRenderer.OnPrepared", ex);
		}
	}

	#endregion

	#region MediaPlayer.IOnInfoListener implementation

	/// <summary>
	/// Maps player info to the loading flag: buffering start sets it, while buffering end and the
	/// first rendered frame clear it. Returns true for these three and false for anything else, or
	/// when the binding context is not Media.
	/// </summary>
	public bool OnInfo(MediaPlayer mp, [GeneratedEnum] MediaInfo what, int extra)
	{
		try
		{
			if (((CustomVideoPlayer)Element).BindingContext != null)
			{
				var media = ((CustomVideoPlayer)Element).BindingContext as Media;

				if (media != null)
				{
					switch (what)
					{
						case MediaInfo.VideoRenderingStart:
							media.MediaLoading = false;
							return true;

						case MediaInfo.BufferingStart:
							media.MediaLoading = true;
							return true;

						case MediaInfo.BufferingEnd:
							media.MediaLoading = false;
							return true;
					}
				}
			}
		}
		catch (Exception ex)
		{
			App.Analytics.LogException("VideoPlayerRenderer.OnInfo", ex);
		}

		return false;
	}

	#endregion

	#region Overrides

	/// <summary>
	/// Gesture thresholds follow the control's size and are recomputed on each layout. For example,
	/// 1080x1920 gives a 54 px horizontal margin, a 192 px minimum swipe and a 10.8 px tap
	/// distance.
	/// </summary>
	protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
	{
		base.OnLayout(changed, left, top, right, bottom);

		_swipeHorizontalMargin = Control.Width * 0.05;
		_minimumSwipeDistance = Control.Height * 0.1;
		_maxTapDistance = Math.Min(Control.Width * 0.01, Control.Height * 0.01);
	}

	/// <summary>
	/// A swipe counts only if released within 600 ms of touch-down.
	/// </summary>
	private const double MAX_SWIPE_TIME_MILLIS = 600;
	/// <summary>
	/// A tap counts only if released within 300 ms of touch-down.
	/// </summary>
	private const double TAP_MAX_MILLIS = 300;

	private enum MoveMode
	{
		None,
		Swipe
	}

	private enum SwipeDirection
	{
		Up,
		Down,
		Undetermined
	}

	/// <summary>
	/// Coordinates of the previous move, used to spot a reversal of more than 10 px against the
	/// chosen direction.
	/// </summary>
	private MotionEvent.PointerCoords _lastSwipePos = new MotionEvent.PointerCoords();
	private MotionEvent.PointerCoords _initialDragPos = new MotionEvent.PointerCoords();

	private MoveMode _mode;
	private SwipeDirection _swipeDirection;

	private DateTime _initialTimestamp;
	private double _swipeHorizontalMargin;
	private double _minimumSwipeDistance;
	private double _maxTapDistance;

	/// <summary>
	/// Down starts swipe mode. Down, single-pointer moves in swipe mode and release events are
	/// consumed by returning true; everything else goes to base dispatch. Carousel swiping is
	/// turned off while a vertical swipe is tracked and turned back on when the swipe is dropped or
	/// the finger lifts.
	/// </summary>
	public override bool DispatchTouchEvent(MotionEvent e)
	{
		try
		{
			if (_unsupported)
			{
				return base.DispatchTouchEvent(e);
			}

			if (e.Action == MotionEventActions.Down)
			{
				_mode = MoveMode.Swipe;
				_swipeDirection = SwipeDirection.Undetermined;
				_initialTimestamp = DateTime.UtcNow;
				_initialDragPos.X = e.GetX();
				_initialDragPos.Y = e.GetY();
			}
			else if (e.Action == MotionEventActions.Move && e.PointerCount == 1 && _mode == MoveMode.Swipe)
			{
				var ptc = new MotionEvent.PointerCoords();
				e.GetPointerCoords(0, ptc);

				// For example, with a 54 px margin, a drag of 70 px sideways and 20 px vertically
				// is horizontal, so the swipe is dropped.
				if (Math.Abs(ptc.X - _initialDragPos.X) > _swipeHorizontalMargin &&
				    Math.Abs(ptc.X - _initialDragPos.X) > Math.Abs(ptc.Y - _initialDragPos.Y))
				{
					_mode = MoveMode.None;
					WeakReferenceMessenger.Default.Send(new DisableCarouselSwipeMessage(false));
				}
				else if (_swipeDirection == SwipeDirection.Undetermined &&
				         _initialDragPos.X != ptc.X && _initialDragPos.Y != ptc.Y)
				{
					if (ptc.Y < _initialDragPos.Y)
					{
						_swipeDirection = SwipeDirection.Up;
					}
					else
					{
						_swipeDirection = SwipeDirection.Down;
					}

					WeakReferenceMessenger.Default.Send(new DisableCarouselSwipeMessage(true));
				}
				else if ((_swipeDirection == SwipeDirection.Up && ptc.Y > _lastSwipePos.Y + 10) ||
				         (_swipeDirection == SwipeDirection.Down && ptc.Y < _lastSwipePos.Y - 10))
				{
					_mode = MoveMode.None;
					WeakReferenceMessenger.Default.Send(new DisableCarouselSwipeMessage(false));
				}

				_lastSwipePos = ptc;
			}
			else if (e.Action == MotionEventActions.Pointer2Up ||
			         e.Action == MotionEventActions.Up ||
			         e.Action == MotionEventActions.Cancel ||
			         e.Action == MotionEventActions.Outside)
			{
				// For example, with a 192 px minimum, 250 px of vertical travel released within
				// 400 ms triggers OnSwipe.
				if (_mode == MoveMode.Swipe)
				{
					if ((DateTime.UtcNow - _initialTimestamp).TotalMilliseconds < MAX_SWIPE_TIME_MILLIS &&
					    Math.Abs(_lastSwipePos.Y - _initialDragPos.Y) > _minimumSwipeDistance)
					{
						OnSwipe(_swipeDirection);
					}
				}

				// The carousel is turned back on at every release, whether or not a swipe fired.
				_mode = MoveMode.None;
				WeakReferenceMessenger.Default.Send(new DisableCarouselSwipeMessage(false));

				// A tap needs an Up within 300 ms that stays under the tap distance on both axes.
				if (e.Action == MotionEventActions.Up)
				{
					if ((DateTime.UtcNow - _initialTimestamp).TotalMilliseconds < TAP_MAX_MILLIS)
					{
						var ptc = new MotionEvent.PointerCoords();
						e.GetPointerCoords(0, ptc);
						if (Math.Abs(ptc.X - _initialDragPos.X) < _maxTapDistance &&
						    Math.Abs(ptc.Y - _initialDragPos.Y) < _maxTapDistance)
						{
							((CustomVideoPlayer)Element).Tap();
						}
					}
				}
			}
			else
			{
				return base.DispatchTouchEvent(e);
			}

			return true;
		}
		catch (Exception ex)
		{
			App.Analytics.LogException("ZoomableImageRenderer.DispatchTouchEvent", ex);
		}

		// Reached after a logged exception, so the event still goes to base dispatch.
		return base.DispatchTouchEvent(e);
	}

	/// <summary>
	/// Down hides the details and Up shows them. The orientation lock message carries the resulting
	/// state and is also sent for Undetermined, which leaves IsShowingDetails as it is.
	/// </summary>
	private void OnSwipe(SwipeDirection direction)
	{
		if (Element != null)
		{
			var customVideoPlayer = Element as CustomVideoPlayer;

			if (customVideoPlayer != null)
			{
				if (direction == SwipeDirection.Down)
				{
					customVideoPlayer.IsShowingDetails = false;
				}
				else if (direction == SwipeDirection.Up)
				{
					customVideoPlayer.IsShowingDetails = true;
				}

				WeakReferenceMessenger.Default.Send(new LockOrientationMessage(customVideoPlayer.IsShowingDetails));
			}
		}
	}

	#endregion
}

/// <summary>
/// Stores the video size and display mode. Both setters request layout, so OnMeasure works out the
/// bounds again.
/// </summary>
public class ScalableVideoView : VideoView
{
	private int _videoWidth;
	private int _videoHeight;
	private DisplayMode _displayMode;

	public enum DisplayMode : int
	{
		ORIGINAL = 0,
		FULL_SCREEN = 1,
		ZOOM = 2,
		ASPECT_FILL = 3
	}

	public ScalableVideoView(Context context) : base(context)
	{
	}

	/// <summary>
	/// Width starts from the spec with a default of 0, and height with the video height as its
	/// default. ORIGINAL fits the video inside by shrinking the axis that is too large. For
	/// example, a 1920x1080 video in 1080x1920 gives 1920*1920 &gt; 1080*1080, so the height
	/// becomes 1080*1080/1920 = 607.
	/// </summary>
	protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
	{
		var viewWidth = GetDefaultSize(0, widthMeasureSpec);
		var viewHeight = GetDefaultSize(_videoHeight, heightMeasureSpec);
		if (_displayMode == DisplayMode.ORIGINAL)
		{
			if (_videoWidth > 0 && _videoHeight > 0)
			{
				if (_videoWidth * viewHeight > viewWidth * _videoHeight)
				{
					viewHeight = viewWidth * _videoHeight / _videoWidth;
				}
				else if (_videoWidth * viewHeight < viewWidth * _videoHeight)
				{
					viewWidth = viewHeight * _videoWidth / _videoHeight;
				}
			}
		}
		else if (_displayMode == DisplayMode.ASPECT_FILL)
		{
			// ASPECT_FILL grows the view to cover the area. For a 1920x1080 video in 1080x1920,
			// the width becomes 1920*1920/1080 = 3413 and the height 3413*1080/1920 = 1919. The
			// final ratio check keeps 3413x1919.
			if (_videoWidth > 0 && _videoHeight > 0)
			{
				if (_videoHeight < viewHeight)
				{
					viewWidth = viewHeight * _videoWidth / _videoHeight;
				}

				if (_videoWidth < viewWidth)
				{
					viewHeight = viewWidth * _videoHeight / _videoWidth;
				}

				if (_videoWidth * viewHeight > viewWidth * _videoHeight)
				{
					viewWidth = viewHeight * _videoWidth / _videoHeight;
				}
				else if (_videoWidth * viewHeight < viewWidth * _videoHeight)
				{
					viewHeight = viewWidth * _videoHeight / _videoWidth;
				}
			}
		}
		else if (_displayMode == DisplayMode.FULL_SCREEN)
		{
		}
		else if (_displayMode == DisplayMode.ZOOM)
		{
			// ZOOM matches the view width when the video is narrower. Otherwise it matches the
			// view height when the video is shorter.
			if (_videoWidth > 0 && _videoHeight > 0)
			{
				if (_videoWidth < viewWidth)
				{
					viewHeight = (_videoHeight * viewWidth) / _videoWidth;
				}
				else
				{
					if (_videoWidth > 0 && _videoHeight > 0)
					{
						if (_videoHeight < viewHeight)
						{
							viewWidth = (_videoWidth * viewHeight) / _videoHeight;
						}
					}
				}
			}
		}

		// Integer division truncates, so measured sizes can be a pixel short of the exact ratio.
		SetMeasuredDimension(viewWidth, viewHeight);
	}

	/// <summary>
	/// Fixes the surface buffer to the video's pixel size and triggers a fresh measure with the new
	/// ratio.
	/// </summary>
	public void SetVideoSize(int width, int height)
	{
		_videoWidth = width;
		_videoHeight = height;
		Holder.SetFixedSize(width, height);
		RequestLayout();
		Invalidate();
	}

	public void SetDisplayMode(DisplayMode mode)
	{
		_displayMode = mode;
		RequestLayout();
		Invalidate();
	}
}
