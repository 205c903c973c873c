/*
 * Supplies an Android view outline shaped as a rounded rectangle whose size comes from the MAUI
 * element's Width and Height, not from the native view's own bounds.
 */
using Android.Graphics;
using Rect = Android.Graphics.Rect;
using Android.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Platform;

namespace Lorvevo.Maui.Droid.Effects
{
    class CornerRadiusOutlineProvider : ViewOutlineProvider
    {
        /// <summary>
        /// Read on every GetOutline call, so the outline follows the element's current size.
        /// </summary>
        Element _element;
        float _radius;

        public CornerRadiusOutlineProvider(Element formsElement, float radius)
        {
            _element = formsElement;
            _radius = radius;
        }

        /// <summary>
        /// Width and height are in device-independent units and are scaled by display density: 100
        /// × 40 at density 2.5 gives a 250 × 100 pixel rectangle at the origin. The int casts drop
        /// any fractional pixel.
        /// </summary>
        public override void GetOutline(Android.Views.View view, Outline outline)
        {
            var density = view.Resources.DisplayMetrics.Density;
            var width = (double)_element.GetValue(VisualElement.WidthProperty) * density;
            var height = (double)_element.GetValue(VisualElement.HeightProperty) * density;
            var radius = Droid.AndroidUtils.ConvertDpToPx(view.Context, _radius);
            Rect rect = new Rect(0, 0, (int)width, (int)height);
            outline.SetRoundRect(rect, radius);
        }
    }
}
