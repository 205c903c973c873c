/*
 * A BaseContentPage whose constructor only builds the controls declared in its XAML.
 */
using Lorvevo.Views.Base;

namespace Lorvevo.Views
{
    public partial class LoginChooserPage : BaseContentPage
    {
        public LoginChooserPage()
        {
            InitializeComponent();
        }
    }
}
