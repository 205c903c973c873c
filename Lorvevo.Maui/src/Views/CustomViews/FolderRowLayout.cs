/*
 * Builds one row of up to four tappable folder tiles, each a grid with an SVG folder thumbnail, a
 * small shared-folder badge and a two-line caption. The constructor sizes the columns from the
 * screen width and creates all four grids once. OnBindingContextChanged then fills them from a
 * FolderRow: it hides empty slots, picks each thumbnail through GetImageSource and greys the
 * captions of disabled folders. Grid, image, badge, label and folder fields with the same digit
 * belong to the same slot. A tap on a tile runs the bound Command with that slot's FolderColumn.
 */
using FFImageLoading.Maui;
using Lorvevo.Effects;
using Lorvevo.Models;
using System.Reflection;
using System.Windows.Input;

namespace Lorvevo.Views.CustomViews
{
    public class FolderRowLayout : StackLayout
    {
        /// <summary>
        /// Left and right margin of the whole row, in device-independent units; it is also
        /// subtracted twice from the screen width when sizing columns.
        /// </summary>
        private const double _sideMargin = 18;
        /// <summary>
        /// Gap between tiles: applied as the row's Spacing, and subtracted three times in the
        /// column-width formula for the three gaps between four tiles.
        /// </summary>
        private const double _thumbsFolderSpacing = 18;
        /// <summary>
        /// Thumbnail height as a fraction of column width.
        /// </summary>
        private const double _thumbsAspectRatio = 0.85;

        /// <summary>
        /// Height of the caption row, and the starting height of the thumbnail row until a binding
        /// replaces it.
        /// </summary>
        private const int LABELS_HEIGHT = 35;

        private TappableGrid _grid1, _grid2, _grid3, _grid4;
        private Label _lbl1, _lbl2, _lbl3, _lbl4;
        private SvgCachedImage _img1, _img2, _img3, _img4;
        private Microsoft.Maui.Controls.Image _imgSharedFolder1, _imgSharedFolder2, _imgSharedFolder3, _imgSharedFolder4;

        /// <summary>
        /// The folder shown in each slot. Tap handlers read it at tap time, so a row bound to new
        /// data passes its new folders.
        /// </summary>
        private FolderColumn _folder1, _folder2, _folder3, _folder4;
        private FolderRow _folderRow;
        
        /// <summary>
        /// Thumbnail row height and tile width are computed once in the constructor and applied to
        /// the grids on each binding.
        /// </summary>
        private double _folderRowHeight;
        private double _folderColWidth;

        /// <summary>
        /// The getter returns the value only when it is a Command; the tap handlers read
        /// CommandProperty as ICommand directly.
        /// </summary>
        public Command Command
        {
            get { return GetValue(CommandProperty) as Command; }
            set { SetValue(CommandProperty, value); }
        }
        /// <summary>
        /// Registered as an attached property of type ICommand with no default, so taps do nothing
        /// until a command is set.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(FolderRowLayout), null);

        public FolderRowLayout()
        {
            try
            {
                // Converts the main display's pixel width to device-independent units, e.g. 1170
                // px at density 3 gives 390.
                var screenWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
                // Splits what is left after two side margins and three gaps among four columns,
                // e.g. (390 - 36 - 54) / 4 = 75.
                _folderColWidth = ((screenWidth - (_sideMargin * 2) - (_thumbsFolderSpacing * 3)) / 4);
                // e.g. 75 * 0.85 = 63.75 for the thumbnail row.
                _folderRowHeight = _folderColWidth * _thumbsAspectRatio;
                // The badge image is chosen from the theme only here, at construction.
                var isDarkMode = Microsoft.Maui.Controls.Application.Current.RequestedTheme == Microsoft.Maui.ApplicationModel.AppTheme.Dark;
                Margin = new Thickness(_sideMargin, 0, _sideMargin, 0);
                this.Orientation = StackOrientation.Horizontal;

                // Main grid
                _grid1 = new TappableGrid();
                _grid1.VerticalOptions = LayoutOptions.Start;
                _grid1.Margin = 0;
                // Row 0 holds the thumbnail and the badge, since children added without
                // Grid.SetRow go there; row 1 holds the caption. Row 0 is resized to the thumbnail
                // height on binding.
                _grid1.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(LABELS_HEIGHT) },
                    new RowDefinition { Height = new GridLength(LABELS_HEIGHT) }
                };
                // The command and _folder1 are read when the tile is tapped, not when the handler
                // is attached; the null-conditional skips the call when no command is bound.
                _grid1.Tapped += (sender, e) => { (GetValue(CommandProperty) as ICommand)?.Execute(_folder1); };
                _img1 = new SvgCachedImage();
                // Rounds the thumbnail's corners with a radius of 4.
                _img1.Effects.Add(new RoundedCornersEffect() { Radius = 4 });
                _grid1.Children.Add(_img1);
                _imgSharedFolder1 = new Microsoft.Maui.Controls.Image { Source = Microsoft.Maui.Controls.ImageSource.FromFile(isDarkMode ? "share_white.png" : "share.png") };
                _imgSharedFolder1.HeightRequest = 24;
                _imgSharedFolder1.WidthRequest = 24;
                // The badge shares row 0 with the thumbnail, pushed down 10 from the top.
                _imgSharedFolder1.Margin = new Thickness(0, 10, 0, 0);
                _grid1.Children.Add(_imgSharedFolder1);
                // Caption is limited to two lines, truncated at the end and centered both ways.
                _lbl1 = new Label
                {
                    FontSize = 10,
                    FontFamily = "BeVietnam-SemiBold",
                    Padding = new Thickness(0),
                    MaxLines = 2,
                    LineHeight = 0.8,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                    HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                };

                // Black text in light theme, white in dark; OnBindingContextChanged may override
                // this with a gray and later reapply it.
                _lbl1.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
                Grid.SetRow(_lbl1, 1);
                _grid1.Children.Add(_lbl1);

                // Slots 2 to 4 repeat the slot 1 setup, each wired to its own folder field.
                _grid2 = new TappableGrid();
                _grid2.VerticalOptions = LayoutOptions.Start;
                _grid2.Margin = 0;
                _grid2.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(LABELS_HEIGHT) },
                    new RowDefinition { Height = new GridLength(LABELS_HEIGHT) }
                };
                _grid2.Tapped += (sender, e) => { (GetValue(CommandProperty) as ICommand)?.Execute(_folder2); };
                _img2 = new SvgCachedImage();
                _img2.Effects.Add(new RoundedCornersEffect() { Radius = 4 });
                _grid2.Children.Add(_img2);
                _imgSharedFolder2 = new Microsoft.Maui.Controls.Image { Source = Microsoft.Maui.Controls.ImageSource.FromFile(isDarkMode ? "share_white.png" : "share.png") };
                _imgSharedFolder2.HeightRequest = 24;
                _imgSharedFolder2.WidthRequest = 24;
                _imgSharedFolder2.Margin = new Thickness(0, 10, 0, 0);
                _grid2.Children.Add(_imgSharedFolder2);
                _lbl2 = new Label
                {
                    FontSize = 10,
                    FontFamily = "BeVietnam-SemiBold",
                    Padding = 0,
                    MaxLines = 2,
                    LineHeight = 0.8,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                    HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                };

                _lbl2.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
                Grid.SetRow(_lbl2, 1);
                _grid2.Children.Add(_lbl2);

                _grid3 = new TappableGrid();
                _grid3.VerticalOptions = LayoutOptions.Start;
                _grid3.Margin = 0;
                _grid3.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(LABELS_HEIGHT) },
                    new RowDefinition { Height = new GridLength(LABELS_HEIGHT) }
                };
                _grid3.Tapped += (sender, e) => { (GetValue(CommandProperty) as ICommand)?.Execute(_folder3); };
                _img3 = new SvgCachedImage();
                _img3.Effects.Add(new RoundedCornersEffect() { Radius = 4 });
                _grid3.Children.Add(_img3);
                _imgSharedFolder3 = new Microsoft.Maui.Controls.Image { Source = Microsoft.Maui.Controls.ImageSource.FromFile(isDarkMode ? "share_white.png" : "share.png") };
                _imgSharedFolder3.HeightRequest = 24;
                _imgSharedFolder3.WidthRequest = 24;
                _imgSharedFolder3.Margin = new Thickness(0, 10, 0, 0);
                _grid3.Children.Add(_imgSharedFolder3);
                _lbl3 = new Label
                {
                    FontSize = 10,
                    FontFamily = "BeVietnam-SemiBold",
                    Padding = 0,
                    MaxLines = 2,
                    LineHeight = 0.8,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                    HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                };

                _lbl3.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
                Grid.SetRow(_lbl3, 1);
                _grid3.Children.Add(_lbl3);

                _grid4 = new TappableGrid();
                _grid4.VerticalOptions = LayoutOptions.Start;
                _grid4.Margin = 0;
                _grid4.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(LABELS_HEIGHT) },
                    new RowDefinition { Height = new GridLength(LABELS_HEIGHT) }
                };
                _grid4.Tapped += (sender, e) => { (GetValue(CommandProperty) as ICommand)?.Execute(_folder4); };
                _img4 = new SvgCachedImage();
                _img4.Effects.Add(new RoundedCornersEffect() { Radius = 4 });
                _grid4.Children.Add(_img4);
                _imgSharedFolder4 = new Microsoft.Maui.Controls.Image { Source = Microsoft.Maui.Controls.ImageSource.FromFile(isDarkMode ? "share_white.png" : "share.png") };
                _imgSharedFolder4.HeightRequest = 24;
                _imgSharedFolder4.WidthRequest = 24;
                _imgSharedFolder4.Margin = new Thickness(0, 10, 0, 0);
                _grid4.Children.Add(_imgSharedFolder4);
                _lbl4 = new Label
                {
                    FontSize = 10,
                    FontFamily = "BeVietnam-SemiBold",
                    Padding = 0,
                    MaxLines = 2,
                    LineHeight = 0.8,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    VerticalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                    HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center,
                };

                _lbl4.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
                Grid.SetRow(_lbl4, 1);
                _grid4.Children.Add(_lbl4);

                // Added in slot order so the horizontal stack shows the tiles left to right,
                // separated by Spacing once bound.
                Children.Add(_grid1);
                Children.Add(_grid2);
                Children.Add(_grid3);
                Children.Add(_grid4);
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, which can leave later grids unbuilt.
                App.Analytics.LogException("FolderRowLayout.Constructor", ex);
            }
        }

        /// <summary>
        /// Refills the four tiles whenever a FolderRow is bound; any other context, including null,
        /// leaves the tiles as they were. Every property is set on each pass because the same
        /// layout can be bound to a different row.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            try
            {
                if (this.BindingContext != null)
                {
                    if (this.BindingContext is FolderRow folderRow)
                    {
                        _folderRow = folderRow;
                        // Read again on each binding for the thumbnail choice in GetImageSource.
                        var isDarkMode = Microsoft.Maui.Controls.Application.Current.RequestedTheme == Microsoft.Maui.ApplicationModel.AppTheme.Dark;
                        // Replaces the starting 35 of row 0 with the thumbnail height. Each grid
                        // then requests that height plus 35 for the caption, e.g. 63.75 + 35 =
                        // 98.75.
                        _grid1.RowDefinitions[0].Height = new GridLength(_folderRowHeight);
                        _grid2.RowDefinitions[0].Height = new GridLength(_folderRowHeight);
                        _grid3.RowDefinitions[0].Height = new GridLength(_folderRowHeight);
                        _grid4.RowDefinitions[0].Height = new GridLength(_folderRowHeight);
                        _grid1.HeightRequest = _folderRowHeight + LABELS_HEIGHT;
                        _grid1.WidthRequest = _folderColWidth;
                        _grid2.HeightRequest = _folderRowHeight + LABELS_HEIGHT;
                        _grid2.WidthRequest = _folderColWidth;
                        _grid3.HeightRequest = _folderRowHeight + LABELS_HEIGHT;
                        _grid3.WidthRequest = _folderColWidth;
                        _grid4.HeightRequest = _folderRowHeight + LABELS_HEIGHT;
                        _grid4.WidthRequest = _folderColWidth;
                        this.Spacing = _thumbsFolderSpacing;

                        // Gray is the default; it is replaced by transparent for each slot that
                        // has a folder.
                        _img1.BackgroundColor = Colors.LightGray;
                        _img2.BackgroundColor = Colors.LightGray;
                        _img3.BackgroundColor = Colors.LightGray;
                        _img4.BackgroundColor = Colors.LightGray;

                        // Folder
                        _folder1 = folderRow.First;
                        _folder2 = folderRow.Second;
                        _folder3 = folderRow.Third;
                        _folder4 = folderRow.Fourth;

                        // A null column hides its whole tile, so a row with fewer than four
                        // folders shows only those.
                        _grid1.IsVisible = folderRow.First != null;
                        _grid2.IsVisible = folderRow.Second != null;
                        _grid3.IsVisible = folderRow.Third != null;
                        _grid4.IsVisible = folderRow.Fourth != null;
                        // Each Source is cleared before its slot is filled, so no tile keeps a
                        // thumbnail from an earlier binding.
                        _img1.Source = null;

                        if (folderRow.First != null)
                        {
                            _img1.Source = GetImageSource(folderRow.First, isDarkMode);
                            _img1.Margin = 0;
                            _img1.Aspect = Aspect.AspectFill;
                            _img1.BackgroundColor = Colors.Transparent;
                            // Shows the badge only for shared folders.
                            _imgSharedFolder1.IsVisible = folderRow.First.IsShared;
                        }

                        _img2.Source = null;

                        if (folderRow.Second != null)
                        {
                            _img2.Source = GetImageSource(folderRow.Second, isDarkMode);
                            _img2.Aspect = Aspect.AspectFill;
                            _img2.BackgroundColor = Colors.Transparent;
                            _imgSharedFolder2.IsVisible = folderRow.Second.IsShared;
                        }

                        _img3.Source = null;

                        if (folderRow.Third != null)
                        {
                            _img3.Source = GetImageSource(folderRow.Third, isDarkMode);
                            _img3.Aspect = Aspect.AspectFill;
                            _img3.BackgroundColor = Colors.Transparent;
                            _imgSharedFolder3.IsVisible = folderRow.Third.IsShared;
                        }

                        _img4.Source = null;

                        if (folderRow.Fourth != null)
                        {
                            _img4.Source = GetImageSource(folderRow.Fourth, isDarkMode);
                            _img4.Aspect = Aspect.AspectFill;
                            _img4.BackgroundColor = Colors.Transparent;
                            _imgSharedFolder4.IsVisible = folderRow.Fourth.IsShared;
                        }

                        // Missing folders get an empty caption rather than null.
                        _lbl1.Text = folderRow.First?.Label ?? "";
                        _lbl2.Text = folderRow.Second?.Label ?? "";
                        _lbl3.Text = folderRow.Third?.Label ?? "";
                        _lbl4.Text = folderRow.Fourth?.Label ?? "";

                        // A missing folder counts as disabled through ?? true, so its hidden
                        // caption also gets CancelGray.
                        if ((folderRow.First?.IsDisabled ?? true))
                        {
                            // The app-level CancelGray resource must be a Color, or the cast
                            // throws and the catch below logs it.
                            _lbl1.TextColor = (Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current.Resources["CancelGray"];
                        }
                        else
                        {
                            // Reapplies the theme pair, because an explicit CancelGray assignment
                            // from an earlier binding replaces it.
                            _lbl1.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
                        }

                        if ((folderRow.Second?.IsDisabled ?? true))
                        {
                            _lbl2.TextColor = (Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current.Resources["CancelGray"];
                        }
                        else
                        {
                            _lbl2.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
                        }

                        if (folderRow.Third?.IsDisabled ?? true)
                        {
                            _lbl3.TextColor = (Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current.Resources["CancelGray"];
                        }
                        else
                        {
                            _lbl3.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
                        }

                        if (folderRow.Fourth?.IsDisabled ?? true)
                        {
                            _lbl4.TextColor = (Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current.Resources["CancelGray"];
                        }
                        else
                        {
                            _lbl4.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, leaving the tiles set up only as far as the
                // failing step.
                App.Analytics.LogException("FolderRowLayout.OnBindingContextChanged", ex);
            }
        }

        /// <summary>
        /// Returns the plain folder SVG, or its light variant when dark mode is on, or the
        /// add-folder SVG when the column is the add button; a null folder gives null. Images load
        /// by full name from this assembly's embedded resources.
        /// </summary>
        private Microsoft.Maui.Controls.ImageSource GetImageSource(FolderColumn folder, bool isDarkMode)
        {
            if (folder == null)
            {
                return null;
            }

            if (!folder.IsAddButton)
            {
                return FFImageLoading.Maui.SvgImageSource.FromResource(isDarkMode ? "Lorvevo.Maui.Resources.Raw.folder_light.svg" : "Lorvevo.Maui.Resources.Raw.folder.svg", Assembly.GetAssembly(typeof(FolderRowLayout)));
            }

            if (folder.IsAddButton)
            {
                // The add button uses the same image in both themes.
                return FFImageLoading.Maui.SvgImageSource.FromResource("Lorvevo.Maui.Resources.Raw.folder_add.svg", Assembly.GetAssembly(typeof(FolderRowLayout)));
            }

            return null;
        }
    }
}
