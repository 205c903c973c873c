using Lorvevo.Views.Base;

namespace Lorvevo.Views
{
    public partial class NotificationsSettingsPage : BaseContentPage
    {
        public NotificationsSettingsPage()
        {
            // All content is built by InitializeComponent; the class adds no behaviour.
            InitializeComponent();
        }
    }
}
