/*
 * Shows a breadcrumb trail of navigation folders as buttons, wrapping onto extra rows when a row
 * would get too wide. Setting the ItemsSource bindable property rebuilds everything in
 * ItemsSourcePropertyChanged. The first folder becomes a home icon and each later one a "> Label"
 * button. Clicking any button raises FolderTapped with that folder.
 */
using Lorvevo.Models;
using System.Collections.Generic;

namespace Lorvevo.Views.CustomViews
{
    public class FoldersBarLayout : StackLayout
    {
        /// <summary>
        /// The sender is this layout; the argument is the folder of the clicked button.
        /// </summary>
        public event EventHandler<NavigationFolder> FolderTapped;

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create("ItemsSource",
                typeof(List<NavigationFolder>),
                typeof(FoldersBarLayout),
                propertyChanged: ItemsSourcePropertyChanged);

        /// <summary>
        /// A plain property, separate from ItemsSourceProperty: it holds the list stored after a
        /// rebuild, and setting it does not rebuild the bar.
        /// </summary>
        public List<NavigationFolder> ItemsSource
        {
            get;
            set;
        }

        private static void ItemsSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                var control = (FoldersBarLayout)bindable;
                // Old rows are removed first, so a null value leaves the bar empty.
                control.Children.Clear();

                if (newValue == null)
                {
                    return;
                }

                var folders = (List<NavigationFolder>)newValue;

                float horizontalMargin = 18;
                // Width of the main page's window. With 18 on each side, a row may use the width
                // minus 36, e.g. 390 - 36 = 354.
                double displayWidth = Microsoft.Maui.Controls.Application.Current.MainPage.Window.Width;
                var stackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(horizontalMargin, 0),
                    IsClippedToBounds = true
                };
                control.Children.Add(stackLayout);
                // Only the first folder gets the home image and no text.
                var isFirstButton = true;

                foreach (var folder in folders)
                {
                    var slash = isFirstButton ? "" : " > ";

                    var button = new Button
                    {
                        Text = isFirstButton ? null : slash + folder.Label,
                        ImageSource = isFirstButton ? ImageSource.FromFile("home_primary.png") : null,
                        TextColor = (Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current.Resources["OkColor"],
                        BackgroundColor = Colors.Transparent,
                        HeightRequest = 30,
                        Padding = isFirstButton ? new Thickness(0, 4, 0, 2) : 0,
                        Margin = 0,
                        FontSize = 20,
                        FontFamily = "BeVietnam-Regular"
                    };

                    if (isFirstButton)
                    {
                        button.WidthRequest = 30;
                    }

                    isFirstButton = false;
                    button.Clicked += (sender, e) =>
                    {
                        // Each iteration captures its own folder, so each button reports the
                        // folder it shows.
                        control.FolderTapped?.Invoke(control, folder);
                    };

                    button.LineBreakMode = LineBreakMode.MiddleTruncation;
                    stackLayout.Children.Add(button);
                    // Measured against a 500 by 100 constraint. A single button wider than the
                    // usable width is capped to it, so a long label is cut in the middle.
                    var desiredSizeHorizontalUntruncatedScrollView = button.Measure(500, 100);

                    if (desiredSizeHorizontalUntruncatedScrollView.Request.Width > (displayWidth) - (2 * horizontalMargin))
                    {
                        button.WidthRequest = (displayWidth) - (2 * horizontalMargin);
                    }

                    var desiredSize = stackLayout.Measure(500, 100);

                    // When adding the button makes the row reach the usable width, the button
                    // moves to a new row, e.g. a row at 300 plus a 60-wide button gives 360, which
                    // is at least 354, so it wraps.
                    if (desiredSize.Request.Width >= (displayWidth) - (2 * horizontalMargin))
                    {
                        stackLayout.Children.Remove(button);
                        stackLayout = new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.Start,
                            Margin = new Thickness(horizontalMargin, 0),
                            IsClippedToBounds = true
                        };
                        control.Children.Add(stackLayout);
                        stackLayout.Children.Add(button);
                    }
                }

                // Stores the list only in the plain property, so this does not re-enter the
                // handler.
                control.ItemsSource = folders;
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("FoldersBarLayout.ItemsSourcePropertyChanged", ex);
            }
        }

        public FoldersBarLayout()
        {
            // Breadcrumb rows stack top to bottom.
            this.Orientation = StackOrientation.Vertical;
        }
    }
}
