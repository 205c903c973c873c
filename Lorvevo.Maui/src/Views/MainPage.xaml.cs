using CommunityToolkit.Mvvm.Messaging;
using Lorvevo.Core.Resources;
using Lorvevo.ViewModels;
using Microsoft.Extensions.Logging;

namespace Lorvevo.Views;

public partial class MainPage : TabbedPage
{
    /// <summary>
    /// Constructeur de la page principale
    /// </summary>
    public MainPage()
    {
        InitializeComponent();
        // Onglets Ma galerie et Contacts (pages uniques de l'appli), autour de Mon espace qui reste l'onglet d'ouverture
        Children.Insert(0, new NavigationPage(App.GetGalleryPage()) { Title = CommonStrings.bottom_bar_my_gallery, IconImageSource = "gallery_white.png" });
        // Index 2 relies on the insert at 0 above. The page declared in XAML has moved to index 1,
        // so Contacts lands after it.
        Children.Insert(2, new NavigationPage(App.GetContactsPage()) { Title = CommonStrings.bottom_bar_contact, IconImageSource = "network_white.png" });
        // Children[1] is that XAML page, which stays the tab shown at start.
        CurrentPage = Children[1];
    }

    /// <summary>
    /// Le chargement de données
    /// </summary>
    private async Task Init()
    {
        //Temps de latence au démarrage si l'on rentre du background
        while (App.CurrentUserPrefs == null) { await Task.Delay(10); }
        await App.InitTags();
    }

    /// <summary>
    /// Le OnAppearing de la page
    /// </summary>
    protected async override void OnAppearing()
    {
        base.OnAppearing();
        await UtilsMobile.CheckNotificationsPermissions(true);
        //Temps de latence au démarrage si l'on rentre du background
        while (App.CurrentUserPrefs == null) { await Task.Delay(10); }
        await App.InitTags();
    }

    /// <summary>
    /// Prévient la vue-modèle de l'onglet courant et trace le changement d'onglet
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void MyTabbedPage_CurrentPageChanged(object sender, EventArgs e)
    {
        Page p = this.CurrentPage;
        var np = p as NavigationPage;
        // A tab wrapped in a NavigationPage carries its view model on its current inner page.
        if (np != null) { p = np.CurrentPage; }
        if (p.BindingContext != null)
        {
            BaseViewModel vm = p.BindingContext as BaseViewModel;
            if (vm != null) { vm.OnTabAppearing(); }
        }

        // Logs the outer tab's Title, so a wrapped tab reports the NavigationPage title.
        App.Analytics.LogEvent("MainTabChanged", new Dictionary<string, string> { { "page", CurrentPage.Title } });
    }
}
