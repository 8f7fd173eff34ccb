// Stand-in for Silverlight 5: brushes, colours, transforms, geometries and effects as plain values,
// written from this project's callers. Nothing here is drawn.
using System;
using System.Collections.Generic;
using System.Windows.Markup;

namespace System.Windows.Media
{
    public enum Stretch
    {
        None = 0,
        Fill = 1,
        Uniform = 2,
        UniformToFill = 3
    }

    public struct Color
    {
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public static bool operator ==(Color c1, Color c2)
        {
            return c1.A == c2.A && c1.R == c2.R && c1.G == c2.G && c1.B == c2.B;
        }

        public static bool operator !=(Color c1, Color c2)
        {
            return !(c1 == c2);
        }

        public override bool Equals(object o)
        {
            return o is Color && (Color)o == this;
        }

        public override int GetHashCode()
        {
            return (this.A << 24) | (this.R << 16) | (this.G << 8) | this.B;
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", this.A, this.R, this.G, this.B);
        }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
    }

    public abstract class Brush : DependencyObject
    {
    }

    public sealed class SolidColorBrush : Brush
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(SolidColorBrush), null);

        public SolidColorBrush(Color color)
        {
            this.Color = color;
        }

        public Color Color
        {
            get { return (Color)this.GetValue(ColorProperty); }
            set { this.SetValue(ColorProperty, value); }
        }
    }

    public sealed class GradientStop : DependencyObject
    {
        public Color Color { get; set; }

        public double Offset { get; set; }
    }

    public sealed class GradientStopCollection : PresentationFrameworkCollection<GradientStop>
    {
    }

    [ContentProperty("GradientStops")]
    public abstract class GradientBrush : Brush
    {
        readonly GradientStopCollection stops = new GradientStopCollection();

        public GradientStopCollection GradientStops
        {
            get { return this.stops; }
            set
            {
                this.stops.Clear();
                foreach (GradientStop stop in value)
                {
                    this.stops.Add(stop);
                }
            }
        }
    }

    public sealed class LinearGradientBrush : GradientBrush
    {
        public Point StartPoint { get; set; }

        public Point EndPoint { get; set; }
    }

    public abstract class ImageSource : DependencyObject
    {
    }

    public sealed class FontFamily
    {
        public FontFamily(string familyName)
        {
            this.Source = familyName;
        }

        public string Source { get; private set; }
    }

    public sealed class PointCollection : PresentationFrameworkCollection<Point>
    {
    }

    public sealed class DoubleCollection : PresentationFrameworkCollection<double>
    {
    }

    public struct Matrix
    {
        public Matrix(double m11, double m12, double m21, double m22, double offsetX, double offsetY) : this()
        {
            this.M11 = m11;
            this.M12 = m12;
            this.M21 = m21;
            this.M22 = m22;
            this.OffsetX = offsetX;
            this.OffsetY = offsetY;
        }

        public static Matrix Identity
        {
            get { return new Matrix(1, 0, 0, 1, 0, 0); }
        }

        public double M11 { get; set; }

        public double M12 { get; set; }

        public double M21 { get; set; }

        public double M22 { get; set; }

        public double OffsetX { get; set; }

        public double OffsetY { get; set; }

        public Point Transform(Point point)
        {
            return new Point(point.X * this.M11 + point.Y * this.M21 + this.OffsetX, point.X * this.M12 + point.Y * this.M22 + this.OffsetY);
        }
    }

    public abstract class GeneralTransform : DependencyObject
    {
        public Point Transform(Point point)
        {
            Point result;
            this.TryTransform(point, out result);
            return result;
        }

        public bool TryTransform(Point inPoint, out Point outPoint)
        {
            outPoint = this.Value.Transform(inPoint);
            return true;
        }

        public Rect TransformBounds(Rect rect)
        {
            Point a = this.Transform(new Point(rect.Left, rect.Top));
            Point b = this.Transform(new Point(rect.Right, rect.Bottom));
            return new Rect(a, b);
        }

        internal abstract Matrix Value { get; }
    }

    public abstract class Transform : GeneralTransform
    {
    }

    public sealed class MatrixTransform : Transform
    {
        public MatrixTransform()
        {
            this.Matrix = Matrix.Identity;
        }

        public Matrix Matrix { get; set; }

        internal override Matrix Value
        {
            get { return this.Matrix; }
        }
    }

    public sealed class TranslateTransform : Transform
    {
        public double X { get; set; }

        public double Y { get; set; }

        internal override Matrix Value
        {
            get { return new Matrix(1, 0, 0, 1, this.X, this.Y); }
        }
    }

    public sealed class ScaleTransform : Transform
    {
        public ScaleTransform()
        {
            this.ScaleX = 1;
            this.ScaleY = 1;
        }

        public double ScaleX { get; set; }

        public double ScaleY { get; set; }

        public double CenterX { get; set; }

        public double CenterY { get; set; }

        internal override Matrix Value
        {
            get { return new Matrix(this.ScaleX, 0, 0, this.ScaleY, this.CenterX - this.ScaleX * this.CenterX, this.CenterY - this.ScaleY * this.CenterY); }
        }
    }

    public sealed class RotateTransform : Transform
    {
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(RotateTransform), null);

        public double Angle
        {
            get { return (double)this.GetValue(AngleProperty); }
            set { this.SetValue(AngleProperty, value); }
        }

        public double CenterX { get; set; }

        public double CenterY { get; set; }

        internal override Matrix Value
        {
            get
            {
                double r = this.Angle * Math.PI / 180;
                double cos = Math.Cos(r);
                double sin = Math.Sin(r);
                return new Matrix(cos, sin, -sin, cos, this.CenterX - this.CenterX * cos + this.CenterY * sin, this.CenterY - this.CenterX * sin - this.CenterY * cos);
            }
        }
    }

    public abstract class Geometry : DependencyObject
    {
        /// <summary>A geometry with no figures.</summary>
        public static Geometry Empty
        {
            get { return new PathGeometry(); }
        }

        /// <summary>The smallest rectangle holding the geometry's points; Rect.Empty when it has none.</summary>
        public Rect Bounds
        {
            get
            {
                Rect bounds = Rect.Empty;
                foreach (Point p in this.Points())
                {
                    bounds = bounds.IsEmpty ? new Rect(p.X, p.Y, 0, 0) : new Rect(new Point(Math.Min(bounds.X, p.X), Math.Min(bounds.Y, p.Y)), new Point(Math.Max(bounds.Right, p.X), Math.Max(bounds.Bottom, p.Y)));
                }
                return bounds;
            }
        }

        internal abstract IEnumerable<Point> Points();
    }

    public abstract class PathSegment : DependencyObject
    {
    }

    public sealed class LineSegment : PathSegment
    {
        public Point Point { get; set; }
    }

    public sealed class PolyLineSegment : PathSegment
    {
        public PolyLineSegment()
        {
            this.Points = new PointCollection();
        }

        public PointCollection Points { get; set; }
    }

    public sealed class PathSegmentCollection : PresentationFrameworkCollection<PathSegment>
    {
    }

    [ContentProperty("Segments")]
    public sealed class PathFigure : DependencyObject
    {
        public PathFigure()
        {
            this.Segments = new PathSegmentCollection();
        }

        public Point StartPoint { get; set; }

        public bool IsClosed { get; set; }

        public bool IsFilled { get; set; }

        public PathSegmentCollection Segments { get; set; }
    }

    public sealed class PathFigureCollection : PresentationFrameworkCollection<PathFigure>
    {
    }

    [ContentProperty("Figures")]
    public sealed class PathGeometry : Geometry
    {
        public PathGeometry()
        {
            this.Figures = new PathFigureCollection();
        }

        public PathFigureCollection Figures { get; set; }

        internal override IEnumerable<Point> Points()
        {
            foreach (PathFigure figure in this.Figures)
            {
                yield return figure.StartPoint;
                foreach (PathSegment segment in figure.Segments)
                {
                    LineSegment line = segment as LineSegment;
                    PolyLineSegment poly = segment as PolyLineSegment;
                    if (line != null)
                    {
                        yield return line.Point;
                    }
                    else if (poly != null)
                    {
                        foreach (Point p in poly.Points)
                        {
                            yield return p;
                        }
                    }
                }
            }
        }
    }
}

namespace System.Windows.Media.Effects
{
    public abstract class Effect : DependencyObject
    {
    }

    public sealed class DropShadowEffect : Effect
    {
        public Color Color { get; set; }

        public double Direction { get; set; }

        public double ShadowDepth { get; set; }

        public double BlurRadius { get; set; }

        public double Opacity { get; set; }
    }
}
