using Lorvevo.Core.Resources;

namespace Lorvevo.Views.Popups;

// Non clickable except help view because Mopups doesn't call the BackgroundInputTransparent
// property of the popup.
// It receives all tap events, blocking the application
// It also doesn't call the OnBackgroundClicked method.
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class OnlyHelpOptionsPage
    : BasePopupPage
{
    /// <summary>
    /// InitializeComponent builds the compiled XAML content; named elements stay null until it
    /// runs.
    /// </summary>
    public OnlyHelpOptionsPage() => InitializeComponent();
}
