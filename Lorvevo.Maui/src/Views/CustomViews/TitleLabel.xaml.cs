/*
 * Shows a title string inside a StackLayout: the bindable Title property copies each new value
 * into the child label TitleText. TitleText exists only after InitializeComponent, so the
 * constructor must run first. The two-way default binding lets a bound view model read back what
 * was set.
 */
using Microsoft.Maui.Controls;

namespace Lorvevo.Views.CustomViews;

public partial class TitleLabel : StackLayout
{
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(propertyName: "Title",
                                                                                    returnType: typeof(string),
                                                                                    declaringType: typeof(TitleLabel),
                                                                                    defaultValue: string.Empty,
                                                                                    defaultBindingMode: BindingMode.TwoWay,
                                                                                    propertyChanged: TitleTextPropertyChanged);
    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    /// <summary>
    /// Any bindable that is not a TitleLabel is ignored. A null new value sets the label text to
    /// null instead of throwing.
    /// </summary>
    private static void TitleTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        if (bindable is TitleLabel titleLabel)
            titleLabel.TitleText.Text = newValue?.ToString();
    }

    public TitleLabel()
	{
		InitializeComponent();
	}
}
