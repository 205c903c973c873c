/*
 * A Grid-based control whose XAML layout is built in the constructor. Each change to its two-way
 * bindable ValueProperty is copied as text into the label named ValueLabel.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Lorvevo.Views.CustomViews;

public partial class DropDownBox : Grid
{
	public static readonly BindableProperty ValueProperty = BindableProperty.Create(
		propertyName: "Value",
		returnType: typeof(string),
		declaringType: typeof(DropDownBox),
		defaultValue: string.Empty,
		defaultBindingMode: BindingMode.TwoWay,
		propertyChanged: ValueTextPropertyChanged);

	public string Value { get; set; }

	/// <summary>
	/// Converts the new value with ToString; a null value sets the label text to null, which shows
	/// nothing.
	/// </summary>
	private static void ValueTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
	{
		((DropDownBox)bindable).ValueLabel.Text = newValue?.ToString();			
	}

	public DropDownBox()
	{
		InitializeComponent();		
	}
}
