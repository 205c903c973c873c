/*
 * Builds the sync settings page in code as a seven-row grid bound to a new SyncSettingsViewModel.
 * Paired controls share rows 0, 1 and 6, and their visibility is bound to FirstUse in opposite
 * senses, so only one of each pair shows. Resources are looked up on the page first, then
 * application-wide.
 */
using Lorvevo.Core.Resources;
using Lorvevo.ViewModels;
using Lorvevo.Views.Base;
using Lorvevo.Views.CustomViews;
using Lorvevo.Views.NavBars;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace Lorvevo.Views;

public partial class SyncSettingsPage : BaseContentPage
{
    private const string FontRegular = "BeVietnam-Regular";

    public SyncSettingsPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Registers the page in its name scope, then builds every child before assigning Content.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
        NameScope.SetNameScope(this, nameScope);
        nameScope.RegisterName("MySyncSettingsPage", this);
        if (StyleId == null)
            StyleId = "MySyncSettingsPage";
        MySyncSettingsPage = this;

        BackgroundColor = GetResource<Color>("BottomBackgroundColor");
        BindingContext = new SyncSettingsViewModel();

        var negate = GetResource<IValueConverter>("Negate");
        var trueIfNull = GetResource<IValueConverter>("TrueIfNull");
        var false3True1 = GetResource<IValueConverter>("False3True1");
        var labelStyle = GetResource<Style>("LabelsBWTextColor");
        var okColor = GetResource<Color>("OkColor");

        var mainGrid = new Grid
        {
            RowSpacing = 0,
            VerticalOptions = LayoutOptions.Fill
        };
        mainGrid.SetAppThemeColor(VisualElement.BackgroundColorProperty, Colors.White, Colors.Black);
        mainGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        mainGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        mainGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        mainGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        mainGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        mainGrid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
        mainGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

        // Header
        var titleNavBar = new TitleNavBar();
        Grid.SetRow(titleNavBar, 0);
        titleNavBar.SetBinding(VisualElement.IsVisibleProperty, new Binding("FirstUse", converter: negate));
        mainGrid.Children.Add(titleNavBar);

        var navBar = new LorvevoNavBar();
        Grid.SetRow(navBar, 0);
        navBar.SetBinding(VisualElement.IsVisibleProperty, "FirstUse");
        mainGrid.Children.Add(navBar);

        var syncModeBar = new SyncModeBar();
        Grid.SetRow(syncModeBar, 1);
        syncModeBar.SetBinding(VisualElement.IsVisibleProperty, new Binding("FirstUse", converter: negate));
        mainGrid.Children.Add(syncModeBar);

        var syncDeviceLabel = new Label
        {
            HorizontalOptions = LayoutOptions.Center,
            MaxLines = 2,
            HorizontalTextAlignment = TextAlignment.Center,
            Text = CommonStrings.sync_settings_sync_device,
            FontFamily = FontRegular,
            FontSize = 20,
            Style = labelStyle,
            Margin = new Thickness(60, 10, 60, 0)
        };
        Grid.SetRow(syncDeviceLabel, 1);
        syncDeviceLabel.SetBinding(VisualElement.IsVisibleProperty, "FirstUse");
        mainGrid.Children.Add(syncDeviceLabel);

        var backupTitle = new TitleLabel
        {
            Margin = new Thickness(0, 20, 0, 15)
        };
        Grid.SetRow(backupTitle, 2);
        backupTitle.SetValue(TitleLabel.TitleProperty, CommonStrings.sync_settings_backup_process);
        mainGrid.Children.Add(backupTitle);

        // Backup options
        var optionsGrid = new Grid
        {
            ColumnSpacing = 0,
            IsClippedToBounds = true,
            RowSpacing = 10
        };
        Grid.SetRow(optionsGrid, 3);
        optionsGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        optionsGrid.RowDefinitions.Add(new RowDefinition(new GridLength(30)));
        optionsGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        optionsGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        optionsGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(48)));

        var allowRepeatedSwitch = new Switch
        {
            Margin = new Thickness(35, 0, 15, 0),
            VerticalOptions = LayoutOptions.Center,
            OnColor = okColor,
            ThumbColor = Colors.White
        };
        Grid.SetColumn(allowRepeatedSwitch, 0);
        allowRepeatedSwitch.SetBinding(Switch.IsToggledProperty, "AllowRepeated");
        optionsGrid.Children.Add(allowRepeatedSwitch);

        var allowRepeatedLabel = new Label
        {
            Text = CommonStrings.sync_settings_allow_repeated,
            VerticalOptions = LayoutOptions.Center,
            VerticalTextAlignment = TextAlignment.Center,
            MaxLines = 2,
            LineBreakMode = LineBreakMode.WordWrap,
            FontFamily = FontRegular,
            FontSize = 18,
            Style = labelStyle
        };
        Grid.SetColumn(allowRepeatedLabel, 1);
        optionsGrid.Children.Add(allowRepeatedLabel);

        var helpImage = new Image
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            Margin = new Thickness(4, 0, 0, 0)
        };
        Grid.SetColumn(helpImage, 2);
        helpImage.SetAppTheme<FileImageSource>(Image.SourceProperty, "help.png", "help_white.png");
        optionsGrid.Children.Add(helpImage);

        var helpButton = new Button
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Colors.Transparent,
            AutomationId = "RepeatedHelp"
        };
        Grid.SetColumn(helpButton, 2);
        helpButton.SetBinding(Button.CommandProperty, "RepeatedHelpCommand");
        optionsGrid.Children.Add(helpButton);

        var preferencesImage = new Image
        {
            Source = ImageSource.FromFile("preferences_primary.png"),
            Margin = new Thickness(22, 0, 0, 0),
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetRow(preferencesImage, 1);
        Grid.SetColumn(preferencesImage, 0);
        optionsGrid.Children.Add(preferencesImage);

        var moreOptionsLabel = new Label
        {
            Text = CommonStrings.sync_settings_more_options,
            VerticalOptions = LayoutOptions.Center,
            VerticalTextAlignment = TextAlignment.Center,
            MaxLines = 1,
            LineBreakMode = LineBreakMode.TailTruncation,
            FontFamily = FontRegular,
            FontSize = 18,
            TextColor = okColor
        };
        Grid.SetRow(moreOptionsLabel, 1);
        Grid.SetColumn(moreOptionsLabel, 1);
        optionsGrid.Children.Add(moreOptionsLabel);

        var nextImage = new Image
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start,
            Margin = new Thickness(4, 0, 0, 0),
            Source = ImageSource.FromFile("next_primary")
        };
        Grid.SetRow(nextImage, 1);
        Grid.SetColumn(nextImage, 2);
        optionsGrid.Children.Add(nextImage);

        var moreOptionsButton = new Button
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Colors.Transparent,
            AutomationId = "MoreOptions"
        };
        Grid.SetRow(moreOptionsButton, 1);
        Grid.SetColumn(moreOptionsButton, 0);
        Grid.SetColumnSpan(moreOptionsButton, 3);
        moreOptionsButton.SetBinding(Button.CommandProperty, "ShowMoreOptionsCommand");
        optionsGrid.Children.Add(moreOptionsButton);

        mainGrid.Children.Add(optionsGrid);

        // Folders
        var foldersTitle = new TitleLabel
        {
            Margin = new Thickness(0, 20, 0, 15)
        };
        Grid.SetRow(foldersTitle, 4);
        string foldersTitleText = null;
        if (DeviceInfo.Platform == DevicePlatform.iOS)
            foldersTitleText = CommonStrings.sync_settings_device_albums;
        else if (DeviceInfo.Platform == DevicePlatform.Android)
            foldersTitleText = CommonStrings.sync_settings_device_folders;
        foldersTitle.SetValue(TitleLabel.TitleProperty, foldersTitleText);
        mainGrid.Children.Add(foldersTitle);

        var syncFoldersList = new ListView
        {
            SeparatorVisibility = SeparatorVisibility.None,
            SelectionMode = ListViewSelectionMode.None,
            HasUnevenRows = true,
            ItemTemplate = new DataTemplate(LoadDataTemplate)
        };
        Grid.SetRow(syncFoldersList, 5);
        syncFoldersList.SetBinding(ListView.ItemsSourceProperty, "SyncFolders");
        mainGrid.Children.Add(syncFoldersList);

        var loadingIndicator = new ActivityIndicator
        {
            Color = GetResource<Color>("Gray"),
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Scale = 2
        };
        Grid.SetRow(loadingIndicator, 5);
        loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("SyncFolders", converter: trueIfNull));
        loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("SyncFolders", converter: trueIfNull));
        loadingIndicator.SetBinding(VisualElement.IsEnabledProperty, new Binding("SyncFolders", converter: trueIfNull));
        mainGrid.Children.Add(loadingIndicator);

        // Bottom bar
        var bottomBar = new Grid
        {
            ColumnSpacing = 0,
            HeightRequest = 60,
            BackgroundColor = GetResource<Color>("BottomBackgroundColor")
        };
        Grid.SetRow(bottomBar, 6);
        bottomBar.SetBinding(VisualElement.IsVisibleProperty, new Binding("FirstUse", converter: negate));
        bottomBar.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(2, GridUnitType.Star)));
        bottomBar.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(1)));
        bottomBar.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(1, GridUnitType.Star)));

        var cancelValidateBar = new CancelValidateBar();
        Grid.SetColumn(cancelValidateBar, 0);
        cancelValidateBar.SetBinding(Grid.ColumnSpanProperty, new Binding("HasFolders", converter: false3True1));
        bottomBar.Children.Add(cancelValidateBar);

        bottomBar.Children.Add(CreateSeparator());
        bottomBar.Children.Add(CreateStartSyncAction());

        mainGrid.Children.Add(bottomBar);

        // First use bottom bar
        var firstUseBar = new Grid
        {
            ColumnSpacing = 0,
            HeightRequest = 60,
            BackgroundColor = GetResource<Color>("BottomBackgroundColor")
        };
        Grid.SetRow(firstUseBar, 6);
        firstUseBar.SetBinding(VisualElement.IsVisibleProperty, "FirstUse");
        firstUseBar.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        firstUseBar.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(1)));
        firstUseBar.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));

        var skipAction = CreateAction("next_white.png", new Thickness(0, 4, 0, 3), CommonStrings.sync_settings_skip, "SkipCommand");
        Grid.SetColumn(skipAction, 0);
        skipAction.SetBinding(Grid.ColumnSpanProperty, new Binding("HasFolders", converter: false3True1));
        firstUseBar.Children.Add(skipAction);

        firstUseBar.Children.Add(CreateSeparator());
        firstUseBar.Children.Add(CreateStartSyncAction());

        mainGrid.Children.Add(firstUseBar);

        Content = mainGrid;
    }

    private BoxView CreateSeparator()
    {
        var separator = new BoxView
        {
            Color = GetResource<Color>("DarkerGray"),
            WidthRequest = 1,
            HeightRequest = 30,
            VerticalOptions = LayoutOptions.Center
        };
        // Hidden when HasFolders is false, together with the start-sync action.
        separator.SetBinding(VisualElement.IsVisibleProperty, "HasFolders");
        Grid.SetColumn(separator, 1);
        return separator;
    }

    /// <summary>
    /// A new instance is built for each bottom bar, since a view can have only one parent.
    /// </summary>
    private StackLayout CreateStartSyncAction()
    {
        var startSyncAction = CreateAction("upload_white.png", null, CommonStrings.sync_settings_start_sync, "StartSyncCommand");
        startSyncAction.SetBinding(VisualElement.IsVisibleProperty, "HasFolders");
        Grid.SetColumn(startSyncAction, 2);
        return startSyncAction;
    }

    /// <summary>
    /// A tap runs the view model command at commandPath; a null iconMargin keeps the image's
    /// default margin.
    /// </summary>
    private StackLayout CreateAction(string icon, Thickness? iconMargin, string text, string commandPath)
    {
        var action = new StackLayout
        {
            Spacing = 3,
            Orientation = StackOrientation.Vertical,
            VerticalOptions = LayoutOptions.Center
        };

        var tap = new TapGestureRecognizer();
        tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
        action.GestureRecognizers.Add(tap);

        var iconImage = new Image
        {
            Source = ImageSource.FromFile(icon)
        };
        if (iconMargin.HasValue)
            iconImage.Margin = iconMargin.Value;
        action.Children.Add(iconImage);

        action.Children.Add(new Label
        {
            Text = text,
            TextColor = Colors.White,
            HorizontalOptions = LayoutOptions.Center,
            FontFamily = FontRegular,
            FontSize = 10
        });

        return action;
    }

    private T GetResource<T>(string key)
    {
        // A page-level key overrides an app-level one; a missing key returns default(T), and a
        // wrong type throws on the cast.
        if (Resources.TryGetValue(key, out var value)
            || (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value)))
            return (T)value;
        return default;
    }
}
