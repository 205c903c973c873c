/*
 * Lays out GenericObject items as label boxes on horizontal rows, wrapping to a new row when a row
 * would reach the window width. Setting the bindable ItemsSource rebuilds every child row from
 * scratch. Each item becomes a gray box with a one-line truncated label and, for removable items,
 * a button that raises ItemRemoveTapped with that item. When building finishes, SizeCalculated is
 * raised so a listener can call GetContentHeight, which computes height from the row count rather
 * than from measured sizes.
 */
using System;
using System.Collections.Generic;
using Lorvevo.Models;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace Lorvevo.Views.CustomViews
{
    public class BoxesLayout : StackLayout
    {
        #region   Properties et Variables

        /// <summary>
        /// Fixed row height used for the remove button and for the GetContentHeight estimate.
        /// </summary>
        private const int LINE_HEIGHT = 26;
        /// <summary>
        /// Gap both between boxes in a row and between rows, since the constructor also applies it
        /// to the vertical stack.
        /// </summary>
        private const int BOXES_SPACING = 5;
        public event EventHandler<GenericObject> ItemRemoveTapped;
        public event EventHandler<EventArgs> SizeCalculated;

        public IEnumerable<GenericObject> ItemsSource { get; set; }

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
              propertyName: "ItemsSource",
              returnType: typeof(IEnumerable<GenericObject>),
              declaringType: typeof(BoxesLayout),
              defaultBindingMode: BindingMode.OneWay,
              propertyChanged: ItemsSourcePropertyChanged);
        #endregion

        #region Methodes

        /// <summary>
        /// Children are cleared before the null check, so assigning null leaves the layout empty.
        /// Any exception is logged and swallowed, which can leave rows partly built.
        /// </summary>
        private static void ItemsSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                BoxesLayout control = (BoxesLayout)bindable;
                control.Children.Clear();

                if (newValue == null) return;

                IEnumerable<GenericObject> itemSource = (IEnumerable<GenericObject>)newValue;

                float margin = 15;

                // The window width is the wrap limit; it is read through MainPage and its Window,
                // so a failure there ends up in the catch block.
                double screenW = Application.Current.MainPage.Window.Width;
                StackLayout stackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(margin, 0),
                    IsClippedToBounds = true,
                    Spacing = BOXES_SPACING
                };
                control.Children.Add(stackLayout);

                foreach (var obj in itemSource)
                {
                    StackLayout stackLayoutItem = new StackLayout { Spacing = 0, Orientation = StackOrientation.Horizontal, BackgroundColor = (Color)Application.Current.Resources["LineGrayDark"] };

                    Label label = new Label
                    {
                        Text = obj.Label,
                        TextColor = Colors.White,
                        BackgroundColor = Colors.Transparent,
                        HeightRequest = 24,
                        VerticalTextAlignment = TextAlignment.Center,
                        Padding = 0,
                        MaxLines = 1,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        Margin = new Thickness(margin/2, 0, margin/2, 2),
                        FontSize = 12,
                        FontFamily = "BeVietnam-Regular"
                    };
                    stackLayoutItem.Children.Add(label);

                    if (obj.Removable)
                    {
                        Button button = new Button
                        {
                            ImageSource = "cancel_circle_small_white.png",
                            BackgroundColor = Colors.Transparent,
                            HeightRequest = LINE_HEIGHT,
                            Padding = 0,
                            Margin = Microsoft.Maui.Devices.DeviceInfo.Platform== Microsoft.Maui.Devices.DevicePlatform.iOS? new Thickness(0,0): new Thickness(0,0,margin/2,0)
                        };
                        // A fresh foreach variable is captured on each pass, so each button
                        // reports its own item.
                        button.Clicked += (sender, e) =>
                        {
                            control.ItemRemoveTapped?.Invoke(control, obj);
                        };
                        stackLayoutItem.Children.Add(button);
                    }

                    stackLayout.Children.Add(stackLayoutItem);

                    // A box measured wider than the window minus both row margins is clamped: with
                    // a 400 wide window the cap is 400 - 30 = 370.
                    SizeRequest lastBoxSize = stackLayoutItem.Measure(500, 100);
                    if (lastBoxSize.Request.Width > screenW - 2f * margin)
                        stackLayoutItem.WidthRequest = screenW - 2f * margin;

                    // The whole row is remeasured with the new box in it; at or past the window
                    // width the box moves to a new row and becomes its first box.
                    SizeRequest totalSize = stackLayout.Measure(500, 100);
                    if (totalSize.Request.Width >= screenW)
                    {
                        stackLayout.Children.Remove(stackLayoutItem);

                        // Later boxes go into this new row, because stackLayout now refers to it.
                        stackLayout=new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            HorizontalOptions = LayoutOptions.Start,
                            Margin = new Thickness(margin, 0),
                            IsClippedToBounds = true,
                            Spacing = BOXES_SPACING
                        };

                        control.Children.Add(stackLayout);

                        stackLayout.Children.Add(stackLayoutItem);
                    }
                }

                // ItemsSource is a plain auto-property, so the handler copies the new value into
                // it here.
                control.ItemsSource = itemSource;
                control.SizeCalculated?.Invoke(control, new EventArgs());
            }
            catch (Exception e)
            {
                App.Analytics.LogException($"{nameof(BoxesLayout)}.{nameof(ItemsSourcePropertyChanged)}", e);
            }
        }

        /// <summary>
        /// Returns 0 with no rows or a single empty row. Otherwise, three rows give 3 * 26 + 2 * 5
        /// = 88. The cast expects every child to be a StackLayout row.
        /// </summary>
        public int GetContentHeight()
        {
            if (Children == null || Children.Count < 1) return 0;
            if (Children.Count == 1 && (((StackLayout)Children[0]).Children?.Count ?? 0) == 0) return 0;

            return Children.Count * LINE_HEIGHT + (Children.Count - 1) * BOXES_SPACING;
        }

        #endregion

        public BoxesLayout() : base()
        {
            Orientation = StackOrientation.Vertical;
            Spacing = BOXES_SPACING;
        }

    }
}
