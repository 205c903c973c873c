/*
 * Wraps an inner entry named TextEntry in a StackLayout and exposes its text, placeholder and
 * keyboard as bindable properties. Each property's changed callback pushes the new value into
 * TextEntry. Text also flows the other way: BorderlessEntry_TextChanged copies the entry's new
 * text into ValueText. That assignment runs ValueTextPropertyChanged, which writes the same text
 * back to TextEntry and raises TextChanged. Callers can therefore either bind ValueText or
 * subscribe to TextChanged and see both typed and programmatic changes.
 */
using Microsoft.Maui.Controls;

namespace Lorvevo.Views.CustomViews
{
    public partial class UnderlinedEntry : StackLayout
    {
        public static readonly BindableProperty ValueTextProperty = BindableProperty.Create(propertyName: "ValueText",
                                                                                    returnType: typeof(string),
                                                                                    declaringType: typeof(UnderlinedEntry),
                                                                                    defaultValue: "",
                                                                                    defaultBindingMode: BindingMode.TwoWay,
                                                                                    propertyChanged: ValueTextPropertyChanged);
        public string ValueText
        {
            get => (string)GetValue(ValueTextProperty);
            set => SetValue(ValueTextProperty, value);
        }
        /// <summary>
        /// The cast is unchecked because this callback is registered only on UnderlinedEntry. For
        /// example, a binding that sets ValueText to "42" makes TextEntry.Text "42" and then raises
        /// TextChanged with sender this entry and text "42".
        /// </summary>
        static void ValueTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var entry = (UnderlinedEntry)bindable;
            entry.TextEntry.Text = newValue != null ? newValue.ToString() : null;
            // Passes TextEntry.Text rather than newValue, so subscribers receive the text the
            // entry now holds, and null stays null.
            entry.TextChanged?.Invoke(entry, entry.TextEntry.Text);
        }

        public static readonly BindableProperty PlaceholderTextProperty = BindableProperty.Create(propertyName: "PlaceholderText",
                                                                                    returnType: typeof(string),
                                                                                    declaringType: typeof(UnderlinedEntry),
                                                                                    defaultValue: "",
                                                                                    defaultBindingMode: BindingMode.TwoWay,
                                                                                    propertyChanged: PlaceholderTextPropertyChanged);
        public string PlaceholderText
        {
            get => (string)GetValue(PlaceholderTextProperty);
            set => SetValue(PlaceholderTextProperty, value);
        }
        /// <summary>
        /// A null placeholder is passed on as null instead of being converted to text.
        /// </summary>
        static void PlaceholderTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var entry = (UnderlinedEntry)bindable;
            entry.TextEntry.Placeholder = newValue != null ? newValue.ToString() : null;
        }

        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(propertyName: "Keyboard",
                                                                                    returnType: typeof(Keyboard),
                                                                                    declaringType: typeof(UnderlinedEntry),
                                                                                    defaultValue: Keyboard.Default,
                                                                                    defaultBindingMode: BindingMode.TwoWay,
                                                                                    propertyChanged: KeyboardPropertyChanged);
        public Keyboard Keyboard
        {
            get => (Keyboard)GetValue(KeyboardProperty);
            set => SetValue(KeyboardProperty, value);
        }
        /// <summary>
        /// The unguarded cast expects a Keyboard. Because the default is Keyboard.Default, this
        /// callback does not run until a different keyboard is set.
        /// </summary>
        static void KeyboardPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var entry = (UnderlinedEntry)bindable;
            entry.TextEntry.Keyboard = (Keyboard)newValue;
        }

        /// <summary>
        /// Raised after each ValueText change, whether it comes from typing, code or a binding. The
        /// string argument is the entry's current text.
        /// </summary>
        public event EventHandler<string> TextChanged;

        public UnderlinedEntry()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes the loop from typing back to the bindable property. Setting ValueText here
        /// updates two-way bindings and, through ValueTextPropertyChanged, raises TextChanged.
        /// </summary>
        private void BorderlessEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            ValueText = e.NewTextValue;
        }
    }
}
