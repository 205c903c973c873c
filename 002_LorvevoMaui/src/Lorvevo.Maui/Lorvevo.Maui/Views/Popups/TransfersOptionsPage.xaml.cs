using Lorvevo.Core.Services.Sync;
using Lorvevo.Mobile.Services.Navigation;

namespace Lorvevo.Views.Popups;

public partial class TransfersOptionsPage : BasePopupPage
{
    public TransfersOptionsPage()
	{
		InitializeComponent();
	}
}
