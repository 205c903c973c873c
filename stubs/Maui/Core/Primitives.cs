// Stand-in for Microsoft.Maui core primitives (Thickness, CornerRadius, GridLength, Keyboard, Easing, SizeRequest, enums, view interfaces): plain values.
using System.ComponentModel;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui
{
    public struct Thickness : IEquatable<Thickness>
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double HorizontalThickness => Left + Right;
        public double VerticalThickness => Top + Bottom;
        public bool IsEmpty => Left == 0 && Top == 0 && Right == 0 && Bottom == 0;
        public static Thickness Zero => new(0);
        public static implicit operator Thickness(double uniformSize) => new(uniformSize);
        public static implicit operator Thickness(Size size) => new(size.Width, size.Height);
        public bool Equals(Thickness o) => Left == o.Left && Top == o.Top && Right == o.Right && Bottom == o.Bottom;
        public override bool Equals(object obj) => obj is Thickness t && Equals(t);
        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
        public static bool operator ==(Thickness a, Thickness b) => a.Equals(b);
        public static bool operator !=(Thickness a, Thickness b) => !a.Equals(b);
        public override string ToString() => $"{Left},{Top},{Right},{Bottom}";
    }

    public struct CornerRadius : IEquatable<CornerRadius>
    {
        public double TopLeft { get; }
        public double TopRight { get; }
        public double BottomLeft { get; }
        public double BottomRight { get; }
        public CornerRadius(double uniformRadius) : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius) { }
        public CornerRadius(double topLeft, double topRight, double bottomLeft, double bottomRight) { TopLeft = topLeft; TopRight = topRight; BottomLeft = bottomLeft; BottomRight = bottomRight; }
        public static implicit operator CornerRadius(double uniformRadius) => new(uniformRadius);
        public bool Equals(CornerRadius o) => TopLeft == o.TopLeft && TopRight == o.TopRight && BottomLeft == o.BottomLeft && BottomRight == o.BottomRight;
        public override bool Equals(object obj) => obj is CornerRadius c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(TopLeft, TopRight, BottomLeft, BottomRight);
        public static bool operator ==(CornerRadius a, CornerRadius b) => a.Equals(b);
        public static bool operator !=(CornerRadius a, CornerRadius b) => !a.Equals(b);
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public readonly struct GridLength : IEquatable<GridLength>
    {
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        /// <summary>
        /// Unlike MAUI's GridLength, which throws ArgumentException for a negative or NaN value,
        /// this constructor accepts any value and any unit type.
        /// </summary>
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
        public bool IsAuto => GridUnitType == GridUnitType.Auto;
        public bool IsStar => GridUnitType == GridUnitType.Star;
        public static GridLength Auto { get; } = new(1, GridUnitType.Auto);
        public static GridLength Star { get; } = new(1, GridUnitType.Star);
        public static implicit operator GridLength(double absoluteValue) => new(absoluteValue);
        public bool Equals(GridLength o) => Value == o.Value && GridUnitType == o.GridUnitType;
        public override bool Equals(object obj) => obj is GridLength g && Equals(g);
        public override int GetHashCode() => HashCode.Combine(Value, GridUnitType);
        public static bool operator ==(GridLength a, GridLength b) => a.Equals(b);
        public static bool operator !=(GridLength a, GridLength b) => !a.Equals(b);
        /// <summary>
        /// Gives "Auto", "2*" or "100", whereas MAUI's GridLength formats as the value and the unit
        /// type joined by a dot.
        /// </summary>
        public override string ToString() => IsAuto ? "Auto" : IsStar ? $"{Value}*" : $"{Value}";
    }

    public class Keyboard
    {
        readonly string _name;
        protected Keyboard(string name) => _name = name;
        Keyboard() : this("Default") { }
        public static Keyboard Default { get; } = new("Default");
        public static Keyboard Plain { get; } = new("Plain");
        public static Keyboard Text { get; } = new("Text");
        public static Keyboard Email { get; } = new("Email");
        public static Keyboard Numeric { get; } = new("Numeric");
        public static Keyboard Telephone { get; } = new("Telephone");
        public static Keyboard Url { get; } = new("Url");
        public static Keyboard Chat { get; } = new("Chat");
        public static Keyboard Date { get; } = new("Date");
        public static Keyboard Time { get; } = new("Time");
        public static Keyboard Password { get; } = new("Password");
        public override string ToString() => _name;
    }

    public class Easing
    {
        readonly Func<double, double> _f;
        /// <summary>
        /// MAUI's Easing throws ArgumentNullException for a null function; this stub stores null
        /// and fails only when Ease is called.
        /// </summary>
        public Easing(Func<double, double> easingFunc) => _f = easingFunc;
        public double Ease(double v) => _f(v);
        public static readonly Easing Linear = new(x => x);
        public static readonly Easing SinIn = new(x => 1 - Math.Cos(x * Math.PI / 2));
        public static readonly Easing SinOut = new(x => Math.Sin(x * Math.PI / 2));
        public static readonly Easing SinInOut = new(x => -Math.Cos(Math.PI * x) / 2 + 0.5);
        public static readonly Easing CubicIn = new(x => x * x * x);
        public static readonly Easing CubicOut = new(x => Math.Pow(x - 1, 3) + 1);
        public static readonly Easing CubicInOut = new(x => x < 0.5 ? 4 * x * x * x : Math.Pow(2 * x - 2, 3) / 2 + 1);
        public static readonly Easing SpringIn = new(x => x * x * ((1.7 + 1) * x - 1.7));
        public static readonly Easing SpringOut = new(x => (x - 1) * (x - 1) * ((1.7 + 1) * (x - 1) + 1.7) + 1);
        /// <summary>
        /// BounceIn and BounceOut are linear here (x maps to x), so nothing bounces, unlike MAUI,
        /// where both curves overshoot and settle.
        /// </summary>
        public static readonly Easing BounceIn = new(x => x);
        public static readonly Easing BounceOut = new(x => x);
        public static implicit operator Easing(Func<double, double> func) => new(func);
    }

    public struct SizeRequest
    {
        public Size Request { get; set; }
        public Size Minimum { get; set; }
        public SizeRequest(Size request, Size minimum) { Request = request; Minimum = minimum; }
        public SizeRequest(Size request) : this(request, request) { }
    }

    [Flags] public enum MeasureFlags { None = 0, IncludeMargins = 1 }
    public enum Aspect { AspectFit, AspectFill, Fill, Center }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public enum TextAlignment { Start, Center, End, Justify }
    public enum TextTransform { None, Default, Lowercase, Uppercase }
    [Flags] public enum TextDecorations { None = 0, Underline = 1, Strikethrough = 2 }
    public enum ScrollBarVisibility { Default, Always, Never }
    public enum FlowDirection { MatchParent, LeftToRight, RightToLeft }
    public enum ReturnType { Default, Done, Go, Next, Search, Send }
    public enum ClearButtonVisibility { Never, WhileEditing }

    /// <summary>Cross-platform view contracts the app's handler mappings name.</summary>
    public interface IElement { IElement Parent { get; } Handlers.IElementHandler Handler { get; set; } }
    /// <summary>
    /// IView and the interfaces after it declare no members in this stub, whereas MAUI's IView
    /// carries the layout and visual members that handlers read.
    /// </summary>
    public interface IView : IElement { }
    public interface ITextStyle { }
    public interface ILabel : IView, ITextStyle { }
    public interface IButton : IView { }
    public interface IImage : IView { }
    public interface IEntry : IView, ITextStyle { }
    public interface ILayout : IView { }
    public interface IApplication : IElement { }
    public interface IWindow : IElement { }
    public interface IMauiContext { IServiceProvider Services { get; } }
    public interface IActivationState { IMauiContext Context { get; } }
    public record MauiContext(IServiceProvider Services) : IMauiContext;
    public record ActivationState(IMauiContext Context) : IActivationState;
}

namespace Microsoft.Maui.Layouts
{
    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8,
        PositionProportional = 3, SizeProportional = 12, All = 15
    }
}
