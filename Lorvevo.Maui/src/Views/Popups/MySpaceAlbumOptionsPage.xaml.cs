/*
 * Code-behind for a popup page whose constructor only builds its XAML-declared layout.
 */
namespace Lorvevo.Views.Popups
{
  public partial class MySpaceAlbumOptionsPage : BasePopupPage
  {
    public MySpaceAlbumOptionsPage()
    {
      // Generated from the XAML; named controls stay null until this runs.
      InitializeComponent();
    }
  }
}
