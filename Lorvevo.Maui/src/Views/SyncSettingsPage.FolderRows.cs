/*
 * Builds, in code, one list row for a sync folder: a grid holding a toggle switch, a name label, a
 * settings arrow, a transparent tap overlay and a separator line. The switch, label and arrow
 * holder are shown or hidden from the whole item through the TrueIfNotNull converter, while the
 * separator uses TrueIfNull. Colors, styles and converters come from FindResource, and the tap
 * command is taken from the element that FindByName finds as MySyncSettingsPage.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Lorvevo.Views;

public partial class SyncSettingsPage : Base.BaseContentPage
{
	private sealed partial class FolderRowTemplate
	{
		/// <summary>
		/// Returns a ViewCell wrapping the grid; every binding reads the row's BindingContext, so
		/// the same cell layout serves any item.
		/// </summary>
		internal object LoadDataTemplate()
		{
			Grid grid = new Grid { ColumnSpacing = 0.0 };
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			// Column 0 sizes to the switch, column 1 takes the remaining width for the name, and
			// column 2 is a fixed 45-unit slot for the arrow.
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(45.0) });

			Switch syncSwitch = new Switch
			{
				Margin = new Thickness(35.0, 0.0, 15.0, 0.0),
				VerticalOptions = LayoutOptions.Center,
				OnColor = (Color)FindResource("OkColor"),
				ThumbColor = Colors.White
			};
			Grid.SetColumn(syncSwitch, 0);
			syncSwitch.SetBinding(VisualElement.IsVisibleProperty, new Binding(".", converter: (IValueConverter)FindResource("TrueIfNotNull")));
			syncSwitch.SetBinding(Switch.IsToggledProperty, new Binding("SyncOn"));
			// Re-runs on each context change, so a recycled cell gets the new folder name; a
			// context that is not a SyncFolder gives a null StyleId.
			syncSwitch.BindingContextChanged += (s, e) => syncSwitch.StyleId = (syncSwitch.BindingContext as Lorvevo.Models.Database.SyncFolder)?.Name;
			grid.Children.Add(syncSwitch);

			Label nameLabel = new Label
			{
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center,
				MaxLines = 2,
				LineBreakMode = LineBreakMode.TailTruncation,
				FontFamily = "BeVietnam-Regular",
				FontSize = 18.0
			};
			Grid.SetColumn(nameLabel, 1);
			nameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding(".", converter: (IValueConverter)FindResource("TrueIfNotNull")));
			nameLabel.SetBinding(Label.TextProperty, new Binding("NameWithCount"));
			nameLabel.Style = (Style)FindResource("LabelsBWTextColor");
			grid.Children.Add(nameLabel);

			ContentView settingsView = new ContentView
			{
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				HeightRequest = 40.0
			};
			Grid.SetColumn(settingsView, 2);
			settingsView.SetBinding(VisualElement.IsVisibleProperty, new Binding(".", converter: (IValueConverter)FindResource("TrueIfNotNull")));
			Image nextImage = new Image { VerticalOptions = LayoutOptions.Center };
			// The arrow follows ShowSettings, but it also sits inside a holder whose own
			// visibility depends on the item.
			nextImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowSettings"));
			nextImage.SetAppTheme<ImageSource>(Image.SourceProperty, "next.png", "next_light.png");
			settingsView.Content = nextImage;
			grid.Children.Add(settingsView);

			// Added after the label and arrow and spanning columns 1 and 2, so it lies over both
			// and receives their taps, while the switch in column 0 stays reachable.
			ContentView tapView = new ContentView
			{
				HorizontalOptions = LayoutOptions.Fill,
				BackgroundColor = Colors.Transparent,
				IsVisible = true
			};
			Grid.SetColumn(tapView, 1);
			Grid.SetColumnSpan(tapView, 2);
			TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
			// Binds to the page's BindingContext rather than the row's, and passes the tapped row
			// item as the parameter.
			tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.AlbumTappedCommand", source: FindByName("MySyncSettingsPage")));
			tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
			tapView.GestureRecognizers.Add(tapGestureRecognizer);
			// With a null or non-folder context, the concatenation still yields " settings".
			tapView.BindingContextChanged += (s, e) => tapView.StyleId = (tapView.BindingContext as Lorvevo.Models.Database.SyncFolder)?.Name + " settings";
			grid.Children.Add(tapView);

			BoxView separator = new BoxView
			{
				IsEnabled = false,
				HorizontalOptions = LayoutOptions.Fill,
				Margin = new Thickness(24.0, 10.0, 24.0, 10.0),
				VerticalOptions = LayoutOptions.Center,
				HeightRequest = 1.0
			};
			separator.SetBinding(VisualElement.IsVisibleProperty, new Binding(".", converter: (IValueConverter)FindResource("TrueIfNull")));
			Grid.SetColumn(separator, 0);
			Grid.SetColumnSpan(separator, 3);
			separator.SetAppThemeColor(BoxView.ColorProperty, (Color)FindResource("CancelGray"), (Color)FindResource("LineGrayDark"));
			grid.Children.Add(separator);

			ViewCell cell = new ViewCell();
			cell.View = grid;
			return cell;
		}

		/// <summary>
		/// Checks each VisualElement in parentValues in order, then the application resources, and
		/// returns null when no dictionary has the key.
		/// </summary>
		private object FindResource(string key)
		{
			foreach (object parent in parentValues)
			{
				if (parent is VisualElement element && element.Resources.TryGetValue(key, out object value))
					return value;
			}
			if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object appValue))
				return appValue;
			return null;
		}

		/// <summary>
		/// Returns the first non-null name match among the Elements in parentValues, or null.
		/// </summary>
		private object FindByName(string name)
		{
			foreach (object parent in parentValues)
			{
				if (parent is Element element && element.FindByName(name) is object found)
					return found;
			}
			return null;
		}
	}
}
