/*
 * An Editor subclass whose empty constructor adds no behavior.
 */
using Microsoft.Maui.Controls;

namespace Lorvevo.Views.CustomViews;

public class CustomEditor : Editor
{
    public CustomEditor()
    {
    }
}
