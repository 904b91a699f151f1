// Stand-in for AutoCAD's geometry library (Autodesk.AutoCAD.Geometry): points, vectors, 4x4 matrices,
// coordinate systems, line segments and circular arcs, with the math done for real.
using System;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Tolerance
    {
        Tolerance(double equalVector, double equalPoint) { EqualVector = equalVector; EqualPoint = equalPoint; }
        public double EqualVector { get; }
        public double EqualPoint { get; }
        public static Tolerance Global { get; } = new Tolerance(1e-12, 1e-10);
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3d(double[] xyz) : this(xyz[0], xyz[1], xyz[2]) { }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public double[] ToArray() => new[] { X, Y, Z };
        public double DistanceTo(Point3d point) => (this - point).Length;
        public Point3d TransformBy(Matrix3d m) => new Point3d(m.Row(0, X, Y, Z, 1), m.Row(1, X, Y, Z, 1), m.Row(2, X, Y, Z, 1));
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z);
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Vector3d(double[] xyz) : this(xyz[0], xyz[1], xyz[2]) { }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public double Length => Math.Sqrt(DotProduct(this));
        public double[] ToArray() => new[] { X, Y, Z };
        public double DotProduct(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;
        public Vector3d CrossProduct(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        public Vector3d GetNormal() => this * (1.0 / Length);
        public bool IsPerpendicularTo(Vector3d v) => Math.Abs(GetNormal().DotProduct(v.GetNormal())) <= Tolerance.Global.EqualVector;
        public Vector3d TransformBy(Matrix3d m) => new Vector3d(m.Row(0, X, Y, Z, 0), m.Row(1, X, Y, Z, 0), m.Row(2, X, Y, Z, 0));
        public static Vector3d operator *(Vector3d v, double f) => new Vector3d(v.X * f, v.Y * f, v.Z * f);
        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z);
    }

    public struct CoordinateSystem3d
    {
        /// <summary>
        /// This constructor is internal and takes all three axes as given, whereas AutoCAD's
        /// CoordinateSystem3d has a public constructor that takes an origin and the X and Y axes.
        /// </summary>
        internal CoordinateSystem3d(Point3d origin, Vector3d x, Vector3d y, Vector3d z) { Origin = origin; Xaxis = x; Yaxis = y; Zaxis = z; }
        public Point3d Origin { get; }
        public Vector3d Xaxis { get; }
        public Vector3d Yaxis { get; }
        public Vector3d Zaxis { get; }
    }

    /// <summary>A 4x4 transformation acting on column vectors: p' = M p (translation in the last column).</summary>
    public struct Matrix3d
    {
        readonly double[] m; // row-major

        Matrix3d(double[] m) { this.m = m; }

        double E(int r, int c) => m == null ? 0 : m[r * 4 + c];

        internal double Row(int r, double x, double y, double z, double w) => E(r, 0) * x + E(r, 1) * y + E(r, 2) * z + E(r, 3) * w;

        static Matrix3d FromAxes(Point3d o, Vector3d x, Vector3d y, Vector3d z) =>
            new Matrix3d(new[] { x.X, y.X, z.X, o.X, x.Y, y.Y, z.Y, o.Y, x.Z, y.Z, z.Z, o.Z, 0, 0, 0, 1.0 });

        public static Matrix3d Identity => FromAxes(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis);

        public CoordinateSystem3d CoordinateSystem3d => new CoordinateSystem3d(new Point3d(E(0, 3), E(1, 3), E(2, 3)),
            new Vector3d(E(0, 0), E(1, 0), E(2, 0)), new Vector3d(E(0, 1), E(1, 1), E(2, 1)), new Vector3d(E(0, 2), E(1, 2), E(2, 2)));

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            var r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += a.E(i, k) * b.E(k, j);
            return new Matrix3d(r);
        }

        public Matrix3d Inverse()
        {
            // Gauss-Jordan elimination with partial pivoting on [M | I]
            var a = new double[4, 8];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    a[i, j] = E(i, j);
                    a[i, j + 4] = i == j ? 1 : 0;
                }
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int r = c + 1; r < 4; r++)
                    if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
                if (Math.Abs(a[p, c]) < 1e-300) throw new InvalidOperationException("Matrix3d is singular");
                for (int j = 0; j < 8; j++) { double t = a[c, j]; a[c, j] = a[p, j]; a[p, j] = t; }
                double d = a[c, c];
                for (int j = 0; j < 8; j++) a[c, j] /= d;
                for (int r = 0; r < 4; r++)
                    if (r != c && a[r, c] != 0)
                    {
                        double f = a[r, c];
                        for (int j = 0; j < 8; j++) a[r, j] -= f * a[c, j];
                    }
            }
            var inv = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    inv[i * 4 + j] = a[i, j + 4];
            return new Matrix3d(inv);
        }

        public static Matrix3d Displacement(Vector3d vector) =>
            FromAxes(Point3d.Origin + vector, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis);

        /// <summary>Rotation by angle (radians, right-handed) about the axis through center.</summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d u = axis.GetNormal();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            Func<Vector3d, Vector3d> rot = v => v * c + u.CrossProduct(v) * s + u * (u.DotProduct(v) * t);
            Vector3d shift = (center - Point3d.Origin) - rot(center - Point3d.Origin);
            return FromAxes(Point3d.Origin + shift, rot(Vector3d.XAxis), rot(Vector3d.YAxis), rot(Vector3d.ZAxis));
        }

        /// <summary>Maps the "from" coordinate system onto the "to" coordinate system.</summary>
        public static Matrix3d AlignCoordinateSystem(Point3d fromOrigin, Vector3d fromXAxis, Vector3d fromYAxis, Vector3d fromZAxis,
            Point3d toOrigin, Vector3d toXAxis, Vector3d toYAxis, Vector3d toZAxis) =>
            FromAxes(toOrigin, toXAxis, toYAxis, toZAxis) * FromAxes(fromOrigin, fromXAxis, fromYAxis, fromZAxis).Inverse();
    }

    public class Point3dCollection : Collection<Point3d>
    {
    }

    public class Interval
    {
        /// <summary>
        /// The tolerance argument is dropped here, whereas AutoCAD's Interval keeps it and reports
        /// it as the interval's tolerance.
        /// </summary>
        public Interval(double lowerBound, double upperBound, double tolerance) { LowerBound = lowerBound; UpperBound = upperBound; }
        public double LowerBound { get; }
        public double UpperBound { get; }
        public double Length => UpperBound - LowerBound;
    }

    public abstract class Curve3d
    {
        public abstract Interval GetInterval();
        public abstract Point3d EvaluatePoint(double parameter);
        public abstract double GetLength(double fromParameter, double toParameter, double tolerance);
        public virtual Point3d StartPoint => EvaluatePoint(GetInterval().LowerBound);
        public virtual Point3d EndPoint => EvaluatePoint(GetInterval().UpperBound);
    }

    /// <summary>A straight segment, parameterized by the distance from its start point.</summary>
    public class LineSegment3d : Curve3d
    {
        readonly Point3d start, end;

        public LineSegment3d(Point3d startPoint, Point3d endPoint) { start = startPoint; end = endPoint; }
        public override Point3d StartPoint => start;
        public override Point3d EndPoint => end;
        public Vector3d Direction => (end - start).GetNormal();
        public double Length => start.DistanceTo(end);
        public override Interval GetInterval() => new Interval(0, Length, 0);
        public override Point3d EvaluatePoint(double parameter) => start + Direction * parameter;
        public override double GetLength(double fromParameter, double toParameter, double tolerance) => Math.Abs(toParameter - fromParameter);
    }

    /// <summary>A circular arc, parameterized by the angle (radians) from its reference vector, counterclockwise about its normal.</summary>
    public class CircularArc3d : Curve3d
    {
        public CircularArc3d(Point3d center, Vector3d normal, Vector3d referenceVector, double radius, double startAngle, double endAngle)
        {
            Center = center;
            Normal = normal.GetNormal();
            ReferenceVector = referenceVector.GetNormal();
            Radius = radius;
            StartAngle = startAngle;
            EndAngle = endAngle;
        }
        public Point3d Center { get; }
        public Vector3d Normal { get; }
        public Vector3d ReferenceVector { get; }
        public double Radius { get; }
        public double StartAngle { get; }
        public double EndAngle { get; }
        public override Interval GetInterval() => new Interval(StartAngle, EndAngle, 0);
        public override Point3d EvaluatePoint(double parameter) =>
            Center + ReferenceVector * (Radius * Math.Cos(parameter)) + Normal.CrossProduct(ReferenceVector) * (Radius * Math.Sin(parameter));
        public override double GetLength(double fromParameter, double toParameter, double tolerance) => Radius * Math.Abs(toParameter - fromParameter);
    }
}
