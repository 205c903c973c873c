/*
 * Builds, in code, a page listing the contacts an album or folder is shared with, bound to a
 * ManageSharingViewModel it creates itself. When the list is empty, a panel in the same grid row
 * shows album or folder wording picked by IsAlbum. Row taps, back presses and pull-to-refresh go
 * to view model commands, and the busy flag ends the refresh spinner.
 */
namespace Lorvevo.Views;

using System.ComponentModel;
using Lorvevo.ViewModels;
using Lorvevo.Views.Base;
using Lorvevo.Views.NavBars;
using Microsoft.Maui.Controls.Internals;

/// <summary>
/// Manage Sharing Page
/// </summary>
public partial class ManageSharingPage : BaseContentPage
{
    private ManageSharingViewModel viewModel;

    /// <summary>
    /// Constructor
    /// </summary>
    public ManageSharingPage()
    {
        this.InitializeComponent();

        // Must follow InitializeComponent, which creates the view model and assigns ListManage.
        this.viewModel = (ManageSharingViewModel)this.BindingContext;
        this.viewModel.PropertyChanged += this.OnPropertyChanged;
        this.ListManage.ItemTapped += (s, e) => this.viewModel.OptionsTappedCommand.Execute(e.Item);
    }

    /// <inheritdoc/>
    protected override void OnAppearing()
    {
        base.OnAppearing();
    }

    /// <inheritdoc/>
    protected override bool OnBackButtonPressed()
    {
        if (this.viewModel.IsBusy == false)
        {
            this.viewModel.BackCommand.Execute(null);
        }

        // Returning true always swallows the system back press, so navigation happens only through
        // BackCommand, which is skipped while busy.
        return true;
    }

    /// <inheritdoc/>
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
    }

    /// <summary>
    /// Builds the page layout
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
        NameScope.SetNameScope(this, nameScope);
        nameScope.RegisterName("ManageSharePage", this);
        if (this.StyleId == null)
        {
            this.StyleId = "ManageSharePage";
        }

        this.Style = this.GetStaticResource<Style>("ContentPageBWBackground");
        this.BindingContext = new ManageSharingViewModel();

        var grid = new Grid
        {
            RowSpacing = 0,
            VerticalOptions = LayoutOptions.Fill,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto),
            },
        };
        grid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Colors.White, Colors.Black);

        grid.Add(new GoBackNavBar(), 0, 0);

        var albumNameLabel = new Label
        {
            FontFamily = "BeVietnam-Bold",
            FontSize = 20,
            TextColor = this.GetStaticResource<Color>("OkColor"),
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
            MinimumHeightRequest = 34,
            MaxLines = 3,
            LineBreakMode = LineBreakMode.TailTruncation,
            Margin = new Thickness(0, 10, 0, 0),
        };
        albumNameLabel.SetBinding(Label.TextProperty, new Binding("AlbumName"));
        grid.Add(albumNameLabel, 0, 1);

        var sharedWithLabel = new Label
        {
            Text = Core.Resources.CommonStrings.manage_sharing_shared_with,
            FontFamily = "BeVietnam-Regular",
            FontSize = 20,
            Style = this.GetStaticResource<Style>("LabelsBWTextColor"),
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
            HeightRequest = 32,
            Margin = new Thickness(0, 0, 0, 15),
        };
        sharedWithLabel.SetBinding(
            VisualElement.IsVisibleProperty,
            new Binding("AllContacts", converter: this.GetStaticResource<IValueConverter>("TrueIfListHasItems")));
        grid.Add(sharedWithLabel, 0, 2);

        var contactsList = this.ListManage = new ListView(ListViewCachingStrategy.RecycleElement)
        {
            BackgroundColor = Colors.Transparent,
            SelectionMode = ListViewSelectionMode.None,
            SeparatorVisibility = SeparatorVisibility.None,
            IsPullToRefreshEnabled = true,
            Margin = new Thickness(11, 0, 11, 5),
            RowHeight = 70,
            ItemTemplate = new DataTemplate(this.LoadDataTemplate),
        };
        contactsList.SetBinding(
            VisualElement.IsVisibleProperty,
            new Binding("AllContacts", converter: this.GetStaticResource<IValueConverter>("TrueIfListHasItems")));
        contactsList.SetBinding(ListView.ItemsSourceProperty, new Binding("AllContacts"));
        contactsList.SetBinding(ListView.RefreshCommandProperty, new Binding("RefreshCommand"));
        contactsList.SetBinding(ListView.IsRefreshingProperty, new Binding("IsRefreshing"));
        grid.Add(contactsList, 0, 3);

        var emptyLayout = new StackLayout
        {
            Orientation = StackOrientation.Vertical,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Spacing = 10,
            Margin = new Thickness(32, 0, 32, 0),
        };
        emptyLayout.SetBinding(
            VisualElement.IsVisibleProperty,
            new Binding("AllContacts", converter: this.GetStaticResource<IValueConverter>("TrueIfListEmpty")));

        var albumImage = new Image { HorizontalOptions = LayoutOptions.Center };
        albumImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAlbum"));
        albumImage.SetAppTheme<ImageSource>(Image.SourceProperty, "album_shared_big_gray.png", "album_shared_big_white.png");
        emptyLayout.Children.Add(albumImage);

        var folderImage = new Image { HorizontalOptions = LayoutOptions.Center };
        folderImage.SetBinding(
            VisualElement.IsVisibleProperty,
            new Binding("IsAlbum", converter: this.GetStaticResource<IValueConverter>("Negate")));
        folderImage.SetAppTheme<ImageSource>(Image.SourceProperty, "folder_shared_big_gray.png", "folder_shared_big_white.png");
        emptyLayout.Children.Add(folderImage);

        var albumEmptyTitle = new Label
        {
            Text = Core.Resources.CommonStrings.manage_sharing_empty_title,
            FontFamily = "BeVietnam-ExtraBold",
            FontSize = 25,
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            Style = this.GetStaticResource<Style>("LabelsGWTextColor"),
        };
        albumEmptyTitle.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAlbum"));
        emptyLayout.Children.Add(albumEmptyTitle);

        var albumEmptyText = new Label
        {
            Text = Core.Resources.CommonStrings.manage_sharing_empty_text,
            FontFamily = "BeVietnam-Regular",
            TextColor = this.GetStaticResource<Color>("TextGray"),
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            LineHeight = 1.25,
            FontSize = 15,
        };
        albumEmptyText.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsAlbum"));
        emptyLayout.Children.Add(albumEmptyText);

        var folderEmptyTitle = new Label
        {
            Text = Core.Resources.CommonStrings.manage_sharing_empty_folder_title,
            FontFamily = "BeVietnam-ExtraBold",
            FontSize = 25,
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            Style = this.GetStaticResource<Style>("LabelsGWTextColor"),
        };
        folderEmptyTitle.SetBinding(
            VisualElement.IsVisibleProperty,
            new Binding("IsAlbum", converter: this.GetStaticResource<IValueConverter>("Negate")));
        emptyLayout.Children.Add(folderEmptyTitle);

        var folderEmptyText = new Label
        {
            Text = Core.Resources.CommonStrings.manage_sharing_empty_folder_text,
            FontFamily = "BeVietnam-Regular",
            TextColor = this.GetStaticResource<Color>("TextGray"),
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            LineHeight = 1.25,
            FontSize = 15,
        };
        folderEmptyText.SetBinding(
            VisualElement.IsVisibleProperty,
            new Binding("IsAlbum", converter: this.GetStaticResource<IValueConverter>("Negate")));
        emptyLayout.Children.Add(folderEmptyText);

        grid.Add(emptyLayout, 0, 3);

        var shareButton = new Button
        {
            BackgroundColor = this.GetStaticResource<Color>("OkColor"),
            TextTransform = TextTransform.Uppercase,
            HeightRequest = 50,
            CornerRadius = 10,
            HorizontalOptions = LayoutOptions.Fill,
            Padding = new Thickness(15, 0, 15, 0),
            FontFamily = "BeVietnam-Bold",
            FontSize = 15,
            TextColor = Colors.White,
            Text = Core.Resources.CommonStrings.manage_sharing_share_contacts,
            Margin = new Thickness(15, 15, 15, 25),
        };
        shareButton.SetBinding(Button.CommandProperty, new Binding("ShareContactsCommand"));
        grid.Add(shareButton, 0, 4);

        this.Content = grid;
    }

    /// <summary>
    /// Looks up a static resource in the page, then in the application
    /// </summary>
    /// <typeparam name="T">The resource type</typeparam>
    /// <param name="key">The resource key</param>
    /// <returns>The resource, or the default value when not found</returns>
    private T GetStaticResource<T>(string key)
    {
        // Page resources win over application ones, and a found value of the wrong type makes the
        // cast throw.
        if (this.Resources.TryGetValue(key, out var value))
        {
            return (T)value;
        }

        if (Application.Current is not null && Application.Current.Resources.TryGetValue(key, out value))
        {
            return (T)value;
        }

        return default!;
    }

    /// <summary>
    /// Is called when a property has been changed
    /// </summary>
    /// <param name="sender">The sender</param>
    /// <param name="e">The event arguments</param>
    private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Compares against the string "IsBusy", which matches the view model's property name.
        if (e.PropertyName is not nameof(this.IsBusy))
        {
            return;
        }

        if (this.viewModel?.IsBusy == false)
        {
            this.ListManage.IsRefreshing = false;
        }
    }
}
