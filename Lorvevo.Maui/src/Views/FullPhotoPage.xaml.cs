/*
 * Full-photo page without a status bar whose media carousel builds each item's view through
 * CreateMediaView.
 */
using System.Runtime.CompilerServices;
using Lorvevo.Views.Base;

namespace Lorvevo.Views;

public partial class FullPhotoPage : NoStatusBarPage
{
    public FullPhotoPage()
    {
        InitializeComponent();
        // Set after InitializeComponent, because MediaCarousel is only assigned once the XAML has
        // loaded.
        MediaCarousel.ItemTemplate = new DataTemplate(CreateMediaView);
    }

    private sealed partial class df
    {
        public df()
        {
        }
    }
}
