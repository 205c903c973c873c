using Android.Graphics;
using Android.Views;
using Lorvevo.Maui;
using Lorvevo.Services;

namespace Lorvevo.Maui.Droid.Services
{
    /// <summary>
    /// Hide and Show work as a pair. Below API 30, Show restores the flags saved by the last Hide.
    /// </summary>
    public class StatusBarChanger : IStatusBarChanger
    {
        private WindowManagerFlags _originalFlags;

        public void HideStatusBar()
        {
            Android.App.Activity activity = MainActivity.Current;

            if (OperatingSystem.IsAndroidVersionAtLeast(30)) // Android 11 (API 30) ou plus
            {
                // The controller can be null. The navigation bar is then left as is, while the
                // window settings below still apply.
                IWindowInsetsController controller = activity.Window.InsetsController;

                // Permet de dessiner sous les barres système
                activity.Window.SetDecorFitsSystemWindows(false);

                // Active l'affichage en plein écran
                activity.Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);

                // Cache la barre de navigation
                controller?.Hide(WindowInsets.Type.NavigationBars());
            }
            else
            {
                WindowManagerLayoutParams attrs = activity.Window.Attributes;
                // Saved before Fullscreen is added so ShowStatusBar can restore them. A second
                // Hide without a Show in between would save flags that already contain Fullscreen.
                _originalFlags = attrs.Flags;
                attrs.Flags |= WindowManagerFlags.Fullscreen;
                // Assigning Attributes back is what makes the window apply the edited flags.
                activity.Window.Attributes = attrs;
                activity.Window.SetStatusBarColor(Android.Graphics.Color.Black);
            }
        }

        public void ShowStatusBar()
        {
            Android.App.Activity activity = MainActivity.Current;
            if (activity == null) return;

            if (OperatingSystem.IsAndroidVersionAtLeast(30)) // Android 11 (API 30) ou plus
            {
                IWindowInsetsController controller = activity.Window.InsetsController;

                // Réinitialise pour ne pas dessiner sous les barres système
                activity.Window.SetDecorFitsSystemWindows(true);

                // Quitte l'affichage en plein écran
                activity.Window.ClearFlags(WindowManagerFlags.Fullscreen);

                // Affiche la barre de navigation
                controller?.Show(WindowInsets.Type.NavigationBars());
            }
            else
            {
                WindowManagerLayoutParams attrs = activity.Window.Attributes;
                // If HideStatusBar has not run on this path, the field still holds its default
                // value.
                attrs.Flags = _originalFlags;
                activity.Window.Attributes = attrs;
                activity.Window.SetStatusBarColor(Android.Graphics.Color.White);
            }
        }
    }
}
