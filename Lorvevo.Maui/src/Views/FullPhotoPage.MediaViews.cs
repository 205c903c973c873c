/*
 * Builds, in code, the one-cell grid that shows a single media item on the full-photo page. It
 * holds a video player, a zoomable image, and overlays for the loading, unsupported,
 * failed-to-load and caption states. Each child sits in row 0, and its visibility is bound to
 * paths on the media item, which is the grid's own binding context. Commands are instead bound to
 * "BindingContext.…" with the page as source, so gestures reach the page's view model rather than
 * the item. Converters and colours come from FindResource, which looks in the page resources first
 * and then the application resources.
 */
using Lorvevo.Behaviors;
using Lorvevo.Core.Resources;
using Lorvevo.Views.Base;
using Lorvevo.Views.CustomViews;

namespace Lorvevo.Views;

public partial class FullPhotoPage : NoStatusBarPage
{
    #region MEDIA TEMPLATE

    /// <summary>
    /// Children are added in draw order, so later ones sit on top. The video is at the bottom, then
    /// the photo and the state overlays, and the caption is on top of everything.
    /// </summary>
    private Grid CreateMediaView()
    {
        var container = new Grid
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.Fill,
        };
        container.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

        var photo = new ZoomableImage { AutomationId = "Photo" };

        var tap = new TapGestureRecognizer();
        // Binding with the page as source resolves the command on the page's view model. Without
        // it, the path would resolve against the media item set as this grid's context.
        tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.TapCommand", source: this));
        container.GestureRecognizers.Add(tap);

        // The double tap passes the same ZoomableImage instance that SetUpPhoto configures, so the
        // command receives the actual image control.
        var doubleTap = new TapGestureRecognizer
        {
            NumberOfTapsRequired = 2,
            CommandParameter = photo,
        };
        doubleTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.DoubleTapCommand", source: this));
        container.GestureRecognizers.Add(doubleTap);

        container.Children.Add(CreateVideoPlayer());
        container.Children.Add(SetUpPhoto(photo));
        container.Children.Add(CreateLoadingIndicator());
        container.Children.Add(CreateUnsupportedLabel());
        container.Children.Add(CreateFailedToLoadView());
        container.Children.Add(CreateCaptionView());

        return container;
    }

    #endregion MEDIA TEMPLATE








    #region VIDEO PLAYER

    /// <summary>
    /// The player's visibility and source come from the media item through converters. The details
    /// flag and commands come from the page's view model.
    /// </summary>
    private CustomVideoPlayer CreateVideoPlayer()
    {
        var videoPlayer = new CustomVideoPlayer
        {
            AutomationId = "Video",
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            BackgroundColor = Colors.Black,
        };
        Grid.SetRow(videoPlayer, 0);
        // Paired with the MediaIsNotVideo binding on the photo, which decides which of the two
        // controls shows for an item.
        videoPlayer.SetBinding(VisualElement.IsVisibleProperty, new Binding(".", converter: (IValueConverter)FindResource("MediaIsVideo")));
        videoPlayer.SetBinding(CustomVideoPlayer.SourceProperty, new Binding(".", converter: (IValueConverter)FindResource("MediaToVideoSource")));
        videoPlayer.SetBinding(CustomVideoPlayer.IsShowingDetailsProperty, new Binding("BindingContext.ShowDetails", source: this));
        // Transport controls and autoplay are switched off. Playback and taps are left to the
        // bound commands.
        videoPlayer.SetValue(CustomVideoPlayer.AreTransportControlsEnabledProperty, false);
        videoPlayer.SetValue(CustomVideoPlayer.AutoPlayProperty, false);
        // Fires the view model's VideoPlayerChangedCommand whenever the player's binding context
        // changes, for example when the page moves to another item.
        videoPlayer.Behaviors.Add(CreateEventToCommandBehavior("BindingContextChanged", "BindingContext.VideoPlayerChangedCommand"));
        videoPlayer.Behaviors.Add(CreateEventToCommandBehavior("Tapped", "BindingContext.TapCommand"));
        return videoPlayer;
    }

    #endregion VIDEO PLAYER








    #region ZOOMABLE IMAGE

    /// <summary>
    /// Takes the photo instead of creating it, because CreateMediaView already needs the same
    /// instance as the double tap's CommandParameter.
    /// </summary>
    private ZoomableImage SetUpPhoto(ZoomableImage photo)
    {
        Grid.SetRow(photo, 0);
        photo.SetBinding(VisualElement.IsVisibleProperty, new Binding(".", converter: (IValueConverter)FindResource("MediaIsNotVideo")));
        photo.SetBinding(ZoomableImage.IsShowingDetailsProperty, new Binding("BindingContext.ShowDetails", source: this));
        photo.HorizontalOptions = LayoutOptions.Fill;
        photo.VerticalOptions = LayoutOptions.Fill;
        photo.Aspect = Aspect.AspectFit;
        // Notifies the view model through ImageControlChangedCommand when this image gets a new
        // media item.
        photo.Behaviors.Add(CreateEventToCommandBehavior("BindingContextChanged", "BindingContext.ImageControlChangedCommand"));
        photo.Behaviors.Add(CreateEventToCommandBehavior("Tapped", "BindingContext.TapCommand"));
        return photo;
    }

    #endregion ZOOMABLE IMAGE








    #region STATES

    private Frame CreateLoadingIndicator()
    {
        // The frame is 30 by 30 with a corner radius of 15, half its side, which draws the
        // spinner's backdrop as a circle.
        var loadingFrame = new Frame
        {
            HasShadow = false,
            Padding = new Thickness(0),
            CornerRadius = 15,
            WidthRequest = 30,
            HeightRequest = 30,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            BackgroundColor = (Color)FindResource("TransparentBlack"),
            Content = new ActivityIndicator
            {
                Color = Colors.White,
                BackgroundColor = Colors.Transparent,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                IsRunning = true,
                IsEnabled = true,
            },
        };
        Grid.SetRow(loadingFrame, 0);
        // A plain path with no source, so it reads MediaLoading from the media item and not from
        // the page.
        loadingFrame.SetBinding(VisualElement.IsVisibleProperty, "MediaLoading");
        return loadingFrame;
    }

    private Label CreateUnsupportedLabel()
    {
        var unsupportedLabel = new Label
        {
            Text = CommonStrings.unsupported_file,
            TextColor = Colors.White,
            FontFamily = "BeVietnam-Regular",
            FontSize = 16,
            BackgroundColor = Colors.Black,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
        };
        Grid.SetRow(unsupportedLabel, 0);
        // The label shows only when the item's Unsupported property is true.
        unsupportedLabel.SetBinding(VisualElement.IsVisibleProperty, "Unsupported");
        return unsupportedLabel;
    }

    private StackLayout CreateFailedToLoadView()
    {
        var failedLayout = new StackLayout
        {
            BackgroundColor = Colors.Transparent,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Margin = new Thickness(32, 0, 32, 0),
            Orientation = StackOrientation.Vertical,
            Spacing = 20,
        };
        Grid.SetRow(failedLayout, 0);
        // Visibility comes from the item's FailedToLoad, but the reload button below uses the
        // page-level ReloadPageCommand.
        failedLayout.SetBinding(VisualElement.IsVisibleProperty, "FailedToLoad");

        var reloadButton = new Button
        {
            ImageSource = ImageSource.FromFile("refresh_big_white.png"),
            HorizontalOptions = LayoutOptions.Center,
            BackgroundColor = Colors.Transparent,
        };
        reloadButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.ReloadPageCommand", source: this));
        failedLayout.Children.Add(reloadButton);

        failedLayout.Children.Add(new Label
        {
            Text = CommonStrings.sorry_reload_page,
            FontFamily = "BeVietnam-Thin",
            HorizontalTextAlignment = TextAlignment.Center,
            MaxLines = 4,
            FontSize = 20,
            TextColor = Colors.White,
        });

        return failedLayout;
    }

    #endregion STATES








    #region CAPTION

    private Grid CreateCaptionView()
    {
        // VerticalOptions End pins the caption to the bottom of the cell. Its margin comes from
        // the item's CaptionMargin.
        var captionGrid = new Grid
        {
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.Fill,
        };
        Grid.SetRow(captionGrid, 0);
        captionGrid.SetBinding(VisualElement.IsVisibleProperty, "CaptionVisible");
        captionGrid.SetBinding(View.MarginProperty, "CaptionMargin");

        // The box is added before the label so the text is drawn over it. At 0.1 opacity it only
        // lightly darkens what lies under the caption.
        captionGrid.Children.Add(new BoxView
        {
            Color = Colors.Black,
            Opacity = 0.1,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            CornerRadius = new CornerRadius(10),
        });

        var captionLabel = new Label
        {
            HorizontalOptions = LayoutOptions.Center,
            FontFamily = "BeVietnam-Regular",
            FontSize = 16,
            Margin = new Thickness(10, 10, 10, 10),
            Padding = new Thickness(0),
            HorizontalTextAlignment = TextAlignment.Center,
            TextColor = Colors.White,
        };
        captionLabel.SetBinding(Label.TextProperty, "Caption");
        captionGrid.Children.Add(captionLabel);

        return captionGrid;
    }

    #endregion CAPTION








    #region HELPERS

    /// <summary>
    /// The event name is set as a fixed value, while the command is bound through the page. This
    /// lets several controls share one page-level command, such as TapCommand.
    /// </summary>
    private EventToCommandBehavior CreateEventToCommandBehavior(string eventName, string commandPath)
    {
        var behavior = new EventToCommandBehavior();
        behavior.SetValue(EventToCommandBehavior.EventNameProperty, eventName);
        behavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding(commandPath, source: this));
        return behavior;
    }

    /// <summary>
    /// Checks the page's resources first, then the current application's. For example, a key
    /// missing on the page but defined in the app returns the app's value.
    /// </summary>
    private object FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
        {
            return value;
        }
        // Comparing with true treats a missing Application.Current, whose null-conditional result
        // is null, the same as a missing key. Both cases return null.
        return Application.Current?.Resources.TryGetValue(key, out value) == true ? value : null;
    }

    #endregion HELPERS
}
