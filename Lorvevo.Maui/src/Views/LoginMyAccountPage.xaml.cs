/*
 * Page code-behind that builds its XAML-declared layout when constructed.
 */
namespace Lorvevo.Views
{
    using Lorvevo.Views.Base;
    
    
    public partial class LoginMyAccountPage : BaseContentPage
    {
        
        public LoginMyAccountPage()
        {
            // Named XAML elements stay null until this generated loader runs.
            InitializeComponent();
        }
    }
}
