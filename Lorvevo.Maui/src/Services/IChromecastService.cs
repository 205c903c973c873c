/*
 * Contract for casting media to a remote device. Events report availability, end of playback,
 * where playback happens and position; methods list and pick a device and drive play, pause, seek,
 * mute and stop.
 */
using Lorvevo.Models;
using Lorvevo.ViewModels;
using System;
using System.Collections.Generic;

namespace Lorvevo.Services
{
    public enum PlaybackLocation
    {
        LOCAL, REMOTE
    }

    public interface IChromecastService
    {
        event EventHandler<ChromeCastState> AvailabilityChanged;

        event EventHandler FinishedPlaying;

        event EventHandler<PlaybackLocation> LocationChanged;

        event EventHandler<int> PositionChanged;

        bool IsAvailable { get; }

        bool IsConnected { get; }

        PlaybackLocation Location { get; }

        List<CastDevice> GetAvailableDevices();

        void SelectDevice(CastDevice device);

        void Play();

        void Pause();

        void SeekTo(long milliseconds);

        void SetMute(bool mute);

        void StopCasting();
    }
}
