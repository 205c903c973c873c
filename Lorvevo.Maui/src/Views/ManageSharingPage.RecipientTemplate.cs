/*
 * Builds each row of the recipients list in code. A three-column grid holds an icon, the name and
 * e-mail, and an options button, and is wrapped in a frame inside a ViewCell. The row's views bind
 * to the item's IsGroup, Label and Email. The options button binds to the page view model's
 * command and passes the row item as its parameter.
 */
namespace Lorvevo.Views;


/// <summary>
/// Manage Sharing Page: the recipients list (item template of ManageSharingPage.xaml)
/// </summary>
public partial class ManageSharingPage
{
    private ListView ListManage;

    /// <summary>
    /// Builds one recipient row: group or contact icon, name, e-mail and the options button
    /// </summary>
    /// <returns>The row cell</returns>
    private object LoadDataTemplate()
    {
        // Fixed columns of 55 and 45 units hold the icon and the button; the middle column takes
        // the rest of the width.
        var rowGrid = new Grid
        {
            ColumnSpacing = 0,
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(55)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(45)),
            },
        };
        // The light theme background is AlmostWhite and the dark one DarkPopupBackground.
        rowGrid.SetAppThemeColor(
            VisualElement.BackgroundColorProperty,
            this.GetStaticResource<Color>("AlmostWhite"),
            this.GetStaticResource<Color>("DarkPopupBackground"));

        var groupImage = new Image { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
        // Both icons share column 0; the group icon follows IsGroup, and the contact icon follows
        // the same value through the Negate converter.
        groupImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsGroup"));
        groupImage.SetAppTheme<ImageSource>(Image.SourceProperty, "group.png", "group_white.png");
        rowGrid.Add(groupImage, 0, 0);

        var contactImage = new Image { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
        contactImage.SetBinding(
            VisualElement.IsVisibleProperty,
            new Binding("IsGroup", converter: this.GetStaticResource<IValueConverter>("Negate")));
        contactImage.SetAppTheme<ImageSource>(Image.SourceProperty, "contact.png", "contact_white.png");
        rowGrid.Add(contactImage, 0, 0);

        var texts = new StackLayout
        {
            Orientation = StackOrientation.Vertical,
            Spacing = 0,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Fill,
        };
        var nameLabel = new Label
        {
            Style = this.GetStaticResource<Style>("LabelsBWTextColor"),
            FontFamily = "BeVietnam-Regular",
            FontSize = 16,
            MaxLines = 1,
            LineBreakMode = LineBreakMode.TailTruncation,
        };
        nameLabel.SetBinding(Label.TextProperty, new Binding("Label"));
        // Visibility comes from Label through the FalseIsNullOrEmpty converter; the e-mail line
        // below uses Email the same way.
        nameLabel.SetBinding(
            VisualElement.IsVisibleProperty,
            new Binding("Label", converter: this.GetStaticResource<IValueConverter>("FalseIsNullOrEmpty")));
        texts.Children.Add(nameLabel);

        var emailLabel = new Label
        {
            TextColor = this.GetStaticResource<Color>("OkColor"),
            FontFamily = "BeVietnam-Regular",
            FontSize = 16,
            MaxLines = 1,
            LineBreakMode = LineBreakMode.TailTruncation,
        };
        emailLabel.SetBinding(Label.TextProperty, new Binding("Email"));
        emailLabel.SetBinding(
            VisualElement.IsVisibleProperty,
            new Binding("Email", converter: this.GetStaticResource<IValueConverter>("FalseIsNullOrEmpty")));
        texts.Children.Add(emailLabel);
        rowGrid.Add(texts, 1, 0);

        // The menu icon and a transparent button overlap in column 2; the button is added later,
        // so it is drawn on top and receives the tap.
        rowGrid.Add(new Image { Source = "menu.png", VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center }, 2, 0);
        var optionsButton = new Button { BackgroundColor = Colors.Transparent, StyleId = "options" };
        // The source is the page, so the command comes from the page's view model, not from the
        // row item; the row item itself, bound with ".", is the parameter.
        optionsButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.OptionsTappedCommand", source: this));
        optionsButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
        rowGrid.Add(optionsButton, 2, 0);

        // The 6-unit bottom margin separates consecutive rows.
        var frame = new Frame
        {
            Content = rowGrid,
            HasShadow = false,
            Padding = 0,
            Margin = new Thickness(0, 0, 0, 6),
            CornerRadius = 4,
        };
        return new ViewCell { View = frame };
    }
}
