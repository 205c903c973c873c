/*
 * A Frame-based custom view whose constructor loads its XAML and which exposes a bindable
 * ParentContext property.
 */
namespace Lorvevo.Views.CustomViews;

public partial class ContactViewCell : Frame
{
    private static void OnParentContextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // Null and unchanged values are skipped, so only a new non-null value is written back
        // through the setter.
        if (newValue != oldValue && newValue != null)
        {
            (bindable as ContactViewCell)!.ParentContext = newValue;
        }
    }

    /// <summary>
    /// No default value is given, so ParentContext reads null until a binding or the setter
    /// supplies one.
    /// </summary>
    public static readonly BindableProperty ParentContextProperty = BindableProperty.Create(nameof(ParentContext), typeof(object), typeof(ContactViewCell), propertyChanged: OnParentContextPropertyChanged);

    public object ParentContext
    {
        set => SetValue(ParentContextProperty, value);
        get => GetValue(ParentContextProperty);
    }

    public ContactViewCell()
    {
        InitializeComponent();
    }
}
