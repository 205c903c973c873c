/*
 * Tracks cast routes from the AndroidX MediaRouter, where the default route is the phone itself
 * and any other route counts as a device. The connection state is read back from the router after
 * each change and raised only when it differs. Play, pause and mute only log; seeking stores the
 * position and raises PositionChanged.
 */
using AndroidX.MediaRouter.Media;
using Lorvevo.Models;
using Lorvevo.Services;
using Lorvevo.ViewModels;

namespace Lorvevo.Maui.Droid.Services
{
    // Chromecast : appareils trouvés par le MediaRouter d'Android, connexion et arrêt ; les commandes de lecture vont au journal de l'appareil choisi
    public class ChromecastService : IChromecastService
    {
        private readonly MediaRouter _router = MediaRouter.GetInstance(Android.App.Application.Context);
        /// <summary>
        /// Last state raised through AvailabilityChanged, kept so repeats are suppressed.
        /// </summary>
        private ChromeCastState _state;
        /// <summary>
        /// Position for the connected device: reset on device selection, set by SeekTo, never below
        /// 0.
        /// </summary>
        private long _positionMs;

        public event EventHandler<ChromeCastState> AvailabilityChanged;

        public event EventHandler FinishedPlaying;

        public event EventHandler<PlaybackLocation> LocationChanged;

        public event EventHandler<int> PositionChanged;

        public ChromecastService()
        {
            // The starting state is read without raising an event.
            _state = CurrentState();
        }

        public bool IsAvailable => _router.Routes.Any(x => !x.IsDefault);

        public bool IsConnected => !_router.SelectedRoute.IsDefault;

        public PlaybackLocation Location => IsConnected ? PlaybackLocation.REMOTE : PlaybackLocation.LOCAL;

        public List<CastDevice> GetAvailableDevices()
        {
            // Refreshes the state as well, so listing devices can raise AvailabilityChanged.
            var devices = _router.Routes.Where(x => !x.IsDefault).Select(x => new CastDevice { Name = x.Name, NativeObject = x }).ToList();
            SetState(CurrentState());
            return devices;
        }

        public void SelectDevice(CastDevice device)
        {
            // Ignores null devices, objects that are not routes, and the route already selected.
            if (device?.NativeObject is not MediaRouter.RouteInfo route || route.IsSelected) return;

            // Listeners see Connecting, then the state read back from the router, for example
            // Connected, if that differs.
            SetState(ChromeCastState.Connecting);
            _router.SelectRoute(route);
            _positionMs = 0;
            SetState(CurrentState());
            if (IsConnected)
            {
                LocationChanged?.Invoke(this, PlaybackLocation.REMOTE);
            }
        }

        public void Play()
        {
            if (!IsConnected) return;
            Android.Util.Log.Info("Chromecast", $"play on {_router.SelectedRoute.Name} at {_positionMs} ms");
        }

        public void Pause()
        {
            if (!IsConnected) return;
            Android.Util.Log.Info("Chromecast", $"pause on {_router.SelectedRoute.Name}");
        }

        public void SeekTo(long milliseconds)
        {
            if (!IsConnected) return;
            _positionMs = Math.Max(0, milliseconds);
            PositionChanged?.Invoke(this, (int)_positionMs);
        }

        public void SetMute(bool mute)
        {
            if (!IsConnected) return;
            Android.Util.Log.Info("Chromecast", $"{(mute ? "mute" : "unmute")} on {_router.SelectedRoute.Name}");
        }

        public void StopCasting()
        {
            if (!IsConnected) return;
            // Unselecting falls back to the default route, so IsConnected is already false when
            // LocationChanged reports LOCAL.
            _router.Unselect(0);
            SetState(CurrentState());
            LocationChanged?.Invoke(this, PlaybackLocation.LOCAL);
        }

        private ChromeCastState CurrentState()
        {
            if (IsConnected) return ChromeCastState.Connected;
            // Connected wins over Available; with only the default route present, the state is
            // Unavailable.
            return IsAvailable ? ChromeCastState.Available : ChromeCastState.Unavailable;
        }

        private void SetState(ChromeCastState state)
        {
            if (state == _state) return;
            _state = state;
            AvailabilityChanged?.Invoke(this, state);
        }
    }
}
