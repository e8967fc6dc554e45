// Stand-in for the Tekla Structures Open API (Tekla.Structures.Geometry3d), which needs a running
// Tekla Structures. Plain vector math with the members that this project calls.
using System;
using System.Collections;
using System.Globalization;

namespace Tekla.Structures.Geometry3d
{
    /// <summary>
    /// This stub defines no == or Equals, so two Point objects compare by reference, unlike Tekla
    /// Structures, whose Point compares the coordinates within a small tolerance.
    /// </summary>
    public class Point
    {
        public double X;
        public double Y;
        public double Z;

        public Point() { }
        public Point(double x, double y, double z = 0) { X = x; Y = y; Z = z; }
        public Point(Point point) : this(point.X, point.Y, point.Z) { }

        public static Point operator +(Point p1, Point p2) { return new Point(p1.X + p2.X, p1.Y + p2.Y, p1.Z + p2.Z); }
        public static Point operator -(Point p1, Point p2) { return new Point(p1.X - p2.X, p1.Y - p2.Y, p1.Z - p2.Z); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0.###}, {1:0.###}, {2:0.###})", X, Y, Z);
        }
    }

    public class Vector : Point
    {
        public Vector() { }
        public Vector(double x, double y, double z) : base(x, y, z) { }
        public Vector(Point point) : base(point) { }

        internal double Length { get { return Math.Sqrt(Dot(this, this)); } }

        /// <summary>The unit vector of the same direction; a zero vector stays zero.</summary>
        public Vector GetNormal()
        {
            var length = Length;
            return length == 0 ? new Vector(this) : this * (1 / length);
        }

        /// <summary>The angle between the two vectors, in radians from 0 to pi.</summary>
        public double GetAngleBetween(Vector vector)
        {
            var lengths = Length * vector.Length;
            if (lengths == 0) return 0;
            return Math.Acos(Math.Max(-1, Math.Min(1, Dot(this, vector) / lengths)));
        }

        public static Vector operator *(Vector vector, double multiplier)
        {
            return new Vector(vector.X * multiplier, vector.Y * multiplier, vector.Z * multiplier);
        }

        internal static double Dot(Point v1, Point v2) { return v1.X * v2.X + v1.Y * v2.Y + v1.Z * v2.Z; }

        internal static Vector Cross(Point v1, Point v2)
        {
            return new Vector(v1.Y * v2.Z - v1.Z * v2.Y, v1.Z * v2.X - v1.X * v2.Z, v1.X * v2.Y - v1.Y * v2.X);
        }
    }

    public class Line
    {
        internal Point Origin;
        internal Vector Direction;

        public Line(Point point1, Point point2) : this(point1, new Vector(point2 - point1)) { }
        public Line(Point origin, Vector direction) { Origin = new Point(origin); Direction = new Vector(direction); }
        public Line(LineSegment lineSegment) : this(lineSegment.Point1, lineSegment.Point2) { }
    }

    public class LineSegment
    {
        public Point Point1 { get; set; }
        public Point Point2 { get; set; }

        public LineSegment(Point point1, Point point2) { Point1 = point1; Point2 = point2; }

        public Vector GetDirectionVector() { return new Vector(Point2 - Point1); }
    }

    public class CoordinateSystem
    {
        public Point Origin { get; set; }
        public Vector AxisX { get; set; }
        public Vector AxisY { get; set; }

        internal CoordinateSystem() : this(new Point(), new Vector(1, 0, 0), new Vector(0, 1, 0)) { }
        public CoordinateSystem(Point origin, Vector axisX, Vector axisY) { Origin = origin; AxisX = axisX; AxisY = axisY; }
    }

    public class GeometricPlane
    {
        internal Point Origin;
        internal Vector Normal;

        public GeometricPlane(Point origin, Vector normal) { Origin = new Point(origin); Normal = normal.GetNormal(); }
        public GeometricPlane(CoordinateSystem coordinateSystem)
            : this(coordinateSystem.Origin, Vector.Cross(coordinateSystem.AxisX, coordinateSystem.AxisY)) { }
    }

    public static class Distance
    {
        public static double PointToPoint(Point point1, Point point2) { return new Vector(point2 - point1).Length; }

        public static double PointToLine(Point point, Line line)
        {
            var direction = line.Direction.GetNormal();
            return PointToPoint(point, line.Origin + direction * Vector.Dot(point - line.Origin, direction));
        }

        public static double PointToLineSegment(Point point, LineSegment lineSegment)
        {
            var direction = lineSegment.GetDirectionVector();
            var squared = Vector.Dot(direction, direction);
            var t = squared == 0 ? 0 : Vector.Dot(point - lineSegment.Point1, direction) / squared;
            t = Math.Max(0, Math.Min(1, t));
            return PointToPoint(point, lineSegment.Point1 + direction * t);
        }

        public static double PointToPlane(Point point, GeometricPlane plane)
        {
            return Math.Abs(Vector.Dot(point - plane.Origin, plane.Normal));
        }
    }

    public static class Intersection
    {
        /// <summary>
        /// The shortest segment between the two lines: Point1 on line1, Point2 on line2. Null for
        /// parallel lines.
        /// </summary>
        public static LineSegment LineToLine(Line line1, Line line2)
        {
            Vector d1 = line1.Direction, d2 = line2.Direction;
            var w = line1.Origin - line2.Origin;
            double a = Vector.Dot(d1, d1), b = Vector.Dot(d1, d2), c = Vector.Dot(d2, d2);
            double d = Vector.Dot(d1, w), e = Vector.Dot(d2, w);
            var denominator = a * c - b * b;
            if (a == 0 || c == 0 || Math.Abs(denominator) <= 1e-9 * a * c) return null;
            var s = (b * e - c * d) / denominator;
            var t = (a * e - b * d) / denominator;
            return new LineSegment(line1.Origin + d1 * s, line2.Origin + d2 * t);
        }

        /// <summary>The point where the line meets the plane; null when they are parallel.</summary>
        public static Point LineToPlane(Line line, GeometricPlane plane)
        {
            var along = Vector.Dot(line.Direction, plane.Normal);
            if (Math.Abs(along) < 1e-12) return null;
            var t = Vector.Dot(plane.Origin - line.Origin, plane.Normal) / along;
            return line.Origin + line.Direction * t;
        }
    }

    /// <summary>An affine transformation: a point p becomes p.X * row 0 + p.Y * row 1 + p.Z * row 2 + row 3.</summary>
    public class Matrix
    {
        internal readonly double[,] Rows = new double[4, 3];

        internal Point Transform(Point point)
        {
            var result = new double[3];
            for (int j = 0; j < 3; j++)
                result[j] = point.X * Rows[0, j] + point.Y * Rows[1, j] + point.Z * Rows[2, j] + Rows[3, j];
            return new Point(result[0], result[1], result[2]);
        }
    }

    public static class MatrixFactory
    {
        /// <summary>The matrix that takes points into the given coordinate system.</summary>
        public static Matrix ToCoordinateSystem(CoordinateSystem coordinateSystem)
        {
            var axes = Axes(coordinateSystem);
            var matrix = new Matrix();
            for (int j = 0; j < 3; j++)
            {
                matrix.Rows[0, j] = axes[j].X;
                matrix.Rows[1, j] = axes[j].Y;
                matrix.Rows[2, j] = axes[j].Z;
                matrix.Rows[3, j] = -Vector.Dot(axes[j], coordinateSystem.Origin);
            }
            return matrix;
        }

        /// <summary>The matrix that takes points of the given coordinate system out to its parent.</summary>
        internal static Matrix FromCoordinateSystem(CoordinateSystem coordinateSystem)
        {
            var axes = Axes(coordinateSystem);
            var matrix = new Matrix();
            for (int i = 0; i < 3; i++)
            {
                matrix.Rows[i, 0] = axes[i].X;
                matrix.Rows[i, 1] = axes[i].Y;
                matrix.Rows[i, 2] = axes[i].Z;
            }
            matrix.Rows[3, 0] = coordinateSystem.Origin.X;
            matrix.Rows[3, 1] = coordinateSystem.Origin.Y;
            matrix.Rows[3, 2] = coordinateSystem.Origin.Z;
            return matrix;
        }

        // Unit X, Y made square to X, and Z = X x Y.
        private static Vector[] Axes(CoordinateSystem coordinateSystem)
        {
            var axisX = coordinateSystem.AxisX.GetNormal();
            var axisZ = Vector.Cross(axisX, coordinateSystem.AxisY).GetNormal();
            return new[] { axisX, Vector.Cross(axisZ, axisX), axisZ };
        }
    }

    public class PolyLine
    {
        public ArrayList Points { get; set; }

        public PolyLine(ArrayList points) { Points = points; }
    }
}
