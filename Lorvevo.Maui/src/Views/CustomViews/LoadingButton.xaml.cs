/*
 * Wraps an inner button and an activity indicator, declared in the accompanying XAML, behind one
 * set of bindable properties. Most properties have a changed callback that copies the new value
 * onto the inner button. TextColor and BackgroundColor have no callback and are only stored here.
 * Setting IsBusy disables the button, starts the indicator and fades it in, then blanks the label.
 * Clearing IsBusy reverses these steps and restores the label from the remembered text. Clicks on
 * the inner button are raised again through this control's Clicked event.
 */
using System;
using System.Windows.Input;
using CommunityToolkit.Maui.Extensions;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Threading.Tasks;

namespace Lorvevo.Views.CustomViews;

public partial class LoadingButton : ContentView
{
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(LoadingButton),  defaultBindingMode: BindingMode.TwoWay, propertyChanged: TextUpdated);
    public static readonly BindableProperty CommandProperty  = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(LoadingButton),  defaultBindingMode: BindingMode.TwoWay, propertyChanged: CommandUpdated);
    public static readonly BindableProperty CommandParameterProperty  = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(LoadingButton),  defaultBindingMode: BindingMode.TwoWay, propertyChanged: CommandParameterUpdated);
    /// <summary>
    /// The callback is an async lambda, so the property setter can return before the fade in
    /// IsBusyUpdated has finished.
    /// </summary>
    public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(LoadingButton), defaultBindingMode: BindingMode.TwoWay, propertyChanged: async (bindable, oldValue, newValue) => await IsBusyUpdated(bindable, newValue));
    public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(LoadingButton), defaultBindingMode: BindingMode.TwoWay, propertyChanged: CornerRadiusUpdated);
    public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(LoadingButton), defaultBindingMode: BindingMode.TwoWay);
    public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(LoadingButton),  defaultBindingMode: BindingMode.TwoWay, propertyChanged: FontSizeUpdated);
    public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(LoadingButton),  defaultBindingMode: BindingMode.TwoWay, propertyChanged: FontAttributesUpdated);
    public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(LoadingButton), defaultBindingMode: BindingMode.TwoWay);



    /// <summary>
    /// Starting the event with an empty delegate means it is never null at first, so it can be
    /// raised with no subscribers.
    /// </summary>
    public event EventHandler Clicked = delegate { };
    /// <summary>
    /// Holds the last string received through Text. While the control is busy the inner button's
    /// text is blanked, so IsBusyUpdated reads this field to restore the label afterwards.
    /// </summary>
    private string buttonText;
    public LoadingButton()
    { 
        InitializeComponent();
        // Pointing the inner button's binding context at this control lets any bindings declared
        // on it resolve against these properties.
        InnerButton.BindingContext = this;

        InnerButton.Clicked += OnClicked;
        // At this point CornerRadius still holds its default of 0. Later values arrive through
        // CornerRadiusUpdated.
        InnerButton.CornerRadius = CornerRadius;
    }
    
    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }
    
    public double FontSize
    {
        get => (double)GetValue(FontSizeProperty);
        set => SetValue(FontSizeProperty, value);
    }
    
    public FontAttributes FontAttributes
    {
        get => (FontAttributes)GetValue(FontAttributesProperty);
        set => SetValue(FontAttributesProperty, value);
    }
    
    public  ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }
    
    public object CommandParameter
    {
        get =>  GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    public bool IsBusy
    {
        get => (bool)GetValue(IsBusyProperty);
        set => SetValue(IsBusyProperty, value);
    }

    public int CornerRadius
    {
        get => (int)GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }

    public Color BackgroundColor
    {
        get => (Color)GetValue(BackgroundColorProperty);
        set => SetValue(BackgroundColorProperty, value);
    }
    
    public Color TextColor
    {
        get => (Color)GetValue(TextColorProperty);
        set => SetValue(TextColorProperty, value);
    }

    /// <summary>
    /// The sender passed on is the inner button, not this LoadingButton.
    /// </summary>
    void OnClicked(object sender, EventArgs args)
    {
        Clicked?.Invoke(sender, args);
    }

    static void TextUpdated(object sender, object oldValue, object newValue)
    {
        if (sender is LoadingButton loadingButton)
        {
            // A null Text fails this check, so clearing Text leaves both the label and the
            // remembered text unchanged.
            if (newValue is string) 
            {
                string newString = (string)newValue;
                loadingButton.buttonText = newString;
                loadingButton.InnerButton.Text = newString;
            }
        }
    }

    static void FontSizeUpdated(object sender, object oldValue, object newValue)
    {
        if (sender is LoadingButton loadingButton)
        {
            if (newValue is double) 
            {
                var newDouble = (double)newValue;
                loadingButton.InnerButton.FontSize = newDouble;
            }
        }
    }
    
    static void FontAttributesUpdated(object sender, object oldValue, object newValue)
    {
        if (sender is LoadingButton loadingButton)
        {
            if (newValue is FontAttributes) 
            {
                FontAttributes newAttribute = (FontAttributes)newValue;
                loadingButton.InnerButton.FontAttributes = newAttribute;
            }
        }
    }

    static void CommandUpdated(object sender, object oldValue, object newValue)
    {
        if (sender is LoadingButton loadingButton)
        {
            // A null command fails the type test, so the inner button keeps its previous command.
            if (newValue is ICommand) 
            {
                ICommand newCommand = newValue as ICommand;
                loadingButton.InnerButton.Command = newCommand;
            }
        }
    }

    static void CommandParameterUpdated(object sender, object oldValue, object newValue)
    {
        if (sender is LoadingButton loadingButton)
        {
            // Null is skipped, so the inner button keeps its last non-null parameter.
            if (newValue != null) 
            {
                loadingButton.InnerButton.CommandParameter = newValue;
            }
        }
    }

    /// <summary>
    /// The method does nothing unless the sender is a LoadingButton and the new value is a bool.
    /// </summary>
    static async Task IsBusyUpdated(object sender, object newValue)
    {
        if (sender is LoadingButton activityButton && 
            newValue is bool)
        {
            var newBool = (bool)newValue;

            //To stop the user from pressing the button twice
            activityButton.InnerButton.IsEnabled = !newBool;

            activityButton.InnerActivityIndicator.IsRunning = newBool;

            // Visibility and the enabled state change before the fade. When turning on, the
            // indicator is already visible while its opacity rises. When turning off, it is hidden
            // at once, so the fade to 0 is not seen.
            activityButton.InnerActivityIndicator.IsEnabled = activityButton.InnerActivityIndicator.IsVisible = newBool;

            await activityButton.InnerActivityIndicator.FadeTo(newBool ? 1 : 0);

            // The label changes only after the fade completes. Setting IsBusy to true keeps the
            // text showing until the indicator reaches full opacity, then empties it. Setting it
            // to false restores buttonText once the fade to 0 ends.
            activityButton.InnerButton.Text = newBool ? string.Empty : activityButton.buttonText;
        }
    }
    static void CornerRadiusUpdated(object sender, object oldValue, object newValue)
    {
        // Only int values are applied; anything else leaves the inner button's radius unchanged.
        if (sender is LoadingButton loadingButton && newValue is int)
        {
            var cornerRadius = (int)newValue;
            loadingButton.InnerButton.CornerRadius = cornerRadius;
        }
    }
}
