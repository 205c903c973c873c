/*
 * Builds the contact-group creation page in code, binding a name entry, collapsible
 * selected-contact boxes, a search field and a refreshable contact list to the view model passed
 * to the constructor.
 */
using Lorvevo.Behaviors;
using Lorvevo.Core.Resources;
using Lorvevo.Helpers;
using Lorvevo.ViewModels;
using Lorvevo.Views.Base;
using Lorvevo.Views.CustomViews;
using Lorvevo.Views.NavBars;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Lorvevo.Views
{
    public partial class CreateContactGroupPage : BaseContentPage
    {
        private CreateContactGroupPage MyCreateGroupPage;
        private BoxesLayout BoxesView;
        private ListView ContactsList;

        public CreateContactGroupPage(CreateContactGroupViewModel viewModel)
        {
            BindingContext = viewModel;
            viewModel.MyPage = this;

            InitializeComponent();
            // ContactsList only exists once InitializeComponent has run, so the tap handler and
            // the view model's list reference must come after it.
            ContactsList.ItemTapped += ContactsList_ItemTapped;
            viewModel.SetListView(ContactsList);
        }

        private static T GetResource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }

        private void InitializeComponent()
        {
            MyCreateGroupPage = this;
            BoxesView = new BoxesLayout();
            ContactsList = new ListView(ListViewCachingStrategy.RecycleElement);

            BackgroundColor = GetResource<Color>("BottomBackgroundColor");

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
            mainGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            mainGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            mainGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            mainGrid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
            mainGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

            // Navigation bar
            var navBar = new GoBackNavBar();
            Grid.SetRow(navBar, 0);
            mainGrid.Children.Add(navBar);

            // Group name background
            var nameBackground = new BoxView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(nameBackground, 1);
            Grid.SetRowSpan(nameBackground, 2);
            nameBackground.SetAppThemeColor(BoxView.ColorProperty, GetResource<Color>("CancelGray"), GetResource<Color>("BottomBackgroundColor"));
            mainGrid.Children.Add(nameBackground);

            var groupNameLabel = new Label
            {
                Text = CommonStrings.create_group_name_group,
                FontFamily = "BeVietnam-Regular",
                FontSize = 20,
                HeightRequest = 32,
                Margin = new Thickness(15, 10, 15, 10),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = GetResource<Style>("LabelsBWTextColor")
            };
            Grid.SetRow(groupNameLabel, 1);
            mainGrid.Children.Add(groupNameLabel);

            var groupNameEntry = new UnderlinedEntry
            {
                Margin = new Thickness(15, 0, 15, 15)
            };
            Grid.SetRow(groupNameEntry, 2);
            groupNameEntry.SetBinding(UnderlinedEntry.ValueTextProperty, "GroupName");
            groupNameEntry.SetValue(UnderlinedEntry.PlaceholderTextProperty, CommonStrings.create_group_name_placeholder);
            mainGrid.Children.Add(groupNameEntry);

            // Selected contacts
            var selectedGrid = new Grid
            {
                IsClippedToBounds = true
            };
            Grid.SetRow(selectedGrid, 3);
            selectedGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("SelectedItems", converter: GetResource<IValueConverter>("TrueIfListHasItems")));
            selectedGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            var boxesRow = new RowDefinition();
            boxesRow.SetBinding(RowDefinition.HeightProperty, new Binding("BindingContext.MaxBoxesHeight", source: MyCreateGroupPage));
            selectedGrid.RowDefinitions.Add(boxesRow);
            selectedGrid.RowDefinitions.Add(new RowDefinition(new GridLength(10)));
            selectedGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            selectedGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

            var selectedLabel = new Label
            {
                Text = CommonStrings.share_contacts_selected_contacts,
                FontFamily = "BeVietnam-Regular",
                FontSize = 20,
                HeightRequest = 32,
                Margin = new Thickness(15, 10, 15, 10),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = GetResource<Style>("LabelsBWTextColor")
            };
            Grid.SetRow(selectedLabel, 0);
            selectedGrid.Children.Add(selectedLabel);

            var boxesScroll = new ScrollView
            {
                Orientation = ScrollOrientation.Vertical
            };
            Grid.SetRow(boxesScroll, 1);

            Grid.SetRow(BoxesView, 1);
            BoxesView.SetBinding(BoxesLayout.ItemsSourceProperty, "SelectedItems");
            BoxesView.HorizontalOptions = LayoutOptions.Fill;
            BoxesView.IsClippedToBounds = true;
            BoxesView.Margin = new Thickness(0);

            var removeBehavior = new EventToCommandBehavior();
            removeBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "ItemRemoveTapped");
            removeBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ItemRemoveTappedCommand");
            BoxesView.Behaviors.Add(removeBehavior);

            var sizeBehavior = new EventToCommandBehavior();
            sizeBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "SizeCalculated");
            sizeBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "BoxesSizeChanged");
            sizeBehavior.SetValue(EventToCommandBehavior.CommandParameterProperty, BoxesView);
            BoxesView.Behaviors.Add(sizeBehavior);

            boxesScroll.Content = BoxesView;
            selectedGrid.Children.Add(boxesScroll);

            var showLessButton = new Button
            {
                HeightRequest = 25,
                Text = CommonStrings.media_info_show_less,
                TextColor = GetResource<Color>("OkColor"),
                BackgroundColor = Colors.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(0),
                FontFamily = "BeVietnam-Regular",
                Margin = new Thickness(0, 0, 0, 10),
                FontSize = 15
            };
            Grid.SetRow(showLessButton, 3);
            showLessButton.SetBinding(VisualElement.IsVisibleProperty, "CanCollapse");
            showLessButton.SetBinding(Button.CommandProperty, "ShowLessCommand");
            selectedGrid.Children.Add(showLessButton);

            var showMoreButton = new Button
            {
                HeightRequest = 25,
                Text = CommonStrings.media_info_show_more,
                TextColor = GetResource<Color>("OkColor"),
                BackgroundColor = Colors.Transparent,
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(0),
                FontFamily = "BeVietnam-Regular",
                Margin = new Thickness(0, 0, 0, 10),
                FontSize = 15
            };
            Grid.SetRow(showMoreButton, 3);
            showMoreButton.SetBinding(VisualElement.IsVisibleProperty, "CanExpand");
            showMoreButton.SetBinding(Button.CommandProperty, "ShowMoreCommand");
            selectedGrid.Children.Add(showMoreButton);

            var divider = new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.Fill,
                Style = GetResource<Style>("DividerBWColor")
            };
            Grid.SetRow(divider, 4);
            selectedGrid.Children.Add(divider);

            mainGrid.Children.Add(selectedGrid);

            // Search
            var searchLabel = new Label
            {
                Text = CommonStrings.share_contacts_search_add,
                FontFamily = "BeVietnam-Regular",
                FontSize = 20,
                HeightRequest = 32,
                Margin = new Thickness(25, 10, 25, 10),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = GetResource<Style>("LabelsBWTextColor")
            };
            Grid.SetRow(searchLabel, 4);
            mainGrid.Children.Add(searchLabel);

            var searchGrid = new Grid
            {
                Margin = new Thickness(24, 0, 24, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(searchGrid, 5);
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));

            var searchEntry = new UnderlinedEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(searchEntry, 0);
            searchEntry.SetBinding(UnderlinedEntry.ValueTextProperty, "SearchText");
            searchEntry.SetValue(UnderlinedEntry.PlaceholderTextProperty, CommonStrings.share_contacts_entry_placeholder);
            searchGrid.Children.Add(searchEntry);

            var clearSearchButton = new Button
            {
                ImageSource = ImageSource.FromFile("cancel.png"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(7, 0, 0, 0),
                BackgroundColor = Colors.Transparent,
                Padding = new Thickness(5, 10, 5, 10)
            };
            Grid.SetColumn(clearSearchButton, 1);
            clearSearchButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("SearchText", converter: GetResource<IValueConverter>("TrueIfNotNull")));
            clearSearchButton.SetBinding(Button.CommandProperty, "ClearSearchCommand");
            searchGrid.Children.Add(clearSearchButton);

            mainGrid.Children.Add(searchGrid);

            var searchCaption = new Label
            {
                Text = CommonStrings.share_contacts_entry_caption,
                FontFamily = "BeVietnam-Regular",
                FontSize = 12,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Start,
                TextColor = GetResource<Color>("OkColor"),
                Margin = new Thickness(24, -2, 24, 5)
            };
            Grid.SetRow(searchCaption, 6);
            mainGrid.Children.Add(searchCaption);

            // Contacts
            var contactsHeader = new ContactsHeaderView
            {
                Margin = new Thickness(11, 11, 11, 9)
            };
            Grid.SetRow(contactsHeader, 7);
            contactsHeader.SetBinding(VisualElement.IsVisibleProperty, new Binding("Contacts", converter: GetResource<IValueConverter>("TrueIfListNullOrHasItems")));
            mainGrid.Children.Add(contactsHeader);

            Grid.SetRow(ContactsList, 8);
            ContactsList.BackgroundColor = Colors.Transparent;
            ContactsList.SelectionMode = ListViewSelectionMode.None;
            ContactsList.SeparatorVisibility = SeparatorVisibility.None;
            ContactsList.IsPullToRefreshEnabled = true;
            ContactsList.Margin = new Thickness(11, 0, 11, 5);
            ContactsList.SetBinding(ListView.ItemsSourceProperty, "ContactsFiltered");
            ContactsList.SetBinding(ListView.RefreshCommandProperty, "RefreshCommand");
            ContactsList.RowHeight = 70;
            ContactsList.SetBinding(ListView.IsRefreshingProperty, "IsRefreshing");
            ContactsList.ItemTemplate = new DataTemplate(CreateContactCell);
            mainGrid.Children.Add(ContactsList);

            // Empty state
            var emptyStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 10,
                Margin = new Thickness(32, 0, 32, 0)
            };
            Grid.SetRow(emptyStack, 7);
            Grid.SetRowSpan(emptyStack, 2);
            emptyStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("ContactsFiltered", converter: GetResource<IValueConverter>("TrueIfListEmpty")));

            var emptyImage = new Image
            {
                HorizontalOptions = LayoutOptions.Center
            };
            emptyImage.SetAppTheme<ImageSource>(Image.SourceProperty, ImageSource.FromFile("contact_big_gray.png"), ImageSource.FromFile("contact_big_white.png"));
            emptyStack.Children.Add(emptyImage);

            var emptyTitle = new Label
            {
                Text = CommonStrings.contacts_empty_title,
                FontFamily = "BeVietnam-ExtraBold",
                FontSize = 25,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = GetResource<Style>("LabelsGWTextColor")
            };
            emptyStack.Children.Add(emptyTitle);

            var emptySearchText = new Label
            {
                Text = CommonStrings.contacts_empty_search_text,
                FontFamily = "BeVietnam-Regular",
                TextColor = GetResource<Color>("TextGray"),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                LineHeight = 1.25,
                FontSize = 15
            };
            emptySearchText.SetBinding(VisualElement.IsVisibleProperty, "HasFilter");
            emptyStack.Children.Add(emptySearchText);

            var emptyText = new Label
            {
                Text = CommonStrings.contacts_empty_text,
                FontFamily = "BeVietnam-Regular",
                TextColor = GetResource<Color>("TextGray"),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                LineHeight = 1.25,
                FontSize = 15
            };
            emptyText.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasFilter", converter: GetResource<IValueConverter>("Negate")));
            emptyStack.Children.Add(emptyText);

            mainGrid.Children.Add(emptyStack);

            // Bottom bar
            var bottomBar = new CancelValidateBar();
            Grid.SetRow(bottomBar, 9);
            mainGrid.Children.Add(bottomBar);

            Content = mainGrid;
        }
    }
}
