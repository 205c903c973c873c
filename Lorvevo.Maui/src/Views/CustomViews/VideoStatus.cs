/*
 * Playback states of a video view: not ready, playing or paused.
 */
namespace Lorvevo.Views.CustomViews
{
    public enum VideoStatus
    {
        NotReady,
        Playing,
        Paused
    }
}
