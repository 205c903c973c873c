using System;
using Microsoft.Maui.Graphics;

namespace Lorvevo.Views.CustomViews;

/// <summary>
/// Detects no gestures itself; events fire only when something calls Tap or LongPress.
/// </summary>
public class TappableGrid : Grid
{
    #region Event

    #region LongPressed

    /// <summary>
    /// LongPressed event handler
    /// </summary>
    public event EventHandler LongPressed;

    #endregion

    #region Tapped

    /// <summary>
    /// Tapped event handler
    /// </summary>
    public event EventHandler Tapped;

    #endregion

    #endregion
    #region Methods

    #region LongPress

    /// <summary>
    /// Launch LongPressed event
    /// </summary>
    public void LongPress()
    {
        // EventArgs is passed as null, so handlers must not read it.
        this.LongPressed?.Invoke(this, null);
    }

    #endregion

    #region Tap

    /// <summary>
    /// Launch Tapped event
    /// </summary>
    public void Tap()
    {
        this.Tapped?.Invoke(this, null);
    }

    #endregion

    #endregion
}
