/*
 * Builds a horizontal row of up to three album tiles sized from the screen width, plus a stack
 * layout that animates its height open and closed. AlbumRowLayout creates three identical tappable
 * grids in its constructor. Each grid stacks a cover image, a dimming overlay and a shared badge
 * in its top row, over a caption in its bottom row. The sizes computed in the constructor are
 * applied later by OnBindingContextChanged, which fills the tiles from an AlbumRow's First, Second
 * and Third columns. Taps run the bound Command and long presses run LongPressAction, each with
 * that tile's current AlbumColumn. AnimatableStackLayout starts at zero height and animates
 * HeightRequest between zero and MaxHeight whenever IsShowing changes.
 */
using System;
using System.Windows.Input;
using FFImageLoading.Maui;
using Lorvevo.Effects;
using Lorvevo.Models;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace Lorvevo.Views.CustomViews
{
    public class AlbumRowLayout : StackLayout
    {
        /// <summary>
        /// Left and right margin of the row in device-independent units; it is subtracted twice
        /// from the screen width when sizing the columns.
        /// </summary>
        private const double _sideMargin = 18;
        private const double _thumbsAlbumSpacing = 10;
        /// <summary>
        /// Thumbnail height as a fraction of column width.
        /// </summary>
        private const double _thumbsAspectRatio = 0.85;

        /// <summary>
        /// Attached property holding the command run when a tile is tapped; the tapped tile's
        /// AlbumColumn is passed as the parameter, and a null command makes taps do nothing.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(AlbumRowLayout), default(ICommand));

        /// <summary>
        /// Callback run on a long press with that tile's AlbumColumn; when null, long presses do
        /// nothing.
        /// </summary>
        public static readonly BindableProperty LongPressActionProperty = BindableProperty.CreateAttached(
            "LongPressAction", typeof(Action<AlbumColumn>), typeof(AlbumRowLayout),
            default(Action<AlbumColumn>));

        /// <summary>
        /// Columns currently bound to each tile, set in OnBindingContextChanged. The gesture
        /// handlers read these fields when they fire, so they pass whatever was bound last, or null
        /// if no context has been bound yet.
        /// </summary>
        private AlbumColumn _album1;
        private AlbumColumn _album2;
        private AlbumColumn _album3;

        private TappableGrid _grid1;
        private TappableGrid _grid2;
        private TappableGrid _grid3;
        private Label _lbl1;
        private Label _lbl2;
        private Label _lbl3;
        private AlbumRow _albumRow;
        /// <summary>
        /// Computed once in the constructor, but only applied to the grids in
        /// OnBindingContextChanged.
        /// </summary>
        private double _albumRowHeight;
        private double _albumColWidth;
        private SvgCachedImage _img1;
        private SvgCachedImage _img2;
        private SvgCachedImage _img3;
        private Image _imgOverlay1;
        private Image _imgOverlay2;
        private Image _imgOverlay3;
        private Image _imgSharedAlbum1;
        private Image _imgSharedAlbum2;
        private Image _imgSharedAlbum3;
        /// <summary>
        /// Fixed caption row height; it is also the image row's height until a binding replaces it
        /// with the thumbnail height.
        /// </summary>
        private const int LABELS_HEIGHT = 35;

        public AlbumRowLayout()
        {
            try
            {
                // Converts the screen width from pixels to device-independent units. For example,
                // 1080 px at density 3 gives 360. Subtracting 36 for the margins and 20 for the
                // two gaps leaves 304, so each column is about 101.3 wide and each thumbnail about
                // 86.1 tall.
                var screenWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
                _albumColWidth = (screenWidth - _sideMargin * 2 - _thumbsAlbumSpacing * 2) / 3;
                _albumRowHeight = _albumColWidth * _thumbsAspectRatio;

                // Uses the same side margin as the width calculation, so three columns plus two
                // gaps exactly fill the remaining width.
                Margin = new Thickness(_sideMargin, 0, _sideMargin, 0);
                Orientation = StackOrientation.Horizontal;

                // Row 0 holds the image and row 1 the caption. Children without a row setting stay
                // in row 0 and overlap there, drawn in the order they are added: image, then
                // overlay, then badge.
                _grid1 = new()
                {
                    VerticalOptions = LayoutOptions.Start,
                    Margin = 0,
                    RowDefinitions =
                   [
                       new RowDefinition { Height = LABELS_HEIGHT },
                       new RowDefinition { Height = LABELS_HEIGHT }
                    ]
                };
                // The lambdas capture the fields rather than their current values, so rebinding a
                // reused row changes which album is passed without re-subscribing.
                _grid1.LongPressed += (sender, e) => LongPressAction?.Invoke(_album1);
                // Reads the attached property directly and casts it to ICommand.
                _grid1.Tapped += (sender, e) => ((ICommand)GetValue(CommandProperty))?.Execute(_album1);
                _img1 = new SvgCachedImage
                {
                };
                _img1.Effects.Add(new RoundedCornersEffect { Radius = 4 });
                _grid1.Children.Add(_img1);
                // The overlay has no source, so only its background color shows, dimming the cover
                // beneath it.
                _imgOverlay1 = new Image
                {
                    BackgroundColor = (Color)Application.Current.Resources["DisabledOverlayColor"],
                };
                _imgOverlay1.Effects.Add(new RoundedCornersEffect { Radius = 4 });
                _grid1.Children.Add(_imgOverlay1);
                // Shared badge, pinned to the top-right corner, 8 units in from the edges.
                _imgSharedAlbum1 = new Image
                {
                    Source = ImageSource.FromFile("share_bg.png"),
                    Margin = new Thickness(0, 8, 8, 0),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    HeightRequest = 28,
                    WidthRequest = 28
                };
                _grid1.Children.Add(_imgSharedAlbum1);
                // FontSize reuses the spacing constant, giving 10; captions wrap to at most two
                // lines and are cut off at the end.
                _lbl1 = new Label
                {
                    FontSize = _thumbsAlbumSpacing,
                    FontFamily = "BeVietnam-SemiBold",
                    Padding = new Thickness(0),
                    MaxLines = 2,
                    LineHeight = 0.8,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // Theme-aware text color: black in light mode, white in dark mode.
                _lbl1.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
                // Puts the caption in the second row, under the image.
                _lbl1.SetValue(Grid.RowProperty, 1);
                _grid1.Children.Add(_lbl1);

                // Second tile, built the same way as the first.
                _grid2 = new TappableGrid()
                {
                    VerticalOptions = LayoutOptions.Start,
                    Margin = 0,
                    RowDefinitions =
                    [
                        new RowDefinition { Height = LABELS_HEIGHT },
                        new RowDefinition { Height = LABELS_HEIGHT }
                    ]
                };
                _grid2.LongPressed += (sender, e) => LongPressAction?.Invoke(_album2);
                _grid2.Tapped += (sender, e) => ((ICommand)GetValue(CommandProperty))?.Execute(_album2);
                _img2 = new SvgCachedImage
                {
                };
                _img2.Effects.Add(new RoundedCornersEffect { Radius = 4 });
                _grid2.Children.Add(_img2);
                _imgOverlay2 = new Image
                {
                    BackgroundColor = (Color)Application.Current.Resources["DisabledOverlayColor"],
                };
                _imgOverlay2.Effects.Add(new RoundedCornersEffect { Radius = 4 });
                _grid2.Children.Add(_imgOverlay2);
                _imgSharedAlbum2 = new Image
                {
                    Source = ImageSource.FromFile("share_bg.png"),
                    Margin = new Thickness(0, 8, 8, 0),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    HeightRequest = 28,
                    WidthRequest = 28
                };
                _grid2.Children.Add(_imgSharedAlbum2);
                _lbl2 = new Label
                {
                    FontSize = _thumbsAlbumSpacing,
                    FontFamily = "BeVietnam-SemiBold",
                    Padding = new Thickness(0),
                    MaxLines = 2,
                    LineHeight = 0.8,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                _lbl2.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
                _lbl2.SetValue(Grid.RowProperty, 1);
                _grid2.Children.Add(_lbl2);

                // Third tile, built the same way as the first.
                _grid3 = new TappableGrid()
                {
                    VerticalOptions = LayoutOptions.Start,
                    Margin = 0,
                    RowDefinitions =
                   [
                       new RowDefinition { Height = LABELS_HEIGHT },
                       new RowDefinition { Height = LABELS_HEIGHT }
                    ]
                };
                _grid3.LongPressed += (sender, e) => LongPressAction?.Invoke(_album3);
                _grid3.Tapped += (sender, e) => ((ICommand)GetValue(CommandProperty))?.Execute(_album3);
                _img3 = new SvgCachedImage
                {
                };
                _img3.Effects.Add(new RoundedCornersEffect { Radius = 4 });
                _grid3.Children.Add(_img3);
                _imgOverlay3 = new Image
                {
                    BackgroundColor = (Color)Application.Current.Resources["DisabledOverlayColor"],
                };
                _imgOverlay3.Effects.Add(new RoundedCornersEffect { Radius = 4 });
                _grid3.Children.Add(_imgOverlay3);
                _imgSharedAlbum3 = new Image
                {
                    Source = ImageSource.FromFile("share_bg.png"),
                    Margin = new Thickness(0, 8, 8, 0),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    HeightRequest = 28,
                    WidthRequest = 28
                };
                _grid3.Children.Add(_imgSharedAlbum3);
                _lbl3 = new Label
                {
                    FontSize = _thumbsAlbumSpacing,
                    FontFamily = "BeVietnam-SemiBold",
                    Padding = new Thickness(0),
                    MaxLines = 2,
                    LineHeight = 0.8,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                _lbl3.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
                _lbl3.SetValue(Grid.RowProperty, 1);
                _grid3.Children.Add(_lbl3);

                // Added left to right; the horizontal stack separates them by Spacing, which is
                // set at binding time.
                Children.Add(_grid1);
                Children.Add(_grid2);
                Children.Add(_grid3);
            }
            catch (Exception ex)
            {
                // Any construction error is logged and swallowed, so the row may exist with some
                // tiles unbuilt.
                App.Analytics.LogException(nameof(AlbumRowLayout) + ".Constructor", ex);
            }
        }

        /// <summary>
        /// Typed wrapper over the attached CommandProperty.
        /// </summary>
        public Command Command
        {
            get => (Command)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public Action<AlbumColumn> LongPressAction
        {
            get => (Action<AlbumColumn>)GetValue(LongPressActionProperty);
            set => SetValue(LongPressActionProperty, value);
        }

        /// <summary>
        /// Runs each time the row gets a new binding context, for example when a list reuses this
        /// view for another row, so each tile's source, visibility and caption are reassigned here.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            try
            {
                // A context that is not an AlbumRow leaves the tiles as they were.
                if (BindingContext != null && BindingContext is AlbumRow albumRow)
                {
                    _albumRow = albumRow;
                    var isDarkMode =
                        Application.Current.RequestedTheme == AppTheme.Dark;

                    // Replaces the placeholder row height with the computed thumbnail height.
                    _grid1.RowDefinitions[0].Height = _albumRowHeight;
                    _grid2.RowDefinitions[0].Height = _albumRowHeight;
                    _grid3.RowDefinitions[0].Height = _albumRowHeight;

                    // With the 86.1 thumbnail from the example above, each grid requests about
                    // 121.1 height and 101.3 width.
                    _grid1.HeightRequest = _albumRowHeight + LABELS_HEIGHT;
                    _grid1.WidthRequest = _albumColWidth;
                    _grid2.HeightRequest = _albumRowHeight + LABELS_HEIGHT;
                    _grid2.WidthRequest = _albumColWidth;
                    _grid3.HeightRequest = _albumRowHeight + LABELS_HEIGHT;
                    _grid3.WidthRequest = _albumColWidth;

                    Spacing = _thumbsAlbumSpacing;

                    // Grey placeholder background first; tiles that have a column switch to
                    // transparent below.
                    _img1.BackgroundColor = Colors.LightGray;
                    _img2.BackgroundColor = Colors.LightGray;
                    _img3.BackgroundColor = Colors.LightGray;

                    _album1 = albumRow.First;
                    _album2 = albumRow.Second;
                    _album3 = albumRow.Third;

                    // Tiles for null columns are hidden rather than removed, so the three children
                    // stay in place for reuse.
                    _grid1.IsVisible = albumRow.First != null;
                    _grid2.IsVisible = albumRow.Second != null;
                    _grid3.IsVisible = albumRow.Third != null;

                    // Clearing the source first stops a reused tile from showing the previous
                    // row's cover when the new column has no image.
                    _img1.Source = null;
                    if (albumRow.First is not null)
                    {
                        _img1.Source = GetImageSource(albumRow.First, isDarkMode);
                        // The add-button tile is inset 12 units and stretched to fill; ordinary
                        // covers fill the tile and are cropped to keep their aspect ratio.
                        _img1.Margin = albumRow.First.IsAddButton ? new Thickness(12) : new Thickness(0);
                        _img1.Aspect = albumRow.First.IsAddButton ? Aspect.Fill : Aspect.AspectFill;
                        _img1.BackgroundColor = Colors.Transparent;
                        // The shared badge is shown only for shared albums.
                        _imgSharedAlbum1.IsVisible = albumRow.First.IsShared;
                    }

                    _img2.Source = null;
                    if (albumRow.Second is not null)
                    {
                        _img2.Source = GetImageSource(albumRow.Second, isDarkMode);
                        _img2.Aspect = albumRow.Second.IsAddButton ? Aspect.Fill : Aspect.AspectFill;
                        _img2.BackgroundColor = Colors.Transparent;
                        _imgSharedAlbum2.IsVisible = albumRow.Second.IsShared;
                    }

                    _img3.Source = null;
                    if (albumRow.Third is not null)
                    {
                        _img3.Source = GetImageSource(albumRow.Third, isDarkMode);
                        _img3.Aspect = albumRow.Third.IsAddButton ? Aspect.Fill : Aspect.AspectFill;
                        _img3.BackgroundColor = Colors.Transparent;
                        _imgSharedAlbum3.IsVisible = albumRow.Third.IsShared;
                    }
                    // The overlay shows for disabled columns; the ?? true also turns it on for
                    // null columns, whose tiles are hidden anyway.
                    _imgOverlay1.IsVisible = albumRow.First?.IsDisabled ?? true;
                    _imgOverlay2.IsVisible = albumRow.Second?.IsDisabled ?? true;
                    _imgOverlay3.IsVisible = albumRow.Third?.IsDisabled ?? true;

                    // Missing columns get an empty caption.
                    _lbl1.Text = albumRow.First?.Label ?? "";
                    _lbl2.Text = albumRow.Second?.Label ?? "";
                    _lbl3.Text = albumRow.Third?.Label ?? "";

                    // Disabled captions take the CancelGray resource color. Enabled ones get the
                    // theme binding back, because a direct TextColor assignment from an earlier
                    // binding would otherwise stay.
                    if (albumRow.First?.IsDisabled ?? true)
                    {
                        _lbl1.TextColor = (Color)Application.Current.Resources["CancelGray"];
                    }
                    else
                    {
                        _lbl1.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
                    }
                    if (albumRow.Second?.IsDisabled ?? true)
                    {
                        _lbl2.TextColor = (Color)Application.Current.Resources["CancelGray"];
                    }
                    else
                    {
                        _lbl2.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
                    }
                    if (albumRow.Third?.IsDisabled ?? true)
                    {
                        _lbl3.TextColor = (Color)Application.Current.Resources["CancelGray"];
                    }
                    else
                    {
                        _lbl3.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors while binding are logged and swallowed, so a failure partway leaves the
                // later steps undone for this row.
                App.Analytics.LogException(nameof(AlbumRowLayout) + "." + nameof(OnBindingContextChanged), ex);
            }
        }

        /// <summary>
        /// Chooses the image for one tile: a remote cover for an ordinary album with a CoverUri,
        /// the embedded add icon for the add button, and null otherwise, which leaves the tile
        /// blank.
        /// </summary>
        private ImageSource GetImageSource(AlbumColumn album, bool isDarkMode)
        {
            if (album is null)
            {
                return null;
            }

            // With caching off, each binding fetches the cover again. A CoverUri that the Uri
            // constructor rejects throws here, and the error ends in the catch of
            // OnBindingContextChanged.
            if (!album.IsAddButton && !string.IsNullOrEmpty(album.CoverUri)) return new UriImageSource
            {
                Uri = new Uri(album.CoverUri),
                CachingEnabled = false,
            };

            // The SVG is read from an embedded resource in the assembly that contains this class.
            if (album.IsAddButton) return SvgImageSource.FromResource("Lorvevo.Maui.Resources.Raw.album_add.svg",
                System.Reflection.Assembly.GetAssembly(typeof(AlbumRowLayout)));

            return null;
        }
    }

    public class AnimatableStackLayout : StackLayout
    {
        public AnimatableStackLayout()
        {
            // Starts collapsed, so the first time IsShowing becomes true the layout grows from
            // zero.
            HeightRequest = 0;
        }

        /// <summary>
        /// Changing this property starts the expand or collapse animation in HandleShowingChanged.
        /// </summary>
        public static readonly BindableProperty IsShowingProperty =
            BindableProperty.Create(
                            propertyName: "IsShowing",
                            returnType: typeof(bool),
                            declaringType: typeof(AnimatableStackLayout),
                            defaultValue: false,
                            defaultBindingMode: BindingMode.TwoWay,
                            propertyChanged: HandleShowingChanged);

        /// <summary>
        /// Target height for expanding. The animation reads it when IsShowing changes, so it must
        /// be set before then; with the default of 0, nothing visibly expands.
        /// </summary>
        public static readonly BindableProperty MaxHeightProperty =
            BindableProperty.Create(
                            propertyName: nameof(MaxHeight),
                            returnType: typeof(double),
                            declaringType: typeof(AnimatableStackLayout),
                            defaultValue: 0d,
                            defaultBindingMode: BindingMode.TwoWay,
                            propertyChanged: HandleMaxHeightChanged);

        public bool IsShowing
        {
            get
            {
                return (bool)GetValue(IsShowingProperty);
            }
            set
            {
                SetValue(IsShowingProperty, value);
            }
        }

        public double MaxHeight
        {
            get => (double)GetValue(MaxHeightProperty);
            set => SetValue(MaxHeightProperty, value);
        }

        private static void HandleMaxHeightChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var animatable = (AnimatableStackLayout)bindable;
            // Writes back the value that was just stored.
            animatable.MaxHeight = (double)newValue;
        }

        private static void HandleShowingChanged(
                            BindableObject obj,
                            object oldVal,
                            object newVal)
        {
            var animatable = (AnimatableStackLayout)obj;
            // Writes back the value that was just stored, then uses it to choose the direction.
            animatable.IsShowing = (bool)newVal;

            // Expanding animates HeightRequest from 0 to MaxHeight. Both directions start from a
            // fixed end point, not from the current height.
            if (animatable.IsShowing)
            {
                var animation = new Animation(
                    (Action<double>)(d =>
                    {
                        animatable.HeightRequest = d;
                    }),
                    0,
                    animatable.MaxHeight,
                    Easing.SpringIn
                );

                // Runs for 400 ms with SpringIn easing under the handle name "move_up".
                animatable.Animate("move_up", animation, length: 400);
            }
            else
            {
                // Collapsing animates HeightRequest from MaxHeight back to 0.
                var animation = new Animation(
                    (Action<double>)(d =>
                    {
                        animatable.HeightRequest = d;
                    }),
                    animatable.MaxHeight,
                    0,
                    Easing.SpringIn
                );

                // Runs for 400 ms under the separate handle name "move_down".
                animatable.Animate("move_down", animation, length: 400);
            }
        }
    }
}
