/*
 * Defines a Frame-based view whose contents come from its XAML half, exposing two bindable
 * properties for markup: ParentContext, any object, bound two-way and null by default, and
 * Selectable, a one-way flag that is false by default. Each property's change callback casts the
 * bindable to this view and writes the new value back onto the same property.
 */
using FFImageLoading.Maui;
using Lorvevo.Effects;
using Microsoft.Maui.Controls;

namespace Lorvevo.Views.CustomViews
{
    public partial class ContactAccessViewCell : Frame
    {
        /// <summary>
        /// Two-way by default, so a value set from the view flows back to the bound source even
        /// when the binding names no mode.
        /// </summary>
        public static readonly BindableProperty ParentContextProperty = BindableProperty.Create(
            propertyName: "ParentContext",
            returnType: typeof(object),
            declaringType: typeof(ContactAccessViewCell),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnParentContextPropertyChanged);

        public object ParentContext
        {
            get => GetValue(ParentContextProperty);
            set => SetValue(ParentContextProperty, value);
        }

        private static void OnParentContextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Null is skipped, so clearing the context never reaches the write-back below.
            if (newValue != oldValue && newValue != null)
            {
                var control = (ContactAccessViewCell)bindable;
                control.ParentContext = newValue;
            }
        }

        public static readonly BindableProperty SelectableProperty = BindableProperty.Create(
            propertyName: "Selectable",
            returnType: typeof(bool),
            declaringType: typeof(ContactAccessViewCell),
            defaultValue: false,
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: OnSelectablePropertyChanged);

        public bool Selectable
        {
            get => (bool)GetValue(SelectableProperty);
            set => SetValue(SelectableProperty, value);
        }

        private static void OnSelectablePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The is-bool check guards the unboxing cast below.
            if (newValue != oldValue && newValue is bool)
            {
                var control = (ContactAccessViewCell)bindable;
                control.Selectable = (bool)newValue;
            }
        }

        public ContactAccessViewCell()
        {
            // Builds the child views declared in this class's XAML.
            InitializeComponent();
        }
    }
}
