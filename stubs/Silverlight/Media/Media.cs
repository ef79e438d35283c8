// Stand-in for Silverlight's media types (System.Windows.Media, .Effects, .Shapes): colours, brushes, fonts,
// transforms, projections, geometries and the visual tree helper. Nothing is drawn.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Media
{
    public enum Stretch { None = 0, Fill = 1, Uniform = 2, UniformToFill = 3 }

    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
        public static bool operator ==(Color x, Color y) => x.A == y.A && x.R == y.R && x.G == y.G && x.B == y.B;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public override bool Equals(object o) => o is Color c && c == this;
        public override int GetHashCode() => (A << 24) | (R << 16) | (G << 8) | B;
        public override string ToString() => "#" + A.ToString("X2") + R.ToString("X2") + G.ToString("X2") + B.ToString("X2");

        /// <summary>Reads "#AARRGGBB", "#RRGGBB" or a name of Colors.</summary>
        internal static Color Parse(string s)
        {
            s = s.Trim();
            if (s.StartsWith("#"))
            {
                var hex = s.Substring(1);
                if (hex.Length == 6) hex = "FF" + hex;
                if (hex.Length == 3 || hex.Length == 4) hex = string.Concat((hex.Length == 3 ? "F" + hex : hex).Select(c => new string(c, 2)));
                uint v = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                return FromArgb((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            }
            var p = typeof(Colors).GetProperty(s, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (p == null) throw new FormatException("Unknown colour " + s);
            return (Color)p.GetValue(null);
        }
    }

    public sealed class Colors
    {
        public static Color Black => Color.FromArgb(255, 0, 0, 0);
        public static Color Blue => Color.FromArgb(255, 0, 0, 255);
        public static Color Brown => Color.FromArgb(255, 165, 42, 42);
        public static Color Cyan => Color.FromArgb(255, 0, 255, 255);
        public static Color DarkGray => Color.FromArgb(255, 169, 169, 169);
        public static Color Gray => Color.FromArgb(255, 128, 128, 128);
        public static Color Green => Color.FromArgb(255, 0, 128, 0);
        public static Color LightGray => Color.FromArgb(255, 211, 211, 211);
        public static Color Magenta => Color.FromArgb(255, 255, 0, 255);
        public static Color Orange => Color.FromArgb(255, 255, 165, 0);
        public static Color Purple => Color.FromArgb(255, 128, 0, 128);
        public static Color Red => Color.FromArgb(255, 255, 0, 0);
        public static Color Transparent => Color.FromArgb(0, 255, 255, 255);
        public static Color White => Color.FromArgb(255, 255, 255, 255);
        public static Color Yellow => Color.FromArgb(255, 255, 255, 0);
    }

    public abstract class Brush : DependencyObject
    {
        public double Opacity { get; set; } = 1;
        public Transform Transform { get; set; }
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
        public override string ToString() => Color.ToString();
    }

    public sealed class GradientStop : DependencyObject
    {
        public Color Color { get; set; }
        public double Offset { get; set; }
    }

    public sealed class GradientStopCollection : List<GradientStop> { }

    [ContentProperty("GradientStops")]
    public abstract class GradientBrush : Brush
    {
        public GradientStopCollection GradientStops { get; set; } = new GradientStopCollection();
    }

    public sealed class LinearGradientBrush : GradientBrush
    {
        public LinearGradientBrush() { }
        /// <summary>
        /// The angle argument is ignored, so the brush keeps the default end point of (1,1);
        /// Silverlight's constructor sets the end point from the angle.
        /// </summary>
        public LinearGradientBrush(GradientStopCollection gradientStopCollection, double angle) { GradientStops = gradientStopCollection; }
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; } = new Point(1, 1);
    }

    public class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; }
        public override bool Equals(object o) => o is FontFamily f && f.Source == Source;
        public override int GetHashCode() => Source?.GetHashCode() ?? 0;
        public override string ToString() => Source;
    }

    public abstract class ImageSource : DependencyObject { }

    public abstract class GeneralTransform : DependencyObject
    {
        public abstract Point Transform(Point point);
        public abstract GeneralTransform Inverse { get; }
        public bool TryTransform(Point inPoint, out Point outPoint) { outPoint = Transform(inPoint); return true; }
        public Rect TransformBounds(Rect rect)
        {
            var a = Transform(new Point(rect.Left, rect.Top));
            var b = Transform(new Point(rect.Right, rect.Bottom));
            return new Rect(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Abs(b.X - a.X), Math.Abs(b.Y - a.Y));
        }
    }

    public abstract class Transform : GeneralTransform { }

    public sealed class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
        public override Point Transform(Point p) => new Point(p.X + X, p.Y + Y);
        public override GeneralTransform Inverse => new TranslateTransform { X = -X, Y = -Y };
    }

    public sealed class ScaleTransform : Transform
    {
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public override Point Transform(Point p) => new Point(CenterX + (p.X - CenterX) * ScaleX, CenterY + (p.Y - CenterY) * ScaleY);
        public override GeneralTransform Inverse => new ScaleTransform { ScaleX = 1 / ScaleX, ScaleY = 1 / ScaleY, CenterX = CenterX, CenterY = CenterY };
    }

    public abstract class Projection : DependencyObject { }

    public sealed class PlaneProjection : Projection
    {
        public double RotationX { get; set; }
        public double RotationY { get; set; }
        public double RotationZ { get; set; }
        public double CenterOfRotationX { get; set; } = 0.5;
        public double CenterOfRotationY { get; set; } = 0.5;
    }

    public abstract class Geometry : DependencyObject
    {
        public Transform Transform { get; set; }
    }

    public sealed class RectangleGeometry : Geometry
    {
        public Rect Rect { get; set; }
        public double RadiusX { get; set; }
        public double RadiusY { get; set; }
    }

    /// <summary>A path geometry kept as its path markup text.</summary>
    public sealed class PathGeometry : Geometry
    {
        public string Data { get; set; }
    }

    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference) => (reference as UIElement)?.parent;

        public static int GetChildrenCount(DependencyObject reference) => (reference as UIElement)?.VisualChildren.Count() ?? 0;

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            var children = (reference as UIElement)?.VisualChildren.ToList() ?? new List<UIElement>();
            if (childIndex < 0 || childIndex >= children.Count) throw new ArgumentOutOfRangeException(nameof(childIndex));
            return children[childIndex];
        }

        /// <summary>The elements of the subtree whose bounds (offset and size) hold the point, topmost first.</summary>
        public static IEnumerable<UIElement> FindElementsInHostCoordinates(Point intersectingPoint, UIElement subtree)
        {
            var hits = new List<UIElement>();
            void Walk(UIElement e)
            {
                // Only Visibility and the rectangle from offset and render size decide a hit here.
                // Silverlight's hit test also skips elements whose IsHitTestVisible is false and
                // tests their rendered shape.
                if (e.Visibility != Visibility.Visible) return;
                var o = e.RootOffset();
                var size = e.RenderSize;
                if (new Rect(o, size).Contains(intersectingPoint)) hits.Add(e);
                foreach (var c in e.VisualChildren) Walk(c);
            }
            if (subtree != null) Walk(subtree);
            hits.Reverse();
            return hits;
        }
    }
}

namespace System.Windows.Media.Effects
{
    public abstract class Effect : DependencyObject { }

    public sealed class DropShadowEffect : Effect
    {
        public double BlurRadius { get; set; } = 5;
        public Color Color { get; set; } = Colors.Black;
        public double Direction { get; set; } = 315;
        public double Opacity { get; set; } = 1;
        public double ShadowDepth { get; set; } = 5;
    }
}

namespace System.Windows.Shapes
{
    using System.Windows.Media;

    public abstract class Shape : FrameworkElement
    {
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(Shape), null);
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(Shape), null);
        public Brush Fill { get => (Brush)GetValue(FillProperty); set => SetValue(FillProperty, value); }
        public Brush Stroke { get => (Brush)GetValue(StrokeProperty); set => SetValue(StrokeProperty, value); }
        public double StrokeThickness { get; set; } = 1;
        public Stretch Stretch { get; set; }
    }

    public sealed class Rectangle : Shape
    {
        public double RadiusX { get; set; }
        public double RadiusY { get; set; }
    }

    public sealed class Path : Shape
    {
        public Geometry Data { get; set; }
    }
}
