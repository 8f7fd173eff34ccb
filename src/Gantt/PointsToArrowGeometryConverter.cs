/*
 * Turns a collection of points into WPF path geometry for drawing dependency lines: one converter
 * yields only an arrowhead at the last point, the other yields the whole polyline plus that
 * arrowhead. Both take the last two points as the final segment and hand them to
 * GetArrowPathFigure. That method builds a closed, filled triangle by rotating a fixed-length
 * vector, pointing back along the segment, to either side. A local Vector struct supplies the
 * normalizing, scaling, matrix and point arithmetic this needs. Geometry with empty bounds is
 * returned as Geometry.Empty, and ConvertBack throws, so both converters serve one-way bindings.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Produces the arrowhead alone, without the line, from the last two points of the bound
    /// PointCollection.
    /// </summary>
    class PointsToArrowGeometryConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            PointCollection points = value as PointCollection;
            if (points == null)
                return Geometry.Empty;

            PathGeometry geo = new PathGeometry();
            // With fewer than two points no figure is added, the bounds stay empty and
            // Geometry.Empty is returned.
            if (points.Count > 1)
            {
                // The arrow direction comes from the final segment only; for points (0,0), (5,5),
                // (10,0) it is taken from (5,5) to (10,0).
                Point p1 = points[points.Count - 1 - 1];
                Point p2 = points[points.Count - 1];
                geo.Figures.Add(PointsToArrowLinePathConverter.GetArrowPathFigure(p1, p2));
            }

            if (geo.Bounds == Rect.Empty)
                return Geometry.Empty;
            return geo;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    /// <summary>
    /// Fork from http://connect.microsoft.com/wpf/feedback/ViewFeedback.aspx?FeedbackID=276167. Converts PointCollection to PathGeometry, and an arrow is automatically added at the will be ending Point.
    /// </summary>
    class PointsToArrowLinePathConverter : IValueConverter
    {
        #region Consts

        /// <summary>
        /// The first is the length in device-independent units from the tip to each back corner of
        /// the arrowhead; the second is the full opening angle in degrees, split evenly to both
        /// sides of the line.
        /// </summary>
        const int ArrowSize = 6;
        const int ArrowAngle = 45;
        #endregion
        
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            PointCollection points = value as PointCollection;
            PathFigure pf = new PathFigure();
            if (points == null)
                return Geometry.Empty;

            if (points.Count > 0)
            {
                pf.StartPoint = points[0];
                if (points.Count > 1)
                {
                    // Every point after the first becomes a vertex of one polyline segment, so
                    // three points give two joined lines.
                    PointCollection dpCollection = new PointCollection();
                    for (int i = 1; i < points.Count; i++)
                    {
                        dpCollection.Add(points[i]);
                    }
                    PolyLineSegment pls = new PolyLineSegment() { Points = dpCollection };
                    pf.Segments.Add(pls);
                }
            }
            {
                PathGeometry geo = new PathGeometry();
                geo.Figures.Add(pf);

                if (points.Count > 1)
                {
                    Point p1 = points[points.Count - 1 - 1];
                    Point p2 = points[points.Count - 1];
                    // The arrowhead is a second figure in the same geometry, drawn over the end of
                    // the line.
                    geo.Figures.Add(GetArrowPathFigure(p1, p2));
                }

                if (geo.Bounds == Rect.Empty)
                    return Geometry.Empty;
                else
                    return geo;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Helper
        /// <summary>
        /// Builds the triangle: v points from p2 back toward p1, is scaled to length 6, then
        /// rotated by +22.5 and -22.5 degrees. For p1 (0,0) and p2 (10,0), v is (-6,0), and the
        /// figure runs from about (4.46,-2.30) to the tip (10,0) to (4.46,2.30) and closes back.
        /// </summary>
        public static PathFigure GetArrowPathFigure(Point p1, Point p2)
        {
            PathFigure arrow = new PathFigure();
            PolyLineSegment arrowSegment = new PolyLineSegment();
            Matrix matrix = new Matrix();
            Vector v = new Vector(p1.X - p2.X, p1.Y - p2.Y);
            v.Normalize();
            v *= ArrowSize;

            MatrixRotate(ref matrix, ArrowAngle / 2.0);
            arrow.StartPoint = p2 + v * matrix;

            arrowSegment.Points.Add(p2);

            matrix = new Matrix();
            MatrixRotate(ref matrix, -ArrowAngle / 2.0);
            arrowSegment.Points.Add(p2 + v * matrix);

            arrow.Segments.Add(arrowSegment);
            arrow.IsClosed = true;
            arrow.IsFilled = true;

            return arrow;
        }

        /// <summary>
        /// Writes a pure rotation into the matrix's linear part; the callers pass a fresh matrix
        /// with zero offsets, so Matrix.Transform maps (x,y) to (x·cos − y·sin, x·sin + y·cos).
        /// </summary>
        private static void MatrixRotate(ref Matrix matrix, double angle)
        {
            angle = angle % 360;
            angle = angle * (Math.PI / 180); // Convert to radians.
            double rangle = Math.Sin(angle);
            double angle2 = Math.Cos(angle);
            matrix.M11 = angle2;
            matrix.M12 = rangle;
            matrix.M21 = -rangle;
            matrix.M22 = angle2;
        }
        #endregion
    }

    /// <summary>
    /// Minimal two-component vector for the arrow arithmetic; inside this namespace it takes the
    /// place of the WPF Vector type.
    /// </summary>
    struct Vector
    {
        internal double _x;
        internal double _y;

        public Vector(double x, double y)
        {
            _x = x;
            _y = y;
        }

        public Vector(Point pt)
            : this(pt.X, pt.Y)
        {
        }

        public double Length
        {
            get
            {
                return Math.Sqrt(_x * _x + _y * _y);
            }
        }

        /// <summary>
        /// Scales to unit length in two steps: dividing first by the larger absolute component
        /// keeps the squares in Length from overflowing, then dividing by that length. For (3,4):
        /// (0.75,1), length 1.25, result (0.6,0.8).
        /// </summary>
        public void Normalize()
        {
            this /= Math.Max(Math.Abs(_x), Math.Abs(_y));
            this /= Length;
        }

        public static Vector operator /(Vector vector, double scalar)
        {
            return vector * (1 / scalar);
        }


        public static Vector operator *(Vector vector, double scalar)
        {
            return new Vector(vector._x * scalar, vector._y * scalar);
        }



        public static explicit operator Point(Vector vector)
        {
            Point target = new Point(vector._x, vector._y);
            return target;
        }

        /// <summary>
        /// Goes through Point because Matrix.Transform takes points, so any offset in the matrix
        /// would be added as well.
        /// </summary>
        public static Vector operator *(Vector vector, Matrix matrix)
        {
            return new Vector(matrix.Transform((Point)vector));
        }

        public static Point operator +(Vector vector, Point point)
        {
            return new Point(point.X + vector._x, point.Y + vector._y);
        }
        public static Point operator +(Point point, Vector vector)
        {
            return vector + point;
        }
    }
}
