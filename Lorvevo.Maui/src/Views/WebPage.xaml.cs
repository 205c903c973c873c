using Lorvevo.Views.Base;

namespace Lorvevo.Views;

public partial class WebPage : BaseContentPage
{
    public WebPage()
    {
        InitializeComponent();
    }
}
