using Lorvevo.Views.Base;

namespace Lorvevo.Views
{
    public partial class TransfersPage : BaseContentPage
    {
        public TransfersPage()
        {
            InitializeComponent();
        }
    }
}
