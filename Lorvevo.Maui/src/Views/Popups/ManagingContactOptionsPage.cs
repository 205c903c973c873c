/*
 * A popup page derived from BasePopupPage, whose content comes from markup that the constructor
 * loads.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Lorvevo.Core.Resources;
using CommunityToolkit.Maui.Animations;
using CommunityToolkit.Maui.Behaviors;
using FFImageLoading.Maui;
using Microsoft.Maui.Layouts;
using Shapes = Microsoft.Maui.Controls.Shapes;

namespace Lorvevo.Views.Popups;


public partial class ManagingContactOptionsPage : BasePopupPage
{
    public ManagingContactOptionsPage()
    {
        // Builds the markup-declared elements; without this call the page shows no content and any
        // named elements stay null.
        InitializeComponent();
    }
}
