// Stand-in for Microsoft.Maui.Controls views (Label/Span/FormattedString, Button, ImageButton, Image, Entry/Editor,
// Switch, Slider, ProgressBar, ActivityIndicator, BoxView, CheckBox, WebView) and gesture recognizers: plain bindable objects.
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum TextType { Text, Html }
    public enum EditorAutoSizeOption { Disabled, TextChanges }

    static class Bp
    {
        public static BindableProperty Of<TOwner, T>(string name, T def = default, BindingMode mode = BindingMode.OneWay, BindableProperty.BindingPropertyChangedDelegate changed = null, BindableProperty.CoerceValueDelegate coerce = null)
            => BindableProperty.Create(name, typeof(T), typeof(TOwner), def, mode, propertyChanged: changed, coerceValue: coerce);
    }

    [ContentProperty(nameof(Text))]
    public class Label : View, ILabel
    {
        public static readonly BindableProperty TextProperty = Bp.Of<Label, string>(nameof(Text));
        public static readonly BindableProperty FormattedTextProperty = Bp.Of<Label, FormattedString>(nameof(FormattedText), changed: (b, o, n) => { ((Label)b).RemoveLogicalChild((Element)o); ((Label)b).AddLogicalChild((Element)n); });
        public static readonly BindableProperty FontFamilyProperty = Bp.Of<Label, string>(nameof(FontFamily));
        public static readonly BindableProperty FontSizeProperty = Bp.Of<Label, double>(nameof(FontSize), 14d);
        public static readonly BindableProperty FontAttributesProperty = Bp.Of<Label, FontAttributes>(nameof(FontAttributes));
        public static readonly BindableProperty TextColorProperty = Bp.Of<Label, Color>(nameof(TextColor));
        public static readonly BindableProperty HorizontalTextAlignmentProperty = Bp.Of<Label, TextAlignment>(nameof(HorizontalTextAlignment));
        public static readonly BindableProperty VerticalTextAlignmentProperty = Bp.Of<Label, TextAlignment>(nameof(VerticalTextAlignment));
        public static readonly BindableProperty LineBreakModeProperty = Bp.Of<Label, LineBreakMode>(nameof(LineBreakMode), LineBreakMode.WordWrap);
        public static readonly BindableProperty MaxLinesProperty = Bp.Of<Label, int>(nameof(MaxLines), -1);
        public static readonly BindableProperty LineHeightProperty = Bp.Of<Label, double>(nameof(LineHeight), -1d);
        public static readonly BindableProperty PaddingProperty = Bp.Of<Label, Thickness>(nameof(Padding));
        public static readonly BindableProperty TextTransformProperty = Bp.Of<Label, TextTransform>(nameof(TextTransform), TextTransform.Default);
        public static readonly BindableProperty TextDecorationsProperty = Bp.Of<Label, TextDecorations>(nameof(TextDecorations));
        public static readonly BindableProperty CharacterSpacingProperty = Bp.Of<Label, double>(nameof(CharacterSpacing));
        public static readonly BindableProperty TextTypeProperty = Bp.Of<Label, TextType>(nameof(TextType));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public FormattedString FormattedText { get => (FormattedString)GetValue(FormattedTextProperty); set => SetValue(FormattedTextProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
        public int MaxLines { get => (int)GetValue(MaxLinesProperty); set => SetValue(MaxLinesProperty, value); }
        public double LineHeight { get => (double)GetValue(LineHeightProperty); set => SetValue(LineHeightProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public TextTransform TextTransform { get => (TextTransform)GetValue(TextTransformProperty); set => SetValue(TextTransformProperty, value); }
        public TextDecorations TextDecorations { get => (TextDecorations)GetValue(TextDecorationsProperty); set => SetValue(TextDecorationsProperty, value); }
        public double CharacterSpacing { get => (double)GetValue(CharacterSpacingProperty); set => SetValue(CharacterSpacingProperty, value); }
        public TextType TextType { get => (TextType)GetValue(TextTypeProperty); set => SetValue(TextTypeProperty, value); }

        /// <summary>
        /// The size comes from a character-count estimate, not from the platform text measurement
        /// that MAUI's handlers perform. When FormattedText is set, it is measured by its joined
        /// span text.
        /// </summary>
        protected override Size MeasureOverride(double widthConstraint, double heightConstraint) => TextSize.Estimate(FormattedText?.ToString() ?? Text, FontSize, Padding, widthConstraint, MaxLines);
    }

    static class TextSize
    {
        /// <summary>
        /// This fixed guess replaces platform measurement for the stub views. Each character is
        /// 0.55 of the font size wide and a line is 1.25 of it tall. For example, "Hello" at size
        /// 14 with no padding is 38.5 wide. With a width constraint of 20 it needs Ceiling(38.5 /
        /// 20) = 2 lines, so the size is 20 by 35. Empty text still takes one line's height. An
        /// infinite or non-positive width keeps the text on one line.
        /// </summary>
        public static Size Estimate(string text, double fontSize, Thickness padding, double maxWidth, int maxLines = -1)
        {
            var lineH = fontSize * 1.25;
            if (string.IsNullOrEmpty(text)) return new(padding.HorizontalThickness, lineH + padding.VerticalThickness);
            var w = text.Length * fontSize * 0.55;
            var avail = double.IsFinite(maxWidth) && maxWidth > 0 ? maxWidth - padding.HorizontalThickness : double.PositiveInfinity;
            var lines = Math.Max(1, (int)Math.Ceiling(w / avail));
            if (maxLines > 0) lines = Math.Min(lines, maxLines);
            return new(Math.Min(w, avail) + padding.HorizontalThickness, lines * lineH + padding.VerticalThickness);
        }
    }

    public class GestureElement : NavigableElement
    {
        IList<IGestureRecognizer> _gestures;
        public IList<IGestureRecognizer> GestureRecognizers => _gestures ??= new ObservableOwnedList<IGestureRecognizer>(g => AddLogicalChild(g as Element), g => RemoveLogicalChild(g as Element));
    }

    [ContentProperty(nameof(Text))]
    public class Span : GestureElement
    {
        public static readonly BindableProperty TextProperty = Bp.Of<Span, string>(nameof(Text), "");
        public static readonly BindableProperty TextColorProperty = Bp.Of<Span, Color>(nameof(TextColor));
        public static readonly BindableProperty BackgroundColorProperty = Bp.Of<Span, Color>(nameof(BackgroundColor));
        public static readonly BindableProperty FontFamilyProperty = Bp.Of<Span, string>(nameof(FontFamily));
        public static readonly BindableProperty FontSizeProperty = Bp.Of<Span, double>(nameof(FontSize), 14d);
        public static readonly BindableProperty FontAttributesProperty = Bp.Of<Span, FontAttributes>(nameof(FontAttributes));
        public static readonly BindableProperty TextDecorationsProperty = Bp.Of<Span, TextDecorations>(nameof(TextDecorations));
        public static readonly BindableProperty LineHeightProperty = Bp.Of<Span, double>(nameof(LineHeight), -1d);
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public TextDecorations TextDecorations { get => (TextDecorations)GetValue(TextDecorationsProperty); set => SetValue(TextDecorationsProperty, value); }
        public double LineHeight { get => (double)GetValue(LineHeightProperty); set => SetValue(LineHeightProperty, value); }
    }

    [ContentProperty(nameof(Spans))]
    public class FormattedString : Element
    {
        IList<Span> _spans;
        public IList<Span> Spans => _spans ??= new ObservableOwnedList<Span>(s => AddLogicalChild(s), s => RemoveLogicalChild(s));
        public static implicit operator FormattedString(string text) => new() { Spans = { new Span { Text = text } } };
        public static explicit operator string(FormattedString formatted) => formatted?.ToString();
        public override string ToString() => string.Concat(Spans.Select(s => s.Text));
    }

    public class Button : View, IButton
    {
        public sealed class ButtonContentLayout(ButtonContentLayout.ImagePosition position, double spacing)
        {
            public enum ImagePosition { Left, Top, Right, Bottom }
            public ImagePosition Position { get; } = position;
            public double Spacing { get; } = spacing;
        }

        public static readonly BindableProperty TextProperty = Bp.Of<Button, string>(nameof(Text));
        public static readonly BindableProperty TextColorProperty = Bp.Of<Button, Color>(nameof(TextColor));
        public static readonly BindableProperty FontFamilyProperty = Bp.Of<Button, string>(nameof(FontFamily));
        public static readonly BindableProperty FontSizeProperty = Bp.Of<Button, double>(nameof(FontSize), 14d);
        public static readonly BindableProperty FontAttributesProperty = Bp.Of<Button, FontAttributes>(nameof(FontAttributes));
        public static readonly BindableProperty CommandProperty = Bp.Of<Button, ICommand>(nameof(Command));
        public static readonly BindableProperty CommandParameterProperty = Bp.Of<Button, object>(nameof(CommandParameter));
        public static readonly BindableProperty ImageSourceProperty = Bp.Of<Button, ImageSource>(nameof(ImageSource));
        public static readonly BindableProperty PaddingProperty = Bp.Of<Button, Thickness>(nameof(Padding), new Thickness(double.NaN));
        public static readonly BindableProperty CornerRadiusProperty = Bp.Of<Button, int>(nameof(CornerRadius), -1);
        public static readonly BindableProperty BorderColorProperty = Bp.Of<Button, Color>(nameof(BorderColor));
        public static readonly BindableProperty BorderWidthProperty = Bp.Of<Button, double>(nameof(BorderWidth), -1d);
        public static readonly BindableProperty LineBreakModeProperty = Bp.Of<Button, LineBreakMode>(nameof(LineBreakMode), LineBreakMode.NoWrap);
        public static readonly BindableProperty TextTransformProperty = Bp.Of<Button, TextTransform>(nameof(TextTransform), TextTransform.Default);
        public static readonly BindableProperty CharacterSpacingProperty = Bp.Of<Button, double>(nameof(CharacterSpacing));
        public static readonly BindableProperty ContentLayoutProperty = Bp.Of<Button, ButtonContentLayout>(nameof(ContentLayout), new ButtonContentLayout(ButtonContentLayout.ImagePosition.Left, 10));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
        public TextTransform TextTransform { get => (TextTransform)GetValue(TextTransformProperty); set => SetValue(TextTransformProperty, value); }
        public double CharacterSpacing { get => (double)GetValue(CharacterSpacingProperty); set => SetValue(CharacterSpacingProperty, value); }
        public ButtonContentLayout ContentLayout { get => (ButtonContentLayout)GetValue(ContentLayoutProperty); set => SetValue(ContentLayoutProperty, value); }

        public event EventHandler Clicked;
        public event EventHandler Pressed;
        public event EventHandler Released;

        /// <summary>A tap on the button: Pressed, Released, Clicked, then the command if it can execute.</summary>
        public void SendClicked()
        {
            // One call stands for a whole tap and also raises Pressed and Released. MAUI's
            // SendClicked raises only the click and runs the command. A disabled or hidden button
            // ignores the call.
            if (!IsEnabled || !IsVisible) return;
            Pressed?.Invoke(this, EventArgs.Empty);
            Released?.Invoke(this, EventArgs.Empty);
            Clicked?.Invoke(this, EventArgs.Empty);
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
        }

        /// <summary>
        /// The size is estimated, not measured by the platform. While Padding keeps its NaN
        /// default, a padding of 16 by 10 is assumed, the text is held to one line, and an image
        /// adds a fixed 24 to the width. For example, "OK" at size 14 with no width limit is 2 × 14
        /// × 0.55 = 15.4 plus 32 padding, so 47.4 wide, and 17.5 + 20 = 37.5 tall.
        /// </summary>
        protected override Size MeasureOverride(double w, double h)
        {
            var p = double.IsNaN(Padding.Left) ? new Thickness(16, 10) : Padding;
            return TextSize.Estimate(Text, FontSize, p, w, 1) + (ImageSource != null ? new Size(24, 0) : Size.Zero);
        }
    }

    public class ImageButton : View, IImage
    {
        public static readonly BindableProperty SourceProperty = Bp.Of<ImageButton, ImageSource>(nameof(Source));
        public static readonly BindableProperty AspectProperty = Bp.Of<ImageButton, Aspect>(nameof(Aspect));
        public static readonly BindableProperty CommandProperty = Bp.Of<ImageButton, ICommand>(nameof(Command));
        public static readonly BindableProperty CommandParameterProperty = Bp.Of<ImageButton, object>(nameof(CommandParameter));
        public static readonly BindableProperty PaddingProperty = Bp.Of<ImageButton, Thickness>(nameof(Padding));
        public static readonly BindableProperty CornerRadiusProperty = Bp.Of<ImageButton, int>(nameof(CornerRadius));
        public static readonly BindableProperty BorderColorProperty = Bp.Of<ImageButton, Color>(nameof(BorderColor));
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public event EventHandler Clicked;
        public void SendClicked()
        {
            if (!IsEnabled || !IsVisible) return;
            Clicked?.Invoke(this, EventArgs.Empty);
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
        }
    }

    public class Image : View, IImage
    {
        public static readonly BindableProperty SourceProperty = Bp.Of<Image, ImageSource>(nameof(Source));
        public static readonly BindableProperty AspectProperty = Bp.Of<Image, Aspect>(nameof(Aspect), Aspect.AspectFit);
        public static readonly BindableProperty IsOpaqueProperty = Bp.Of<Image, bool>(nameof(IsOpaque));
        public static readonly BindableProperty IsAnimationPlayingProperty = Bp.Of<Image, bool>(nameof(IsAnimationPlaying));
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        public bool IsOpaque { get => (bool)GetValue(IsOpaqueProperty); set => SetValue(IsOpaqueProperty, value); }
        public bool IsAnimationPlaying { get => (bool)GetValue(IsAnimationPlayingProperty); set => SetValue(IsAnimationPlayingProperty, value); }
        /// <summary>
        /// This is always false in the stub, because no image is ever loaded. In MAUI it is true
        /// while the source is loading.
        /// </summary>
        public bool IsLoading => false;
    }

    public class TextChangedEventArgs(string oldTextValue, string newTextValue) : EventArgs
    {
        public string OldTextValue { get; } = oldTextValue;
        public string NewTextValue { get; } = newTextValue;
    }

    public abstract class InputView : View, IEntry
    {
        public static readonly BindableProperty TextProperty = Bp.Of<InputView, string>(nameof(Text), null, BindingMode.TwoWay,
            (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));
        public static readonly BindableProperty PlaceholderProperty = Bp.Of<InputView, string>(nameof(Placeholder));
        public static readonly BindableProperty PlaceholderColorProperty = Bp.Of<InputView, Color>(nameof(PlaceholderColor));
        public static readonly BindableProperty TextColorProperty = Bp.Of<InputView, Color>(nameof(TextColor));
        public static readonly BindableProperty FontFamilyProperty = Bp.Of<InputView, string>(nameof(FontFamily));
        public static readonly BindableProperty FontSizeProperty = Bp.Of<InputView, double>(nameof(FontSize), 14d);
        public static readonly BindableProperty FontAttributesProperty = Bp.Of<InputView, FontAttributes>(nameof(FontAttributes));
        public static readonly BindableProperty KeyboardProperty = Bp.Of<InputView, Keyboard>(nameof(Keyboard), Keyboard.Default);
        public static readonly BindableProperty MaxLengthProperty = Bp.Of<InputView, int>(nameof(MaxLength), int.MaxValue);
        public static readonly BindableProperty IsReadOnlyProperty = Bp.Of<InputView, bool>(nameof(IsReadOnly));
        public static readonly BindableProperty IsSpellCheckEnabledProperty = Bp.Of<InputView, bool>(nameof(IsSpellCheckEnabled), true);
        public static readonly BindableProperty IsTextPredictionEnabledProperty = Bp.Of<InputView, bool>(nameof(IsTextPredictionEnabled), true);
        public static readonly BindableProperty CharacterSpacingProperty = Bp.Of<InputView, double>(nameof(CharacterSpacing));
        public static readonly BindableProperty TextTransformProperty = Bp.Of<InputView, TextTransform>(nameof(TextTransform), TextTransform.Default);
        public static readonly BindableProperty CursorPositionProperty = Bp.Of<InputView, int>(nameof(CursorPosition));
        public static readonly BindableProperty SelectionLengthProperty = Bp.Of<InputView, int>(nameof(SelectionLength));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Color PlaceholderColor { get => (Color)GetValue(PlaceholderColorProperty); set => SetValue(PlaceholderColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
        public int MaxLength { get => (int)GetValue(MaxLengthProperty); set => SetValue(MaxLengthProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public bool IsSpellCheckEnabled { get => (bool)GetValue(IsSpellCheckEnabledProperty); set => SetValue(IsSpellCheckEnabledProperty, value); }
        public bool IsTextPredictionEnabled { get => (bool)GetValue(IsTextPredictionEnabledProperty); set => SetValue(IsTextPredictionEnabledProperty, value); }
        public double CharacterSpacing { get => (double)GetValue(CharacterSpacingProperty); set => SetValue(CharacterSpacingProperty, value); }
        public TextTransform TextTransform { get => (TextTransform)GetValue(TextTransformProperty); set => SetValue(TextTransformProperty, value); }
        public int CursorPosition { get => (int)GetValue(CursorPositionProperty); set => SetValue(CursorPositionProperty, value); }
        public int SelectionLength { get => (int)GetValue(SelectionLengthProperty); set => SetValue(SelectionLengthProperty, value); }
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler Completed;
        /// <summary>The user pressed the keyboard's return key.</summary>
        public virtual void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
        /// <summary>
        /// The size is estimated from the text, or from the placeholder when the text is empty, on
        /// one line with a fixed padding of 4 by 8, instead of measuring the platform editor. An
        /// Editor is measured the same way.
        /// </summary>
        protected override Size MeasureOverride(double w, double h) => TextSize.Estimate(string.IsNullOrEmpty(Text) ? Placeholder : Text, FontSize, new Thickness(4, 8), w, 1);
    }

    public class Entry : InputView
    {
        public static readonly BindableProperty IsPasswordProperty = Bp.Of<Entry, bool>(nameof(IsPassword));
        public static readonly BindableProperty ReturnTypeProperty = Bp.Of<Entry, ReturnType>(nameof(ReturnType));
        public static readonly BindableProperty ReturnCommandProperty = Bp.Of<Entry, ICommand>(nameof(ReturnCommand));
        public static readonly BindableProperty ReturnCommandParameterProperty = Bp.Of<Entry, object>(nameof(ReturnCommandParameter));
        public static readonly BindableProperty ClearButtonVisibilityProperty = Bp.Of<Entry, ClearButtonVisibility>(nameof(ClearButtonVisibility));
        public static readonly BindableProperty HorizontalTextAlignmentProperty = Bp.Of<Entry, TextAlignment>(nameof(HorizontalTextAlignment));
        public static readonly BindableProperty VerticalTextAlignmentProperty = Bp.Of<Entry, TextAlignment>(nameof(VerticalTextAlignment), TextAlignment.Center);
        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
        public ReturnType ReturnType { get => (ReturnType)GetValue(ReturnTypeProperty); set => SetValue(ReturnTypeProperty, value); }
        public ICommand ReturnCommand { get => (ICommand)GetValue(ReturnCommandProperty); set => SetValue(ReturnCommandProperty, value); }
        public object ReturnCommandParameter { get => GetValue(ReturnCommandParameterProperty); set => SetValue(ReturnCommandParameterProperty, value); }
        public ClearButtonVisibility ClearButtonVisibility { get => (ClearButtonVisibility)GetValue(ClearButtonVisibilityProperty); set => SetValue(ClearButtonVisibilityProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public override void SendCompleted() { base.SendCompleted(); if (ReturnCommand?.CanExecute(ReturnCommandParameter) == true) ReturnCommand.Execute(ReturnCommandParameter); }
    }

    public class Editor : InputView
    {
        public static readonly BindableProperty AutoSizeProperty = Bp.Of<Editor, EditorAutoSizeOption>(nameof(AutoSize));
        public EditorAutoSizeOption AutoSize { get => (EditorAutoSizeOption)GetValue(AutoSizeProperty); set => SetValue(AutoSizeProperty, value); }
    }

    public class ToggledEventArgs(bool value) : EventArgs { public bool Value { get; } = value; }
    public class CheckedChangedEventArgs(bool value) : EventArgs { public bool Value { get; } = value; }
    public class ValueChangedEventArgs(double oldValue, double newValue) : EventArgs { public double OldValue { get; } = oldValue; public double NewValue { get; } = newValue; }

    public class Switch : View
    {
        public static readonly BindableProperty IsToggledProperty = Bp.Of<Switch, bool>(nameof(IsToggled), false, BindingMode.TwoWay, (b, o, n) => ((Switch)b).Toggled?.Invoke(b, new ToggledEventArgs((bool)n)));
        public static readonly BindableProperty OnColorProperty = Bp.Of<Switch, Color>(nameof(OnColor));
        public static readonly BindableProperty ThumbColorProperty = Bp.Of<Switch, Color>(nameof(ThumbColor));
        public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }
        public Color OnColor { get => (Color)GetValue(OnColorProperty); set => SetValue(OnColorProperty, value); }
        public Color ThumbColor { get => (Color)GetValue(ThumbColorProperty); set => SetValue(ThumbColorProperty, value); }
        public event EventHandler<ToggledEventArgs> Toggled;
    }

    public class CheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = Bp.Of<CheckBox, bool>(nameof(IsChecked), false, BindingMode.TwoWay, (b, o, n) => ((CheckBox)b).CheckedChanged?.Invoke(b, new CheckedChangedEventArgs((bool)n)));
        public static readonly BindableProperty ColorProperty = Bp.Of<CheckBox, Color>(nameof(Color));
        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;
    }

    public class Slider : View
    {
        public static readonly BindableProperty MinimumProperty = Bp.Of<Slider, double>(nameof(Minimum), 0d, changed: (b, o, n) => ((Slider)b).CoerceValue(ValueProperty));
        public static readonly BindableProperty MaximumProperty = Bp.Of<Slider, double>(nameof(Maximum), 1d, changed: (b, o, n) => ((Slider)b).CoerceValue(ValueProperty));
        public static readonly BindableProperty ValueProperty = Bp.Of<Slider, double>(nameof(Value), 0d, BindingMode.TwoWay,
            (b, o, n) => ((Slider)b).ValueChanged?.Invoke(b, new ValueChangedEventArgs((double)o, (double)n)),
            (b, v) => Math.Clamp((double)v, ((Slider)b).Minimum, Math.Max(((Slider)b).Minimum, ((Slider)b).Maximum)));
        public static readonly BindableProperty MinimumTrackColorProperty = Bp.Of<Slider, Color>(nameof(MinimumTrackColor));
        public static readonly BindableProperty MaximumTrackColorProperty = Bp.Of<Slider, Color>(nameof(MaximumTrackColor));
        public static readonly BindableProperty ThumbColorProperty = Bp.Of<Slider, Color>(nameof(ThumbColor));
        public static readonly BindableProperty ThumbImageSourceProperty = Bp.Of<Slider, ImageSource>(nameof(ThumbImageSource));
        public static readonly BindableProperty DragStartedCommandProperty = Bp.Of<Slider, ICommand>(nameof(DragStartedCommand));
        public static readonly BindableProperty DragCompletedCommandProperty = Bp.Of<Slider, ICommand>(nameof(DragCompletedCommand));
        public Slider() { }
        /// <summary>
        /// Any pair of bounds is accepted here, unlike MAUI, which throws
        /// ArgumentOutOfRangeException when min is not below max. If Maximum ends up below Minimum,
        /// the clamp on Value pins it at Minimum: with 5 and 2, a value of 3 becomes 5.
        /// </summary>
        public Slider(double min, double max, double val) { Maximum = max; Minimum = min; Value = val; }
        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public Color MinimumTrackColor { get => (Color)GetValue(MinimumTrackColorProperty); set => SetValue(MinimumTrackColorProperty, value); }
        public Color MaximumTrackColor { get => (Color)GetValue(MaximumTrackColorProperty); set => SetValue(MaximumTrackColorProperty, value); }
        public Color ThumbColor { get => (Color)GetValue(ThumbColorProperty); set => SetValue(ThumbColorProperty, value); }
        public ImageSource ThumbImageSource { get => (ImageSource)GetValue(ThumbImageSourceProperty); set => SetValue(ThumbImageSourceProperty, value); }
        public ICommand DragStartedCommand { get => (ICommand)GetValue(DragStartedCommandProperty); set => SetValue(DragStartedCommandProperty, value); }
        public ICommand DragCompletedCommand { get => (ICommand)GetValue(DragCompletedCommandProperty); set => SetValue(DragCompletedCommandProperty, value); }
        public event EventHandler<ValueChangedEventArgs> ValueChanged;
        public event EventHandler DragStarted;
        public event EventHandler DragCompleted;
        /// <summary>A user drag of the thumb to a value.</summary>
        public void SendDrag(double value)
        {
            DragStarted?.Invoke(this, EventArgs.Empty); DragStartedCommand?.Execute(null);
            Value = value;
            DragCompleted?.Invoke(this, EventArgs.Empty); DragCompletedCommand?.Execute(null);
        }
    }

    public class ProgressBar : View
    {
        public static readonly BindableProperty ProgressProperty = Bp.Of<ProgressBar, double>(nameof(Progress), 0d, coerce: (b, v) => Math.Clamp((double)v, 0, 1));
        public static readonly BindableProperty ProgressColorProperty = Bp.Of<ProgressBar, Color>(nameof(ProgressColor));
        public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }
        public Color ProgressColor { get => (Color)GetValue(ProgressColorProperty); set => SetValue(ProgressColorProperty, value); }
        /// <summary>
        /// Progress is set at once and a finished task holding true is returned, so length and
        /// easing are ignored. MAUI animates from the current value over length milliseconds using
        /// the easing.
        /// </summary>
        public Task<bool> ProgressTo(double value, uint length, Easing easing) { Progress = value; return Task.FromResult(true); }
    }

    public class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = Bp.Of<ActivityIndicator, bool>(nameof(IsRunning));
        public static readonly BindableProperty ColorProperty = Bp.Of<ActivityIndicator, Color>(nameof(Color));
        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = Bp.Of<BoxView, Color>(nameof(Color));
        public static readonly BindableProperty CornerRadiusProperty = Bp.Of<BoxView, CornerRadius>(nameof(CornerRadius));
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        protected override Size MeasureOverride(double w, double h) => new(40, 40);
    }

    /// <summary>A web page shown in the app (WebPage): only its address is kept, nothing is loaded.</summary>
    public class WebView : View
    {
        public static readonly BindableProperty SourceProperty = Bp.Of<WebView, WebViewSource>(nameof(Source));
        public WebViewSource Source { get => (WebViewSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
    }

    public abstract class WebViewSource : BindableObject
    {
        public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
        public static implicit operator WebViewSource(Uri url) => new UrlWebViewSource { Url = url?.ToString() };
    }

    public class UrlWebViewSource : WebViewSource
    {
        public string Url { get; set; }
        public override string ToString() => Url;
    }

    // ---- gestures ----
    public interface IGestureRecognizer : System.ComponentModel.INotifyPropertyChanged { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public class TappedEventArgs(object parameter) : EventArgs { public object Parameter { get; } = parameter; }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = Bp.Of<TapGestureRecognizer, ICommand>(nameof(Command));
        public static readonly BindableProperty CommandParameterProperty = Bp.Of<TapGestureRecognizer, object>(nameof(CommandParameter));
        public static readonly BindableProperty NumberOfTapsRequiredProperty = Bp.Of<TapGestureRecognizer, int>(nameof(NumberOfTapsRequired), 1);
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty); set => SetValue(NumberOfTapsRequiredProperty, value); }
        public event EventHandler<TappedEventArgs> Tapped;
        /// <summary>A tap (of NumberOfTapsRequired taps) on the view holding this recognizer.</summary>
        public void SendTapped(Element sender)
        {
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
        }
    }

    [Flags] public enum SwipeDirection { Right = 1, Left = 2, Up = 4, Down = 8 }
    public class SwipedEventArgs(object parameter, SwipeDirection direction) : EventArgs { public object Parameter { get; } = parameter; public SwipeDirection Direction { get; } = direction; }

    public sealed class SwipeGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = Bp.Of<SwipeGestureRecognizer, ICommand>(nameof(Command));
        public static readonly BindableProperty CommandParameterProperty = Bp.Of<SwipeGestureRecognizer, object>(nameof(CommandParameter));
        public static readonly BindableProperty DirectionProperty = Bp.Of<SwipeGestureRecognizer, SwipeDirection>(nameof(Direction));
        public static readonly BindableProperty ThresholdProperty = Bp.Of<SwipeGestureRecognizer, uint>(nameof(Threshold), 100u);
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public SwipeDirection Direction { get => (SwipeDirection)GetValue(DirectionProperty); set => SetValue(DirectionProperty, value); }
        public uint Threshold { get => (uint)GetValue(ThresholdProperty); set => SetValue(ThresholdProperty, value); }
        public event EventHandler<SwipedEventArgs> Swiped;
        public void SendSwiped(Element sender, SwipeDirection direction)
        {
            if ((Direction & direction) == 0) return;
            Swiped?.Invoke(sender, new SwipedEventArgs(CommandParameter, direction));
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
        }
    }

    public enum GestureStatus { Started, Running, Completed, Canceled }
    public class PanUpdatedEventArgs(GestureStatus type, int gestureId, double totalx = 0, double totaly = 0) : EventArgs
    { public GestureStatus StatusType { get; } = type; public int GestureId { get; } = gestureId; public double TotalX { get; } = totalx; public double TotalY { get; } = totaly; }
    public class PinchGestureUpdatedEventArgs(GestureStatus status, double scale = 1, Point origin = default) : EventArgs
    { public GestureStatus Status { get; } = status; public double Scale { get; } = scale; public Point ScaleOrigin { get; } = origin; }

    public sealed class PanGestureRecognizer : GestureRecognizer
    {
        public int TouchPoints { get; set; } = 1;
        public event EventHandler<PanUpdatedEventArgs> PanUpdated;
        /// <summary>
        /// GestureId is always 0 in this stub, whereas MAUI passes on the id it is given for each
        /// gesture.
        /// </summary>
        public void SendPan(Element sender, GestureStatus status, double totalX, double totalY) => PanUpdated?.Invoke(sender, new(status, 0, totalX, totalY));
    }

    public sealed class PinchGestureRecognizer : GestureRecognizer
    {
        public event EventHandler<PinchGestureUpdatedEventArgs> PinchUpdated;
        public void SendPinch(Element sender, GestureStatus status, double scale, Point origin) => PinchUpdated?.Invoke(sender, new(status, scale, origin));
    }
}
