using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Mopups.Animations;
using Mopups.Enums;
using System;

namespace Lorvevo.Views.Popups
{
    // Les menus montent du bas de l'écran et y redescendent ; utilisable aussi en extension de balisage
    public class CustomMoveAnimation : MoveAnimation, IMarkupExtension<CustomMoveAnimation>
    {
        /// <summary>
        /// Menus enter from and leave towards the bottom edge. Entry eases out over 250 ms and exit
        /// eases in over 200 ms.
        /// </summary>
        public CustomMoveAnimation() : base(MoveAnimationOptions.Bottom, MoveAnimationOptions.Bottom)
        {
            DurationIn = 250;
            DurationOut = 200;
            EasingIn = Easing.CubicOut;
            EasingOut = Easing.CubicIn;
            HasBackgroundAnimation = true;
        }

        /// <summary>
        /// Returns the same instance, so XAML can use it directly as a markup extension.
        /// </summary>
        public CustomMoveAnimation ProvideValue(IServiceProvider serviceProvider) => this;

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
