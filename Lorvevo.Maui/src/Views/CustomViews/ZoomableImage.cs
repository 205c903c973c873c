/*
 * Image that acts as an event relay. Callers invoke its methods to raise matching tap, show,
 * reload and layout events with null arguments. Setting IsShowingDetails raises
 * ShowingDetailsChanged with the new value. IsImageLoaded is a plain flag that this class never
 * sets itself.
 */
using System;
using Microsoft.Maui.Controls;

namespace Lorvevo.Views.CustomViews
{
  public class ZoomableImage : Image
  {
    public static readonly BindableProperty IsShowingDetailsProperty = BindableProperty.Create("IsShowingDetails", typeof(bool), typeof(ZoomableImage), false, BindingMode.TwoWay, null, HandleShowingDetailsChanged, null, null, null);

    public event EventHandler Tapped;
    public event EventHandler DoubleTapped;

    public event EventHandler<bool> ShowingDetailsChanged;

    public event EventHandler WillShow;

    public event EventHandler Reloaded;

    public event EventHandler NeedRefreshLayout;

    public bool IsShowingDetails
    {
      get { return (bool)GetValue(IsShowingDetailsProperty); }
      set
      {
        SetValue(IsShowingDetailsProperty, value);
        ShowingDetailsChanged?.Invoke(this, value);
      }
    }

    private static void HandleShowingDetailsChanged(BindableObject bindable, object oldValue, object newValue)
    {
      ((ZoomableImage)bindable).IsShowingDetails = (bool)newValue;
    }

    public bool IsImageLoaded { get; set; }

    public void DoubleTap()
    {
      DoubleTapped?.Invoke(this, null);
    }

    public void Tap()
    {
      Tapped?.Invoke(this, null);
    }

    public void OnWillShow()
    {
      WillShow?.Invoke(this, null);
    }

    public void Reload()
    {
      Reloaded?.Invoke(this, null);
    }

    public void RefreshLayout()
    {
      NeedRefreshLayout?.Invoke(this, null);
    }
  }
}
