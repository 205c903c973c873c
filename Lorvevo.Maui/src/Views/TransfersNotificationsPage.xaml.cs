using Lorvevo.Views.Base;

namespace Lorvevo.Views
{
    public partial class TransfersNotificationsPage : BaseContentPage
    {
        public TransfersNotificationsPage()
        {
            InitializeComponent();
        }
    }
}
