/*
 * Popup page code-behind whose constructor builds the compiled XAML layout.
 */
using Lorvevo.Core.Resources;
using Microsoft.Maui.Controls.Xaml;

namespace Lorvevo.Views.Popups;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SortingFoldersOptionsPage : BasePopupPage
{
    public SortingFoldersOptionsPage()
    {
        // Named XAML elements stay unset until this call runs.
        InitializeComponent();
    }
}
