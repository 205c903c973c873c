namespace Lorvevo.Views.CustomViews;

/// <summary>
/// The button for connecting to the Chromecast app
/// </summary>
public class ChromecastButton : View
{
    /// <summary>
    /// Constructor
    /// </summary>
    public ChromecastButton()
    {
    }

    /// <summary>
    /// Manage the button tapping
    /// </summary>
    public void Tap()
    {
        // Does nothing when no handler is attached; handlers receive null event args, so they must
        // not read them.
        this.Tapped?.Invoke(this, null);
    }

    /// <summary>
    /// Event allowing to manage the button tapping
    /// </summary>
    public event EventHandler Tapped;
}
