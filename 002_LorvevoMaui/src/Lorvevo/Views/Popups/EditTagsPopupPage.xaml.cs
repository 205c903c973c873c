namespace Lorvevo.Views.Popups;

using Lorvevo.ViewModels.ViewPopups;

public partial class EditTagsPopupPage : BasePopupPage
{
	public EditTagsPopupPage()
	{
		InitializeComponent();
	}

    protected override void OnAppearing()
    {
        base.OnAppearing();
        Padding = new Thickness(33, 0, 33, 0);
    }

}
