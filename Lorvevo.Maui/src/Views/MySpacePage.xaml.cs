using Lorvevo.Behaviors;
using Lorvevo.Core.Resources;
using Lorvevo.ViewModels;
using Lorvevo.Views.Base;
using Lorvevo.Views.CustomViews;
using Lorvevo.Views.NavBars;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using Mopups.Pages;

namespace Lorvevo.Views;

public partial class MySpacePage : BaseContentPage
{
    private MySpacePage MySpace;

    public MySpacePage()
    {
        InitializeComponent();
        DisplayStatusBarColor(Colors.White, true);

#if IOS
        Routing.RegisterRoute(nameof(MySpacePage), typeof(MySpacePage));
#endif
    }

    private void InitializeComponent()
    {
        INameScope nameScope = NameScope.GetNameScope(this) ?? new NameScope();
        NameScope.SetNameScope(this, nameScope);
        nameScope.RegisterName("MySpace", this);
        if (StyleId == null)
            StyleId = "MySpace";
        MySpace = this;

        Style = (Style)FindStaticResource("ContentPageBWBackground");
        BindingContext = new MySpaceViewModel();

        var rootLayout = new AbsoluteLayout
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };

        // Main content
        var mainGrid = new Grid
        {
            RowSpacing = 0,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            }
        };
        AbsoluteLayout.SetLayoutBounds(mainGrid, new Rect(0, 0, 1, 1));
        AbsoluteLayout.SetLayoutFlags(mainGrid, AbsoluteLayoutFlags.All);

        var mainNavBar = new MainNavBar();
        mainNavBar.SetBinding(VisualElement.IsVisibleProperty,
            new Binding("IsGuestSpace", converter: (IValueConverter)FindStaticResource("Negate")));
        mainGrid.Add(mainNavBar, 0, 0);

        var guestSpaceNavBar = new GuestSpaceNavBar();
        guestSpaceNavBar.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsGuestSpace"));
        mainGrid.Add(guestSpaceNavBar, 0, 0);

        var backupStatusBar = new BackupStatusBar();
        backupStatusBar.SetBinding(VisualElement.IsVisibleProperty,
            new Binding("IsGuestSpace", converter: (IValueConverter)FindStaticResource("Negate")));
        mainGrid.Add(backupStatusBar, 0, 1);

        var foldersBar = new FoldersBarLayout
        {
            HorizontalOptions = LayoutOptions.Fill,
            Margin = new Thickness(0, 10, 0, 0)
        };
        foldersBar.SetBinding(VisualElement.IsVisibleProperty,
            new Binding("FolderStack", converter: (IValueConverter)FindStaticResource("TrueIfListHasMoreThanOne")));
        foldersBar.SetBinding(FoldersBarLayout.ItemsSourceProperty, new Binding("FolderStack"));
        var folderTappedBehavior = new EventToCommandBehavior();
        folderTappedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "FolderTapped");
        folderTappedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("FolderTappedCommand"));
        foldersBar.Behaviors.Add(folderTappedBehavior);
        mainGrid.Add(foldersBar, 0, 2);

        var refreshView = new RefreshView
        {
            BackgroundColor = Colors.Transparent
        };
        refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsRefreshing"));
        refreshView.SetBinding(RefreshView.CommandProperty, new Binding("RefreshCommand"));

        var scrollView = new ScrollView
        {
            Orientation = ScrollOrientation.Vertical
        };

        var scrollContent = new Grid();

        // Folders and albums
        var spaceContent = new VerticalStackLayout();
        spaceContent.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasAlbumsOrFolders"));

        var foldersHeader = new SpaceHeader();
        foldersHeader.SetBinding(VisualElement.IsVisibleProperty,
            new Binding(".", converter: (IValueConverter)FindStaticResource("TrueIfNotNull")));
        foldersHeader.SetBinding(BindingContextProperty, new Binding("FoldersHeader"));
        spaceContent.Children.Add(foldersHeader);

        var folderRowsLayout = new VerticalStackLayout();
        folderRowsLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowFolders"));
        folderRowsLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("FolderRows"));
        BindableLayout.SetItemTemplate(folderRowsLayout, new DataTemplate(LoadFolderRowTemplate));
        spaceContent.Children.Add(folderRowsLayout);

        var albumsHeader = new SpaceHeader();
        albumsHeader.SetBinding(VisualElement.IsVisibleProperty,
            new Binding(".", converter: (IValueConverter)FindStaticResource("TrueIfNotNull")));
        albumsHeader.SetBinding(BindingContextProperty, new Binding("AlbumsHeader"));
        spaceContent.Children.Add(albumsHeader);

        var albumRowsLayout = new VerticalStackLayout();
        albumRowsLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowAlbums"));
        albumRowsLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("AlbumRows"));
        BindableLayout.SetItemTemplate(albumRowsLayout, new DataTemplate(LoadAlbumRowTemplate));
        spaceContent.Children.Add(albumRowsLayout);

        scrollContent.Children.Add(spaceContent);

        // No internet connection
        var noInternetGrid = new Grid
        {
            RowSpacing = 0,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            }
        };
        noInternetGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasNoInternet"));

        var noInternetImage = new Image
        {
            Source = ImageSource.FromFile("nothing_on_space.png"),
            HorizontalOptions = LayoutOptions.Center
        };
        noInternetGrid.Add(noInternetImage, 0, 1);

        var noInternetTitle = new Label
        {
            Text = CommonStrings.error_internet_connection,
            Style = (Style)FindStaticResource("LabelsGWTextColor"),
            Margin = new Thickness(30, 40, 30, 0),
            FontFamily = "BeVietnam-ExtraBold",
            FontSize = 25,
            HorizontalTextAlignment = TextAlignment.Center,
            HorizontalOptions = LayoutOptions.Center
        };
        noInternetGrid.Add(noInternetTitle, 0, 2);

        var noInternetText = new Label
        {
            Text = CommonStrings.my_space_empty_text,
            TextColor = (Color)FindStaticResource("TextGray"),
            HorizontalTextAlignment = TextAlignment.Center,
            LineHeight = 1.25,
            Margin = new Thickness(30, 5, 30, 0),
            FontFamily = "BeVietnam-Regular",
            FontSize = 15,
            HorizontalOptions = LayoutOptions.Center
        };
        noInternetGrid.Add(noInternetText, 0, 3);

        scrollContent.Children.Add(noInternetGrid);

        // Empty space
        var emptySpaceGrid = new Grid
        {
            RowSpacing = 0,
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            }
        };
        emptySpaceGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasNoAlbumsOrFolders"));
        emptySpaceGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Colors.White, Colors.Black);

        var emptySpaceImage = new Image
        {
            Source = ImageSource.FromFile("nothing_on_space.png"),
            HorizontalOptions = LayoutOptions.Center
        };
        emptySpaceGrid.Add(emptySpaceImage, 0, 1);

        var emptySpaceTitle = new Label
        {
            Text = CommonStrings.gallery_no_files_title,
            Style = (Style)FindStaticResource("LabelsGWTextColor"),
            Margin = new Thickness(30, 40, 30, 0),
            FontFamily = "BeVietnam-ExtraBold",
            FontSize = 25,
            HorizontalTextAlignment = TextAlignment.Center,
            HorizontalOptions = LayoutOptions.Center
        };
        emptySpaceGrid.Add(emptySpaceTitle, 0, 2);

        var addAlbumButton = new Grid
        {
            Margin = new Thickness(0, 50, 0, 0),
            HeightRequest = 30,
            HorizontalOptions = LayoutOptions.Center
        };
        var addAlbumTap = new TapGestureRecognizer();
        addAlbumTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("AddAlbumTappedCommand"));
        addAlbumButton.GestureRecognizers.Add(addAlbumTap);

        var addAlbumBackground = new BoxView();
        addAlbumBackground.SetBinding(VisualElement.IsVisibleProperty,
            new Binding("IsGuestSpace", converter: (IValueConverter)FindStaticResource("Negate")));
        addAlbumBackground.Color = (Color)FindStaticResource("BottomBackgroundColor");
        addAlbumBackground.HorizontalOptions = LayoutOptions.Fill;
        addAlbumBackground.VerticalOptions = LayoutOptions.Fill;
        addAlbumBackground.CornerRadius = new CornerRadius(10);
        addAlbumButton.Children.Add(addAlbumBackground);

        var addAlbumIcon = new Image();
        addAlbumIcon.SetBinding(VisualElement.IsVisibleProperty,
            new Binding("IsGuestSpace", converter: (IValueConverter)FindStaticResource("Negate")));
        addAlbumIcon.Source = ImageSource.FromFile("add_circle_white.png");
        addAlbumIcon.VerticalOptions = LayoutOptions.Center;
        addAlbumIcon.HorizontalOptions = LayoutOptions.Start;
        addAlbumIcon.Margin = new Thickness(9, 0, 0, 0);
        addAlbumButton.Children.Add(addAlbumIcon);

        var addAlbumLabel = new Label();
        addAlbumLabel.SetBinding(VisualElement.IsVisibleProperty,
            new Binding("IsGuestSpace", converter: (IValueConverter)FindStaticResource("Negate")));
        addAlbumLabel.Text = CommonStrings.add_album;
        addAlbumLabel.Margin = new Thickness(41, 0, 10, 0);
        addAlbumLabel.HeightRequest = 30;
        addAlbumLabel.TextColor = Colors.White;
        addAlbumLabel.VerticalOptions = LayoutOptions.Center;
        addAlbumLabel.FontFamily = "BeVietnam-Bold";
        addAlbumLabel.VerticalTextAlignment = TextAlignment.Center;
        addAlbumLabel.HorizontalOptions = LayoutOptions.Start;
        addAlbumLabel.FontSize = 12;
        addAlbumButton.Children.Add(addAlbumLabel);

        emptySpaceGrid.Add(addAlbumButton, 0, 3);

        scrollContent.Children.Add(emptySpaceGrid);

        scrollView.Content = scrollContent;
        refreshView.Content = scrollView;
        mainGrid.Add(refreshView, 0, 3);
        rootLayout.Children.Add(mainGrid);

        // Hint bubble
        var hintGrid = new Grid
        {
            RowSpacing = 0,
            ColumnSpacing = 0,
            RowDefinitions =
            {
                new RowDefinition(new GridLength(70)),
                new RowDefinition(GridLength.Star),
                new RowDefinition(new GridLength(20))
            }
        };
        hintGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowHint"));
        hintGrid.SetBinding(AbsoluteLayout.LayoutBoundsProperty, new Binding("HintBounds"));
        AbsoluteLayout.SetLayoutFlags(hintGrid, AbsoluteLayoutFlags.YProportional);

        var hintBackground = new BoxView
        {
            Color = (Color)FindStaticResource("OkColor"),
            WidthRequest = 186,
            CornerRadius = new CornerRadius(10)
        };
        Grid.SetRowSpan(hintBackground, 2);
        hintGrid.Add(hintBackground, 0, 0);

        var closeHintButton = new Button
        {
            ImageSource = ImageSource.FromFile("cancel_circle_white.png"),
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Start,
            BackgroundColor = Colors.Transparent,
            Margin = new Thickness(0, -2, -10, 0)
        };
        closeHintButton.SetBinding(Button.CommandProperty, new Binding("CloseHintCommand"));
        hintGrid.Add(closeHintButton, 0, 0);

        var hintIcon = new Image
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.End
        };
        hintIcon.SetBinding(Image.SourceProperty, new Binding("HintIconSource"));
        hintGrid.Add(hintIcon, 0, 0);

        var hintLabel = new Label
        {
            TextColor = Colors.White,
            FontFamily = "BeVietnam-Regular",
            FontSize = 14,
            LineHeight = 1.25,
            VerticalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(15, 10, 15, 15)
        };
        hintLabel.SetBinding(Label.TextProperty, new Binding("HintText"));
        hintGrid.Add(hintLabel, 0, 1);

        var hintPointer = new Image
        {
            Source = ImageSource.FromFile("triangle_down_medium_primary.png"),
            HorizontalOptions = LayoutOptions.Start
        };
        hintPointer.SetBinding(View.MarginProperty, new Binding("PointerMargin"));
        hintGrid.Add(hintPointer, 0, 2);

        rootLayout.Children.Add(hintGrid);

        Content = rootLayout;
    }

    private object FindStaticResource(string key)
    {
        if (Resources != null && Resources.TryGetValue(key, out var value))
            return value;
        if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;
        throw new KeyNotFoundException($"StaticResource not found for key {key}");
    }
}
