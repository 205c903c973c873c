/*
 * Slider for media playback whose Maximum follows a bindable Duration and whose Value stays in
 * two-way sync with a bindable Position.
 */
using System;
using Microsoft.Maui.Controls;

namespace Lorvevo.Views.CustomViews
{
  public class VideoSlider : Slider
  {
    public static readonly BindableProperty DurationProperty = BindableProperty.Create("Duration", typeof(double), typeof(VideoSlider), 1.0, BindingMode.OneWay, null,
    (BindableObject bindable, object oldValue, object newValue) => {
      ((VideoSlider)bindable).Maximum = ((double)newValue <= 0.0 ? 1.0 : (double)newValue);
    }, null, null, null);

    public double Duration
    {
      get { return (double)GetValue(DurationProperty); }
      set { SetValue(DurationProperty, value); }
    }

    public static readonly BindableProperty PositionProperty = BindableProperty.Create("Position", typeof(double), typeof(VideoSlider), 0.0, BindingMode.TwoWay, null,
    (BindableObject bindable, object oldValue, object newValue) => {
      ((VideoSlider)bindable).Value = (double)newValue;
    }, null, null, null);

    public double Position
    {
      get { return (double)GetValue(PositionProperty); }
      set { SetValue(PositionProperty, value); }
    }

    public VideoSlider()
    {
      PropertyChanged += (sender, args) =>
      {
        if (args.PropertyName == "Value")
        {
          // Writes back only when the thumb moves more than 1% of Duration, for example by more
          // than 2 when Duration is 200. A Value set from Position differs by 0, so it does not
          // loop back.
          if (Math.Abs(Value - Position) / Duration > 0.01)
          {
            Position = Value;
          }
        }
      };
    }
  }
}
