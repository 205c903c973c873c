namespace Lorvevo.Views.Popups;

public partial class AlbumSelectionOptionsPage : BasePopupPage
{
    /// <summary>
    /// Only loads the XAML content; the class has no behaviour of its own.
    /// </summary>
    public AlbumSelectionOptionsPage() => InitializeComponent();
}
