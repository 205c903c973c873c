/*
 * Lets pages control the status bar. The colour choice goes out as a message on the default
 * WeakReferenceMessenger, and the IStatusBarChanger service, when registered, shows or hides the
 * bar.
 */
using CommunityToolkit.Mvvm.Messaging;
using Lorvevo.Maui.Messages;
using Lorvevo.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Graphics;

namespace Lorvevo.Views.Base
{
    public partial class BaseContentPage
    {
        // Barre d'état claire (fond blanc) ou sombre, affichée ou masquée
        protected void DisplayStatusBarColor(Color color, bool visible)
        {
            // Only exact white maps to White; any other colour, light or dark, is sent as Black.
            WeakReferenceMessenger.Default.Send(new SetStatusColorMessage(Colors.White.Equals(color) ? SetStatusColorMessage.StatusColor.White : SetStatusColorMessage.StatusColor.Black));

            var statusBarChanger = App.Services?.GetService<IStatusBarChanger>();
            if (visible)
                statusBarChanger?.ShowStatusBar();
            else
                statusBarChanger?.HideStatusBar();
        }
    }
}
