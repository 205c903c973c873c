/*
 * Constructs a page whose layout is loaded from its paired XAML markup.
 */
using Mopups.Pages;

namespace Lorvevo.Views.Popups;

public partial class ShareContactsOptionsPage : BasePopupPage
{
    public ShareContactsOptionsPage()
    {
        // Named XAML elements stay null until this call runs.
        InitializeComponent();
    }
}
