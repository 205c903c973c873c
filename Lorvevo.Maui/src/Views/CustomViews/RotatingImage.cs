/*
 * Keeps a rotating flag and a cancellation source in step with the image's IsVisible property.
 * Becoming visible calls StartRotating, and hiding calls StopRotating, which clears the flag and
 * cancels the current source.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace Lorvevo.Views.CustomViews; 

public class RotatingImage : Image {
    
    private bool _rotating;
    private CancellationTokenSource _cts;
    
    protected override void OnPropertyChanged([CallerMemberName] string propertyName = null) {
        base.OnPropertyChanged(propertyName);

        if (propertyName.Equals(nameof(IsVisible))) {
            if (this.IsVisible)
                StartRotating();
            else 
                StopRotating();
        }
    }
    
    private void StopRotating() {
        _rotating = false;
        _cts?.Cancel();
    }

    /// <summary>
    /// Each start disposes the previous source and creates a new one before the flag check. A
    /// repeated start while already rotating therefore still replaces the source.
    /// </summary>
    private void StartRotating() {
        _cts?.Dispose();
        _cts = new CancellationTokenSource();
        var token = _cts.Token;

        if(_rotating)
            return;

        _rotating = true;
    }
}
