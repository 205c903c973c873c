/*
 * Frame-based view whose content is defined entirely in its paired XAML.
 */
namespace Lorvevo.Views.CustomViews;

public partial class ListHeaderView : Frame
{
    public ListHeaderView()
    {
        // Loads the XAML-declared content; without this call the frame stays empty.
        InitializeComponent();
    }
}
