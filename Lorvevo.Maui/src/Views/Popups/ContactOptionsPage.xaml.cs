/*
 * Defines a BasePopupPage subclass whose content comes entirely from its XAML markup.
 */
namespace Lorvevo.Views.Popups;

public partial class ContactOptionsPage : BasePopupPage
{
    public ContactOptionsPage()
    {
        // Builds the controls declared in the paired XAML file.
        InitializeComponent();
    }
}
