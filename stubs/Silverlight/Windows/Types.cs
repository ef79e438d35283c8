// Stand-in for Silverlight's basic value types and enumerations (System.Windows), as ZendeTia uses them.
using System.Globalization;

namespace System.Windows
{
    public enum Visibility { Visible = 0, Collapsed = 1 }
    public enum HorizontalAlignment { Left = 0, Center = 1, Right = 2, Stretch = 3 }
    public enum VerticalAlignment { Top = 0, Center = 1, Bottom = 2, Stretch = 3 }
    public enum TextWrapping { Wrap = 1, NoWrap = 2 }
    public enum TextAlignment { Center = 0, Left = 1, Right = 2, Justify = 3 }
    public enum WindowState { Normal = 0, Minimized = 1, Maximized = 2 }
    public enum WindowResizeEdge { Left, Right, Top, TopLeft, TopRight, Bottom, BottomLeft, BottomRight }
    public enum InstallState { NotInstalled = 0, Installing = 1, Installed = 2, InstallFailed = 3 }
    public enum MessageBoxButton { OK = 0, OKCancel = 1 }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }
    public enum GridUnitType { Auto = 0, Pixel = 1, Star = 2 }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public override string ToString() => X.ToString(CultureInfo.InvariantCulture) + "," + Y.ToString(CultureInfo.InvariantCulture);
    }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public static Size Empty => new Size(double.NegativeInfinity, double.NegativeInfinity);
        public bool IsEmpty => Width < 0;
        public override string ToString() => Width.ToString(CultureInfo.InvariantCulture) + "," + Height.ToString(CultureInfo.InvariantCulture);
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public Rect(Point location, Size size) : this(location.X, location.Y, size.Width, size.Height) { }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Left => X;
        public double Top => Y;
        public double Right => X + Width;
        public double Bottom => Y + Height;
        public bool Contains(Point p) => p.X >= X && p.X <= Right && p.Y >= Y && p.Y <= Bottom;
    }

    public struct Thickness
    {
        public Thickness(double uniformLength) { Left = Top = Right = Bottom = uniformLength; }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public struct CornerRadius
    {
        public CornerRadius(double uniformRadius) { TopLeft = TopRight = BottomRight = BottomLeft = uniformRadius; }
        public CornerRadius(double topLeft, double topRight, double bottomRight, double bottomLeft) { TopLeft = topLeft; TopRight = topRight; BottomRight = bottomRight; BottomLeft = bottomLeft; }
        public double TopLeft { get; set; }
        public double TopRight { get; set; }
        public double BottomRight { get; set; }
        public double BottomLeft { get; set; }
    }

    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAuto => GridUnitType == GridUnitType.Auto;
        public bool IsStar => GridUnitType == GridUnitType.Star;
        public bool IsAbsolute => GridUnitType == GridUnitType.Pixel;
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan) { TimeSpan = timeSpan; }
        public TimeSpan TimeSpan { get; }
        /// <summary>
        /// Always true in this stub, even for a Duration made with the default constructor. In
        /// Silverlight, Duration.Automatic and Duration.Forever carry no time span and return false
        /// here.
        /// </summary>
        public bool HasTimeSpan => true;
    }

    public struct FontWeight
    {
        internal int Weight;
        public static bool operator ==(FontWeight a, FontWeight b) => a.Weight == b.Weight;
        public static bool operator !=(FontWeight a, FontWeight b) => a.Weight != b.Weight;
        public override bool Equals(object o) => o is FontWeight w && w.Weight == Weight;
        public override int GetHashCode() => Weight;
        public override string ToString() => Weight >= 700 ? "Bold" : Weight >= 600 ? "SemiBold" : Weight <= 300 ? "Light" : "Normal";
    }

    public static class FontWeights
    {
        public static FontWeight Light => new FontWeight { Weight = 300 };
        public static FontWeight Normal => new FontWeight { Weight = 400 };
        public static FontWeight SemiBold => new FontWeight { Weight = 600 };
        public static FontWeight Bold => new FontWeight { Weight = 700 };
    }

    public struct FontStyle
    {
        internal int Style;
        public static bool operator ==(FontStyle a, FontStyle b) => a.Style == b.Style;
        public static bool operator !=(FontStyle a, FontStyle b) => a.Style != b.Style;
        public override bool Equals(object o) => o is FontStyle s && s.Style == Style;
        public override int GetHashCode() => Style;
        public override string ToString() => Style == 0 ? "Normal" : "Italic";
    }

    public static class FontStyles
    {
        public static FontStyle Normal => new FontStyle { Style = 0 };
        public static FontStyle Italic => new FontStyle { Style = 1 };
    }

    public sealed class TextDecorationCollection
    {
        internal string Name;
        public override string ToString() => Name;
    }

    public static class TextDecorations
    {
        public static TextDecorationCollection Underline { get; } = new TextDecorationCollection { Name = "Underline" };
    }
}
