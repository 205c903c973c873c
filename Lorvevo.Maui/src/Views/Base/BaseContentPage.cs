/*
 * Base page that hides the navigation bar, turns on the iOS safe area, and forwards page lifecycle
 * events to the bound view model whenever that view model derives from BaseViewModel. When the
 * binding context changes, the page passes its own Navigation to the view model. Appearing and
 * size allocation are forwarded after the base handling, disappearing is forwarded before it, and
 * back-button presses go to the view model instead of the base.
 */
using Lorvevo.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;

namespace Lorvevo.Views.Base
{
	public partial class BaseContentPage : ContentPage
  {
    public BaseContentPage()
    {
      Microsoft.Maui.Controls.NavigationPage.SetHasNavigationBar(this, false);

      On<iOS>().SetUseSafeArea(true);
    }

    protected override void OnBindingContextChanged()
    {
      base.OnBindingContextChanged();

      // A binding context that is not a BaseViewModel, including null, is skipped silently.
      if (BindingContext is BaseViewModel)
      {
        ((BaseViewModel)BindingContext).OnBindingContextChanged(Navigation);
      }
    }

    protected override void LayoutChildren(double x, double y, double width, double height)
    {
      base.LayoutChildren(x, y, width, height);
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();

      if (BindingContext is BaseViewModel)
      {
        ((BaseViewModel)BindingContext).OnAppearing();
      }
    }

    protected override void OnDisappearing()
    {
      if (BindingContext is BaseViewModel)
      {
        ((BaseViewModel)BindingContext).OnDisappearing();
      }

      base.OnDisappearing();
    }

    protected override void OnSizeAllocated(double width, double height)
    {
      base.OnSizeAllocated(width, height);

      if (BindingContext is BaseViewModel)
      {
        ((BaseViewModel)BindingContext).OnSizeAllocated();
      }
    }

    protected override bool OnBackButtonPressed()
    {
      if (BindingContext is BaseViewModel)
      {
        // The view model's return value alone decides whether the back press is consumed, and base
        // handling is skipped in that case.
        return ((BaseViewModel)BindingContext).OnBackButtonPressed();
      }
      
      return base.OnBackButtonPressed();
    }
  }
}
