/*
 * Adds no members; it behaves exactly like the ProgressBar it derives from.
 */
using Microsoft.Maui.Graphics;

namespace Lorvevo.Views.CustomViews;

public class ThinProgressBar : ProgressBar
{
}
