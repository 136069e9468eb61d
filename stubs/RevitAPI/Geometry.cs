// Stand-in for Revit's API (RevitAPI.dll): geometry. Revit is the host program and can't be had
// here; this plain replacement computes points, lines and boxes in feet as Revit does.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public XYZ() { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double this[int i] => i == 0 ? X : i == 1 ? Y : Z;
        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);
        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator -(XYZ a) => new XYZ(-a.X, -a.Y, -a.Z);
        public static XYZ operator *(XYZ a, double d) => new XYZ(a.X * d, a.Y * d, a.Z * d);
        public static XYZ operator *(double d, XYZ a) => a * d;
        public static XYZ operator /(XYZ a, double d) => new XYZ(a.X / d, a.Y / d, a.Z / d);
        public XYZ Add(XYZ o) => this + o;
        public XYZ Subtract(XYZ o) => this - o;
        public XYZ Multiply(double d) => this * d;
        public XYZ Divide(double d) => this / d;
        public XYZ Negate() => -this;
        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public bool IsZeroLength() => GetLength() < 1e-9;
        public XYZ Normalize() { double l = GetLength(); return l == 0 ? this : this / l; }
        public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;
        public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        public double DistanceTo(XYZ o) => (this - o).GetLength();
        public double AngleTo(XYZ o)
        {
            double c = DotProduct(o) / (GetLength() * o.GetLength());
            return Math.Acos(Math.Max(-1, Math.Min(1, c)));
        }
        public bool IsAlmostEqualTo(XYZ o) => IsAlmostEqualTo(o, 1e-9);
        public bool IsAlmostEqualTo(XYZ o, double tolerance) => DistanceTo(o) <= Math.Max(tolerance, 1e-9 * (1 + GetLength()));
        public override string ToString() => "(" + F(X) + ", " + F(Y) + ", " + F(Z) + ")";
        static string F(double d) => Math.Round(d, 9).ToString("0.#########", CultureInfo.InvariantCulture);

        /// <summary>Plain text form used by the model file and the terminal: "x,y,z" in feet.</summary>
        public string ToText() => F(X) + "," + F(Y) + "," + F(Z);
        public static XYZ Parse(string text)
        {
            string[] parts = text.Split(new[] { ',', ' ', ';', '(', ')' }, StringSplitOptions.RemoveEmptyEntries);
            double[] v = new double[3];
            for (int i = 0; i < parts.Length && i < 3; i++) v[i] = double.Parse(parts[i], CultureInfo.InvariantCulture);
            return new XYZ(v[0], v[1], v[2]);
        }

        /// <summary>Rotates this point about the axis through origin along direction (right hand).</summary>
        internal XYZ RotateAbout(XYZ origin, XYZ direction, double angle)
        {
            XYZ k = direction.Normalize(), v = this - origin;
            double c = Math.Cos(angle), s = Math.Sin(angle);
            return origin + v * c + k.CrossProduct(v) * s + k * (k.DotProduct(v) * (1 - c));
        }
    }

    public enum SetComparisonResult { Disjoint, Overlap, Subset, Superset, Equal, LeftEmpty, RightEmpty, BothEmpty }

    public class IntersectionResult
    {
        public XYZ XYZPoint { get; internal set; }
        public double Parameter { get; internal set; }
    }

    public class IntersectionResultArray
    {
        readonly List<IntersectionResult> items = new List<IntersectionResult>();
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public IntersectionResult this[int index] => items[index];
        internal void Append(IntersectionResult r) => items.Add(r);
    }

    public abstract class GeometryObject { }

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
        public XYZ get_EndPoint(int index) => GetEndPoint(index);
        public abstract bool IsBound { get; }
        public abstract double Length { get; }
        public abstract void MakeUnbound();
        public abstract SetComparisonResult Intersect(Curve other, out IntersectionResultArray results);
        public SetComparisonResult Intersect(Curve other) => Intersect(other, out _);
        public abstract XYZ Evaluate(double parameter, bool normalized);
        public abstract XYZ Project(XYZ point);
        internal abstract Curve Rotated(XYZ origin, XYZ axis, double angle);
        internal abstract Curve Moved(XYZ by);
    }

    public class Line : Curve
    {
        XYZ start, end;
        bool bound;
        Line(XYZ a, XYZ b, bool isBound) { start = a; end = b; bound = isBound; }

        public static Line CreateBound(XYZ a, XYZ b)
        {
            // This rejects only points that are nearly identical. Revit throws for any line
            // shorter than its short-curve tolerance, about a thirty-second of an inch, so a 1 mm
            // line passes here but fails in Revit.
            if (a.IsAlmostEqualTo(b)) throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance.");
            return new Line(a, b, true);
        }
        public static Line get_Bound(XYZ a, XYZ b) => CreateBound(a, b);
        public static Line CreateUnbound(XYZ origin, XYZ direction) => new Line(origin, origin + direction.Normalize(), false);
        public static Line get_Unbound(XYZ origin, XYZ direction) => CreateUnbound(origin, direction);

        public XYZ Origin => start;
        public XYZ Direction => (end - start).Normalize();
        public override bool IsBound => bound;
        public override double Length => bound ? start.DistanceTo(end) : double.PositiveInfinity;
        public override XYZ GetEndPoint(int index)
        {
            if (!bound) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The curve is unbound.");
            return index == 0 ? start : end;
        }
        public override void MakeUnbound() => bound = false;
        public override XYZ Evaluate(double p, bool normalized) => start + (end - start).Normalize() * (normalized ? p * Length : p);
        public override XYZ Project(XYZ point)
        {
            double t = (point - start).DotProduct(Direction);
            if (bound) t = Math.Max(0, Math.Min(Length, t));
            return start + Direction * t;
        }

        /// <summary>
        /// Lines that cross in one point give Overlap with that point; parallel lines give Disjoint,
        /// or Equal/Subset when they lie on one another.
        /// </summary>
        public override SetComparisonResult Intersect(Curve other, out IntersectionResultArray results)
        {
            results = new IntersectionResultArray();
            Line l = other as Line;
            // Any curve but a line counts as Disjoint here, while Revit intersects other curve
            // kinds too.
            if (l == null) return SetComparisonResult.Disjoint;
            XYZ d1 = Direction, d2 = l.Direction, w = start - l.start;
            XYZ n = d1.CrossProduct(d2);
            const double eps = 1e-9;
            if (n.GetLength() < eps)
            {
                if (w.CrossProduct(d1).GetLength() > 1e-6) return SetComparisonResult.Disjoint;
                // Two bound segments on one line give Equal here even when they lie apart, while
                // Revit compares the spans they cover.
                return bound == l.bound ? SetComparisonResult.Equal : (bound ? SetComparisonResult.Subset : SetComparisonResult.Superset);
            }
            if (Math.Abs(w.DotProduct(n.Normalize())) > 1e-6) return SetComparisonResult.Disjoint;
            double a = d1.DotProduct(d1), b = d1.DotProduct(d2), c = d2.DotProduct(d2), d = d1.DotProduct(w), e = d2.DotProduct(w);
            double den = a * c - b * b;
            double t1 = (b * e - c * d) / den, t2 = (a * e - b * d) / den;
            if (bound && (t1 < -1e-6 || t1 > Length + 1e-6)) return SetComparisonResult.Disjoint;
            if (l.bound && (t2 < -1e-6 || t2 > l.Length + 1e-6)) return SetComparisonResult.Disjoint;
            results.Append(new IntersectionResult { XYZPoint = start + d1 * t1, Parameter = t1 });
            return SetComparisonResult.Overlap;
        }

        internal override Curve Rotated(XYZ o, XYZ axis, double angle) =>
            new Line(start.RotateAbout(o, axis, angle), end.RotateAbout(o, axis, angle), bound);
        internal override Curve Moved(XYZ by) => new Line(start + by, end + by, bound);
    }

    public class Transform
    {
        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ BasisX { get; set; } = XYZ.BasisX;
        public XYZ BasisY { get; set; } = XYZ.BasisY;
        public XYZ BasisZ { get; set; } = XYZ.BasisZ;
        public static Transform Identity => new Transform();
        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);
        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; }
        public XYZ Max { get; set; }
        public bool Enabled { get; set; } = true;
        public Transform Transform { get; set; } = Transform.Identity;
    }

    public class CurveArray : List<Curve> { public int Size => Count; public void Append(Curve c) => Add(c); }
}
