// Stand-in for the Revit API (Autodesk.Revit.DB geometry: XYZ, UV, Transform, curves, loops, faces, solids,
// references): plain in-memory model, not Revit. Lengths are in feet, angles in radians, as in Revit.
using System.Collections;
using System.Globalization;
using System.Text.Json;

namespace Autodesk.Revit.DB;

/// <summary>
/// Models Revit geometry with plain vector math. XYZ and UV do the arithmetic, and Transform maps
/// points as Origin plus a combination of its basis vectors; it composes by Multiply and inverts
/// through column cross products. Line and Arc map parameters to points and back, and Curve uses
/// this to evaluate, project onto the bounded span and tessellate. CurveLoop chains curves end to
/// start within the vertex tolerance. PlanarFace and Solid.Prism work on tessellated loops through
/// GeometryMath's shoelace and Newell areas and its even-odd containment test. GeometryElement and
/// GeometryInstance group objects and pass transforms down to them, Reference pairs an element id
/// with a path string, and GeometryJson reads and writes these shapes.
/// </summary>
public class XYZ
{
    public static XYZ Zero { get; } = new(0, 0, 0);
    public static XYZ BasisX { get; } = new(1, 0, 0);
    public static XYZ BasisY { get; } = new(0, 1, 0);
    public static XYZ BasisZ { get; } = new(0, 0, 1);

    public XYZ() { }
    public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

    public double X { get; }
    public double Y { get; }
    public double Z { get; }

    public static XYZ operator +(XYZ a, XYZ b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static XYZ operator -(XYZ a, XYZ b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static XYZ operator -(XYZ a) => new(-a.X, -a.Y, -a.Z);
    public static XYZ operator *(XYZ a, double s) => new(a.X * s, a.Y * s, a.Z * s);
    public static XYZ operator *(double s, XYZ a) => a * s;
    public static XYZ operator /(XYZ a, double s) => new(a.X / s, a.Y / s, a.Z / s);

    public double DotProduct(XYZ other) => X * other.X + Y * other.Y + Z * other.Z;
    public XYZ CrossProduct(XYZ o) => new(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
    public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
    public double DistanceTo(XYZ other) => (this - other).GetLength();
    public bool IsZeroLength() => GetLength() < 1e-9;
    public bool IsAlmostEqualTo(XYZ other) => IsAlmostEqualTo(other, 1e-9);
    public bool IsAlmostEqualTo(XYZ other, double tolerance) => DistanceTo(other) <= tolerance;

    public XYZ Normalize()
    {
        var length = GetLength();
        return length < 1e-12 ? Zero : this / length;
    }

    // Angle of `this` to `right` counter-clockwise around `normal` (0..2pi).
    public double AngleOnPlaneTo(XYZ right, XYZ normal)
    {
        var angle = Math.Atan2(normal.Normalize().DotProduct(CrossProduct(right)), DotProduct(right));
        return angle < 0 ? angle + 2 * Math.PI : angle;
    }

    public override string ToString() => string.Create(CultureInfo.InvariantCulture, $"({X:0.000000000}, {Y:0.000000000}, {Z:0.000000000})");
}

public class UV
{
    public static UV Zero { get; } = new(0, 0);

    public UV() { }
    public UV(double u, double v) { U = u; V = v; }

    public double U { get; }
    public double V { get; }

    public static UV operator +(UV a, UV b) => new(a.U + b.U, a.V + b.V);
    public static UV operator -(UV a, UV b) => new(a.U - b.U, a.V - b.V);
    public static UV operator *(UV a, double s) => new(a.U * s, a.V * s);
    public static UV operator /(UV a, double s) => new(a.U / s, a.V / s);

    public double DotProduct(UV other) => U * other.U + V * other.V;
    public double GetLength() => Math.Sqrt(U * U + V * V);
    public double DistanceTo(UV other) => (this - other).GetLength();
    public UV Normalize() => GetLength() < 1e-12 ? Zero : this / GetLength();

    public override string ToString() => string.Create(CultureInfo.InvariantCulture, $"({U:0.000000000}, {V:0.000000000})");
}

// Rigid (or scaled) frame: p' = Origin + x*BasisX + y*BasisY + z*BasisZ.
public class Transform
{
    public Transform(Transform source)
    {
        Origin = source.Origin; BasisX = source.BasisX; BasisY = source.BasisY; BasisZ = source.BasisZ;
    }

    Transform(XYZ origin, XYZ x, XYZ y, XYZ z) { Origin = origin; BasisX = x; BasisY = y; BasisZ = z; }

    public static Transform Identity => new(XYZ.Zero, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);

    public XYZ Origin { get; set; }
    public XYZ BasisX { get; set; }
    public XYZ BasisY { get; set; }
    public XYZ BasisZ { get; set; }

    public bool IsIdentity => Origin.IsZeroLength() && BasisX.IsAlmostEqualTo(XYZ.BasisX)
                              && BasisY.IsAlmostEqualTo(XYZ.BasisY) && BasisZ.IsAlmostEqualTo(XYZ.BasisZ);
    public double Determinant => BasisX.DotProduct(BasisY.CrossProduct(BasisZ));
    public double Scale => BasisX.GetLength();

    public static Transform CreateTranslation(XYZ vector) => new(vector, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ);

    // Rotation by `angle` (radians, right hand) around an axis through the origin.
    public static Transform CreateRotation(XYZ axis, double angle) => CreateRotationAtPoint(axis, angle, XYZ.Zero);

    public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ point)
    {
        var k = axis.Normalize();
        XYZ Rotate(XYZ v) => v * Math.Cos(angle) + k.CrossProduct(v) * Math.Sin(angle) + k * (k.DotProduct(v) * (1 - Math.Cos(angle)));
        var x = Rotate(XYZ.BasisX);
        var y = Rotate(XYZ.BasisY);
        var z = Rotate(XYZ.BasisZ);
        return new Transform(point - Rotate(point), x, y, z);
    }

    public XYZ OfPoint(XYZ p) => Origin + OfVector(p);
    public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;

    public Transform Multiply(Transform right) =>
        new(OfPoint(right.Origin), OfVector(right.BasisX), OfVector(right.BasisY), OfVector(right.BasisZ));

    public Transform Inverse
    {
        get
        {
            // Rows of the inverse 3x3 matrix are the cross products of the columns over the determinant.
            var det = Determinant;
            if (Math.Abs(det) < 1e-12) throw new Exceptions.InvalidOperationException("The transform is not invertible.");
            var r0 = BasisY.CrossProduct(BasisZ) / det;
            var r1 = BasisZ.CrossProduct(BasisX) / det;
            var r2 = BasisX.CrossProduct(BasisY) / det;
            var x = new XYZ(r0.X, r1.X, r2.X);
            var y = new XYZ(r0.Y, r1.Y, r2.Y);
            var z = new XYZ(r0.Z, r1.Z, r2.Z);
            var inverse = new Transform(XYZ.Zero, x, y, z);
            inverse.Origin = -inverse.OfVector(Origin);
            return inverse;
        }
    }
}

/// <summary>
/// An empty class in this stub; Revit's GeometryObject carries members such as Id, GraphicsStyleId
/// and Visibility, which geometry here lacks.
/// </summary>
public class GeometryObject
{
}

public class IntersectionResult
{
    internal IntersectionResult(XYZ point, UV? uv, double parameter, double distance)
    {
        XYZPoint = point; UVPoint = uv ?? UV.Zero; Parameter = parameter; Distance = distance;
    }

    public XYZ XYZPoint { get; }
    public UV UVPoint { get; }
    public double Parameter { get; }
    public double Distance { get; }
}

public abstract class Curve : GeometryObject
{
    // Revit's ShortCurveTolerance (feet) and vertex tolerance.
    internal const double ShortTolerance = 0.0025602645572916664;
    internal const double VertexTolerance = 0.0005233832795;

    // Null unless the curve came from element geometry with references (typed non-null as in Revit's API).
    public Reference Reference { get; internal set; } = null!;
    public virtual bool IsBound => true;
    public abstract double Length { get; }

    public abstract XYZ GetEndPoint(int index);
    public abstract double GetEndParameter(int index);

    // Point at a parameter; normalized parameters run 0..1 from end 0 to end 1.
    public XYZ Evaluate(double parameter, bool normalized)
    {
        var raw = normalized ? GetEndParameter(0) + parameter * (GetEndParameter(1) - GetEndParameter(0)) : parameter;
        return PointAt(raw);
    }

    internal abstract XYZ PointAt(double rawParameter);
    internal abstract double ParameterOf(XYZ point);

    public abstract IList<XYZ> Tessellate();
    public abstract Curve CreateTransformed(Transform transform);
    public abstract Curve CreateReversed();
    public Curve Clone() => CreateTransformed(Transform.Identity);

    // Nearest point of the bounded curve.
    public IntersectionResult Project(XYZ point)
    {
        var t = Math.Clamp(ParameterOf(point), GetEndParameter(0), GetEndParameter(1));
        var nearest = PointAt(t);
        return new IntersectionResult(nearest, null, t, nearest.DistanceTo(point));
    }

    public double Distance(XYZ point) => Project(point).Distance;

    internal abstract void WriteJson(Utf8JsonWriter writer);
}

public class Line : Curve
{
    readonly XYZ _start;
    readonly XYZ _end;
    readonly bool _bound;

    Line(XYZ start, XYZ end, bool bound) { _start = start; _end = end; _bound = bound; }

    public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
    {
        if (endpoint1.DistanceTo(endpoint2) < ShortTolerance)
            throw new Exceptions.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance (as identified by Application.ShortCurveTolerance).");
        return new Line(endpoint1, endpoint2, true);
    }

    public static Line CreateUnbound(XYZ origin, XYZ direction)
    {
        if (direction.IsZeroLength()) throw new Exceptions.ArgumentException("The direction is zero length.");
        return new Line(origin, origin + direction.Normalize(), false);
    }

    public XYZ Origin => _start;
    public XYZ Direction => (_end - _start).Normalize();
    public override bool IsBound => _bound;
    public override double Length => _bound ? _start.DistanceTo(_end) : double.PositiveInfinity;

    public override XYZ GetEndPoint(int index)
    {
        if (!_bound) throw new Exceptions.InvalidOperationException("The curve is unbound.");
        return index switch { 0 => _start, 1 => _end, _ => throw new Exceptions.ArgumentOutOfRangeException(nameof(index)) };
    }

    public override double GetEndParameter(int index) =>
        index == 0 ? (_bound ? 0 : double.NegativeInfinity) : (_bound ? _start.DistanceTo(_end) : double.PositiveInfinity);

    internal override XYZ PointAt(double rawParameter) => _start + Direction * rawParameter;
    internal override double ParameterOf(XYZ point) => (point - _start).DotProduct(Direction);

    public override IList<XYZ> Tessellate() => [_start, _end];

    public override Curve CreateTransformed(Transform transform) =>
        new Line(transform.OfPoint(_start), transform.OfPoint(_end), _bound) { Reference = Reference };

    public override Curve CreateReversed() => new Line(_end, _start, _bound);

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        writer.WriteStartObject();
        writer.WriteString("type", "Line");
        GeometryJson.WriteXyz(writer, "start", _start);
        GeometryJson.WriteXyz(writer, "end", _end);
        writer.WriteEndObject();
    }
}

// Circular arc: Center + Radius*(cos t * XDirection + sin t * YDirection), t from start to end angle (end > start).
public class Arc : Curve
{
    readonly double _start;
    readonly double _end;

    Arc(XYZ center, double radius, double start, double end, XYZ xAxis, XYZ yAxis)
    {
        Center = center; Radius = radius; _start = start; _end = end;
        XDirection = xAxis.Normalize(); YDirection = yAxis.Normalize();
    }

    public XYZ Center { get; }
    public double Radius { get; }
    public XYZ XDirection { get; }
    public XYZ YDirection { get; }
    public override double Length => Radius * (_end - _start);

    public static Arc Create(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis)
    {
        if (radius < ShortTolerance || endAngle <= startAngle)
            throw new Exceptions.ArgumentException("The arc radius or angles are invalid.");
        if (Math.Abs(xAxis.Normalize().DotProduct(yAxis.Normalize())) > 1e-9)
            throw new Exceptions.ArgumentException("xAxis and yAxis are not orthogonal.");
        return new Arc(center, radius, startAngle, endAngle, xAxis, yAxis);
    }

    // Arc through three points: from end0 to end1 passing through pointOnArc.
    public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
    {
        var a = pointOnArc - end0;
        var b = end1 - end0;
        var normal = a.CrossProduct(b);
        if (normal.GetLength() < 1e-9 || end0.DistanceTo(end1) < ShortTolerance)
            throw new Exceptions.ArgumentException("The points are collinear or coincident.");
        // Circumcentre of the triangle (end0, pointOnArc, end1).
        var center = end0 + (b.CrossProduct(normal) * a.DotProduct(a) + normal.CrossProduct(a) * b.DotProduct(b)) / (2 * normal.DotProduct(normal));
        var radius = center.DistanceTo(end0);
        var n = normal.Normalize();
        var x = (end0 - center).Normalize();
        var y = n.CrossProduct(x);
        // Counter-clockwise around n from end0 through pointOnArc to end1.
        var mid = x.AngleOnPlaneTo(pointOnArc - center, n);
        var end = x.AngleOnPlaneTo(end1 - center, n);
        if (mid > end)
        {
            // The arc runs the other way: flip the normal.
            y = -y;
            end = 2 * Math.PI - end;
        }
        return new Arc(center, radius, 0, end, x, y);
    }

    public override XYZ GetEndPoint(int index) => index switch
    {
        0 => PointAt(_start),
        1 => PointAt(_end),
        _ => throw new Exceptions.ArgumentOutOfRangeException(nameof(index)),
    };

    public override double GetEndParameter(int index) => index == 0 ? _start : _end;

    internal override XYZ PointAt(double t) => Center + XDirection * (Radius * Math.Cos(t)) + YDirection * (Radius * Math.Sin(t));

    internal override double ParameterOf(XYZ point)
    {
        var v = point - Center;
        var t = Math.Atan2(v.DotProduct(YDirection), v.DotProduct(XDirection));
        // Bring t near the arc's span; outside it pick the nearer end.
        while (t < _start - 1e-12) t += 2 * Math.PI;
        while (t > _start + 2 * Math.PI) t -= 2 * Math.PI;
        if (t > _end)
        {
            var toEnd = t - _end;
            var toStart = _start + 2 * Math.PI - t;
            t = toEnd <= toStart ? _end : _start;
        }
        return t;
    }

    public override IList<XYZ> Tessellate()
    {
        var count = Math.Max(2, (int)Math.Ceiling((_end - _start) / (Math.PI / 36)));
        var points = new List<XYZ>(count + 1);
        for (var i = 0; i <= count; i++) points.Add(PointAt(_start + (_end - _start) * i / count));
        return points;
    }

    public override Curve CreateTransformed(Transform transform) =>
        new Arc(transform.OfPoint(Center), Radius * transform.Scale, _start, _end,
            transform.OfVector(XDirection), transform.OfVector(YDirection)) { Reference = Reference };

    // Same points the other way: mirror the frame so the angles run from the old end to the old start.
    public override Curve CreateReversed() => new Arc(Center, Radius, -_end, -_start, XDirection, -YDirection);

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        writer.WriteStartObject();
        writer.WriteString("type", "Arc");
        GeometryJson.WriteXyz(writer, "center", Center);
        writer.WriteNumber("radius", Radius);
        writer.WriteNumber("startAngle", _start);
        writer.WriteNumber("endAngle", _end);
        GeometryJson.WriteXyz(writer, "xAxis", XDirection);
        GeometryJson.WriteXyz(writer, "yAxis", YDirection);
        writer.WriteEndObject();
    }
}

public class CurveLoop : IEnumerable<Curve>
{
    readonly List<Curve> _curves = [];

    public CurveLoop() { }

    // The curves must be contiguous, each starting where the previous one ends.
    public static CurveLoop Create(IList<Curve> curves)
    {
        var loop = new CurveLoop();
        foreach (var curve in curves) loop.Append(curve);
        return loop;
    }

    public void Append(Curve curve)
    {
        if (_curves.Count > 0 && _curves[^1].GetEndPoint(1).DistanceTo(curve.GetEndPoint(0)) > Curve.VertexTolerance)
            throw new Exceptions.ArgumentException("The curve is not contiguous with the curve loop.");
        if (!IsOpen() && _curves.Count > 0)
            throw new Exceptions.ArgumentException("The curve loop is already closed.");
        _curves.Add(curve);
    }

    public bool IsOpen() =>
        _curves.Count == 0 || _curves[^1].GetEndPoint(1).DistanceTo(_curves[0].GetEndPoint(0)) > Curve.VertexTolerance;

    public bool IsCounterclockwise(XYZ normal) => GeometryMath.SignedArea(Points(), normal) > 0;

    public void Flip()
    {
        var reversed = _curves.Select(c => c.CreateReversed()).Reverse().ToList();
        _curves.Clear();
        _curves.AddRange(reversed);
    }

    // The tessellated polygon (no repeated closing point).
    internal List<XYZ> Points()
    {
        var points = new List<XYZ>();
        foreach (var curve in _curves)
        {
            var tessellated = curve.Tessellate();
            for (var i = 0; i < tessellated.Count - 1; i++) points.Add(tessellated[i]);
        }
        if (IsOpen() && _curves.Count > 0) points.Add(_curves[^1].GetEndPoint(1));
        return points;
    }

    public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class Plane : GeometryObject
{
    Plane(XYZ origin, XYZ x, XYZ y, XYZ normal) { Origin = origin; XVec = x; YVec = y; Normal = normal; }

    public XYZ Origin { get; }
    public XYZ XVec { get; }
    public XYZ YVec { get; }
    public XYZ Normal { get; }

    public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
    {
        var n = normal.Normalize();
        if (n.IsZeroLength()) throw new Exceptions.ArgumentException("The normal is zero length.");
        var x = Math.Abs(n.Z) > 0.9999999 ? XYZ.BasisX : XYZ.BasisZ.CrossProduct(n).Normalize();
        return new Plane(origin, x, n.CrossProduct(x), n);
    }

    public static Plane CreateByOriginAndBasis(XYZ origin, XYZ basisX, XYZ basisY) =>
        new(origin, basisX.Normalize(), basisY.Normalize(), basisX.CrossProduct(basisY).Normalize());

}

public class BoundingBoxXYZ
{
    public BoundingBoxXYZ() { }

    internal BoundingBoxXYZ(XYZ min, XYZ max) { Min = min; Max = max; }

    public XYZ Min { get; set; } = XYZ.Zero;
    public XYZ Max { get; set; } = XYZ.Zero;
    public Transform Transform { get; set; } = Transform.Identity;

    internal static BoundingBoxXYZ? Of(IEnumerable<XYZ> points)
    {
        XYZ? min = null, max = null;
        foreach (var p in points)
        {
            min = min is null ? p : new XYZ(Math.Min(min.X, p.X), Math.Min(min.Y, p.Y), Math.Min(min.Z, p.Z));
            max = max is null ? p : new XYZ(Math.Max(max.X, p.X), Math.Max(max.Y, p.Y), Math.Max(max.Z, p.Z));
        }
        return min is null ? null : new BoundingBoxXYZ(min, max!);
    }

    internal BoundingBoxXYZ Copy() => new(Min, Max) { Transform = new Transform(Transform) };
}

public class BoundingBoxUV
{
    public BoundingBoxUV() { }
    public BoundingBoxUV(double minU, double minV, double maxU, double maxV) { Min = new UV(minU, minV); Max = new UV(maxU, maxV); }

    public UV Min { get; set; } = UV.Zero;
    public UV Max { get; set; } = UV.Zero;
}

public class Outline
{
    public Outline(XYZ minimumPoint, XYZ maximumPoint) { MinimumPoint = minimumPoint; MaximumPoint = maximumPoint; }

    public XYZ MinimumPoint { get; set; }
    public XYZ MaximumPoint { get; set; }
}

// ---- solids, faces, edges ----

public class Edge : GeometryObject
{
    readonly Curve _curve;
    internal Edge(Curve curve) { _curve = curve; }

    public Curve AsCurve() => _curve.Clone();
    public IList<XYZ> Tessellate() => _curve.Tessellate();
}

public class EdgeArray : IEnumerable
{
    internal readonly List<Edge> Items = [];
    public int Size => Items.Count;
    public bool IsEmpty => Items.Count == 0;
    public Edge this[int index] => Items[index];
    public void Append(Edge edge) => Items.Add(edge);
    public IEnumerator GetEnumerator() => Items.GetEnumerator();
}

public class EdgeArrayArray : IEnumerable
{
    internal readonly List<EdgeArray> Items = [];
    public int Size => Items.Count;
    public bool IsEmpty => Items.Count == 0;
    public EdgeArray this[int index] => Items[index];
    public void Append(EdgeArray edges) => Items.Add(edges);
    public IEnumerator GetEnumerator() => Items.GetEnumerator();
}

public abstract class Face : GeometryObject
{
    // Null unless the face came from element geometry with references (typed non-null as in Revit's API).
    public Reference Reference { get; internal set; } = null!;
    public abstract double Area { get; }
    public abstract EdgeArrayArray EdgeLoops { get; }
    public abstract IList<CurveLoop> GetEdgesAsCurveLoops();
    // The nearest point of the face; null when the nearest point is outside the face.
    public abstract IntersectionResult? Project(XYZ point);
    public abstract bool IsInside(UV point);
    public abstract XYZ Evaluate(UV parameters);
    internal abstract Face Transformed(Transform transform);
}

// A plane region: first loop outer (counter-clockwise around the normal), further loops holes.
public class PlanarFace : Face
{
    readonly List<List<Curve>> _loops;

    internal PlanarFace(XYZ origin, XYZ xVector, XYZ yVector, List<List<Curve>> loops, Reference? reference = null)
    {
        Origin = origin;
        XVector = xVector.Normalize();
        YVector = yVector.Normalize();
        _loops = loops;
        Reference = reference!;
    }

    // Rectangle from corner `origin` spanning `u` and `v` (vectors with their lengths); normal u x v.
    internal static PlanarFace Rectangle(XYZ origin, XYZ u, XYZ v, Reference? reference = null)
    {
        var a = origin; var b = origin + u; var c = origin + u + v; var d = origin + v;
        return new PlanarFace(origin, u, v, [[Line.CreateBound(a, b), Line.CreateBound(b, c), Line.CreateBound(c, d), Line.CreateBound(d, a)]], reference);
    }

    public XYZ Origin { get; }
    public XYZ XVector { get; }
    public XYZ YVector { get; }
    public XYZ FaceNormal => XVector.CrossProduct(YVector).Normalize();

    public override double Area
    {
        get
        {
            var loops = _loops.Select(l => ToUv(l)).ToList();
            if (loops.Count == 0) return 0;
            return Math.Abs(GeometryMath.SignedArea(loops[0])) - loops.Skip(1).Sum(l => Math.Abs(GeometryMath.SignedArea(l)));
        }
    }

    public override EdgeArrayArray EdgeLoops
    {
        get
        {
            var result = new EdgeArrayArray();
            foreach (var loop in _loops)
            {
                var edges = new EdgeArray();
                foreach (var curve in loop) edges.Append(new Edge(curve));
                result.Append(edges);
            }
            return result;
        }
    }

    public override IList<CurveLoop> GetEdgesAsCurveLoops() => _loops.Select(l => CurveLoop.Create(l.Select(c => c.Clone()).ToList())).ToList();

    public override IntersectionResult? Project(XYZ point)
    {
        var v = point - Origin;
        var uv = new UV(v.DotProduct(XVector), v.DotProduct(YVector));
        if (!IsInside(uv)) return null;
        return new IntersectionResult(Evaluate(uv), uv, 0, Math.Abs(v.DotProduct(FaceNormal)));
    }

    public override bool IsInside(UV point)
    {
        if (_loops.Count == 0) return false;
        var loops = _loops.Select(ToUv).ToList();
        if (!GeometryMath.Contains(loops[0], point, true)) return false;
        return !loops.Skip(1).Any(hole => GeometryMath.Contains(hole, point, false));
    }

    public override XYZ Evaluate(UV parameters) => Origin + XVector * parameters.U + YVector * parameters.V;

    internal override Face Transformed(Transform transform) =>
        new PlanarFace(transform.OfPoint(Origin), transform.OfVector(XVector), transform.OfVector(YVector),
            _loops.Select(l => l.Select(c => c.CreateTransformed(transform)).ToList()).ToList(), Reference);

    List<UV> ToUv(List<Curve> loop)
    {
        var points = new List<UV>();
        foreach (var curve in loop)
        {
            var tessellated = curve.Tessellate();
            for (var i = 0; i < tessellated.Count - 1; i++)
            {
                var v = tessellated[i] - Origin;
                points.Add(new UV(v.DotProduct(XVector), v.DotProduct(YVector)));
            }
        }
        return points;
    }
}

public class FaceArray : IEnumerable
{
    internal readonly List<Face> Items = [];
    public int Size => Items.Count;
    public bool IsEmpty => Items.Count == 0;
    public Face this[int index] => Items[index];
    public void Append(Face face) => Items.Add(face);
    public IEnumerator GetEnumerator() => Items.GetEnumerator();
}

/// <summary>
/// Volume is the number passed in at creation and is not derived from the faces, whereas Revit
/// computes a solid's volume from its geometry.
/// </summary>
public class Solid : GeometryObject
{
    internal Solid(IEnumerable<Face> faces, double volume)
    {
        foreach (var face in faces) Faces.Append(face);
        Volume = volume;
    }

    public FaceArray Faces { get; } = new();
    public double Volume { get; }
    internal Solid Transformed(Transform transform) => new(Faces.Items.Select(f => f.Transformed(transform)), Volume);

    // Straight prism: a planar profile (counter-clockwise seen from +Z) swept from z0 to z1. Face references
    // come from `reference(i)`: 0 bottom, 1 top, 2.. one side face per profile edge (edges must be lines).
    internal static Solid Prism(IList<XYZ> profile, double z0, double z1, Func<int, Reference?> reference)
    {
        var faces = new List<Face>();
        var n = profile.Count;
        XYZ At(int i, double z) => new(profile[i % n].X, profile[i % n].Y, z);
        var bottom = new List<Curve>();
        var top = new List<Curve>();
        for (var i = 0; i < n; i++)
        {
            top.Add(Line.CreateBound(At(i, z1), At(i + 1, z1)));
            bottom.Add(Line.CreateBound(At(n - i, z0), At(n - i - 1, z0)));
        }
        faces.Add(new PlanarFace(At(0, z0), XYZ.BasisX, -XYZ.BasisY, [bottom], reference(0)));
        faces.Add(new PlanarFace(At(0, z1), XYZ.BasisX, XYZ.BasisY, [top], reference(1)));
        for (var i = 0; i < n; i++)
        {
            var edge = At(i + 1, z0) - At(i, z0);
            faces.Add(PlanarFace.Rectangle(At(i, z0), edge, new XYZ(0, 0, z1 - z0), reference(2 + i)));
        }
        var area = Math.Abs(GeometryMath.SignedArea(profile.ToList(), XYZ.BasisZ));
        return new Solid(faces, area * (z1 - z0));
    }
}

public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
{
    readonly List<GeometryObject> _items;
    internal GeometryElement(IEnumerable<GeometryObject> items) { _items = items.ToList(); }

    public BoundingBoxXYZ GetBoundingBox() =>
        BoundingBoxXYZ.Of(_items.SelectMany(GeometryMath.PointsOf)) ?? new BoundingBoxXYZ();

    public GeometryElement GetTransformed(Transform transform) => new(_items.Select(o => GeometryMath.Transformed(o, transform)));

    public IEnumerator<GeometryObject> GetEnumerator() => _items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

// Geometry of a family instance: the symbol's geometry in family coordinates plus the placement.
public class GeometryInstance : GeometryObject
{
    readonly GeometryElement _symbolGeometry;
    internal GeometryInstance(GeometryElement symbolGeometry, Transform transform, ElementId symbolId)
    {
        _symbolGeometry = symbolGeometry; Transform = transform; SymbolId = symbolId;
    }

    public Transform Transform { get; }
    internal ElementId SymbolId { get; }
    public GeometryElement GetSymbolGeometry() => _symbolGeometry;
    public GeometryElement GetInstanceGeometry() => _symbolGeometry.GetTransformed(Transform);
}

public enum ViewDetailLevel { Undefined = 0, Coarse = 1, Medium = 2, Fine = 3 }

/// <summary>
/// Revit's Options also has a DetailLevel property; this stub has none.
/// </summary>
public class Options
{
    public bool ComputeReferences { get; set; }
    public bool IncludeNonVisibleObjects { get; set; }
    public View? View { get; set; }
}

// ---- references ----

// A reference names an element and, after its unique id, a path into its geometry. Stable form:
// "{UniqueId}" (the element), "{UniqueId}:{n}:SURFACE" (face n), "{UniqueId}:{n}:LINEAR" (curve n),
// "{UniqueId}:-9999:{i}:SURFACE" (boundary i between compound-structure layers, 0 = exterior face).
// Which paths exist is up to each element kind (Element.GetGeometryObjectFromReference).
public class Reference
{
    internal Reference(ElementId elementId, string path)
    {
        ElementId = elementId;
        Path = path;
    }

    public Reference(Element element)
    {
        if (element is null || element.Id == ElementId.InvalidElementId)
            throw new Exceptions.ArgumentNullException(nameof(element));
        ElementId = element.Id;
        Path = "";
    }

    internal static Reference Surface(Element element, int index) => new(element.Id, $"{index}:SURFACE");
    internal static Reference Linear(Element element, int index) => new(element.Id, $"{index}:LINEAR");

    public ElementId ElementId { get; }
    internal string Path { get; }

    public string ConvertToStableRepresentation(Document document)
    {
        var element = document.GetElement(ElementId)
                      ?? throw new Exceptions.ArgumentException("The reference does not belong to this document.");
        return Path.Length == 0 ? element.UniqueId : element.UniqueId + ":" + Path;
    }

    public static Reference ParseFromStableRepresentation(Document document, string representation)
    {
        if (string.IsNullOrEmpty(representation))
            throw new Exceptions.ArgumentException("The stable representation is empty.");
        var colon = representation.IndexOf(':');
        var uniqueId = colon < 0 ? representation : representation[..colon];
        var path = colon < 0 ? "" : representation[(colon + 1)..];
        var element = document.GetElement(uniqueId)
                      ?? throw new Exceptions.ArgumentException($"\"{representation}\" is not a valid stable representation of a reference in this document.");
        var reference = new Reference(element.Id, path);
        if (path.Length > 0 && element.GetGeometryObjectFromReference(reference) is null)
            throw new Exceptions.ArgumentException($"\"{representation}\" is not a valid stable representation of a reference in this document.");
        return reference;
    }

    public override string ToString() => Path.Length == 0 ? ElementId.ToString() : $"{ElementId}:{Path}";
}

public class ReferenceArray : IEnumerable
{
    internal readonly List<Reference> Items = [];
    public int Size => Items.Count;
    public bool IsEmpty => Items.Count == 0;
    public Reference this[int index] => Items[index];
    public void Append(Reference reference) => Items.Add(reference ?? throw new Exceptions.ArgumentNullException(nameof(reference)));
    public IEnumerator GetEnumerator() => Items.GetEnumerator();
}

// ---- helpers ----

internal static class GeometryMath
{
    // Shoelace area of a polygon in (u, v).
    public static double SignedArea(IList<UV> polygon)
    {
        double sum = 0;
        for (var i = 0; i < polygon.Count; i++)
        {
            var p = polygon[i];
            var q = polygon[(i + 1) % polygon.Count];
            sum += p.U * q.V - q.U * p.V;
        }
        return sum / 2;
    }

    // Area of a 3D polygon seen along `normal` (positive when counter-clockwise around it).
    public static double SignedArea(IList<XYZ> polygon, XYZ normal) => NewellNormal(polygon, false).DotProduct(normal.Normalize()) / 2;

    public static XYZ NewellNormal(IList<XYZ> polygon, bool normalize = true)
    {
        double x = 0, y = 0, z = 0;
        for (var i = 0; i < polygon.Count; i++)
        {
            var p = polygon[i];
            var q = polygon[(i + 1) % polygon.Count];
            x += (p.Y - q.Y) * (p.Z + q.Z);
            y += (p.Z - q.Z) * (p.X + q.X);
            z += (p.X - q.X) * (p.Y + q.Y);
        }
        var n = new XYZ(x, y, z);
        return normalize ? n.Normalize() : n;
    }

    // Point in polygon (even-odd); points on the boundary count as inside when `boundaryInside`.
    public static bool Contains(IList<UV> polygon, UV point, bool boundaryInside, double tolerance = 1e-7)
    {
        var inside = false;
        for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
        {
            var a = polygon[j];
            var b = polygon[i];
            if (DistanceToSegment(point, a, b) <= tolerance) return boundaryInside;
            if ((b.V > point.V) != (a.V > point.V)
                && point.U < (a.U - b.U) * (point.V - b.V) / (a.V - b.V) + b.U)
                inside = !inside;
        }
        return inside;
    }

    public static bool Contains(IList<XYZ> polygon, XYZ point, bool boundaryInside) =>
        Contains(polygon.Select(p => new UV(p.X, p.Y)).ToList(), new UV(point.X, point.Y), boundaryInside);

    public static double DistanceToSegment(UV p, UV a, UV b)
    {
        var ab = b - a;
        var length2 = ab.DotProduct(ab);
        var t = length2 < 1e-18 ? 0 : Math.Clamp((p - a).DotProduct(ab) / length2, 0, 1);
        return p.DistanceTo(a + ab * t);
    }

    public static IEnumerable<XYZ> PointsOf(GeometryObject geometry) => geometry switch
    {
        Curve c => c.Tessellate(),
        Solid s => s.Faces.Items.SelectMany(f => f.EdgeLoops.Items.SelectMany(l => l.Items.SelectMany(e => e.Tessellate()))),
        Face f => f.EdgeLoops.Items.SelectMany(l => l.Items.SelectMany(e => e.Tessellate())),
        GeometryInstance gi => gi.GetInstanceGeometry().SelectMany(PointsOf),
        GeometryElement ge => ge.SelectMany(PointsOf),
        _ => [],
    };

    public static GeometryObject Transformed(GeometryObject geometry, Transform transform) => geometry switch
    {
        Curve c => c.CreateTransformed(transform),
        Solid s => s.Transformed(transform),
        Face f => f.Transformed(transform),
        GeometryInstance gi => new GeometryInstance(gi.GetSymbolGeometry(), transform.Multiply(gi.Transform), gi.SymbolId),
        GeometryElement ge => ge.GetTransformed(transform),
        _ => geometry,
    };
}

// JSON shapes of geometry used by the element kinds: XYZ as [x, y, z], UV as [u, v], curves as
// {"type": "Line", "start": [..], "end": [..]} or {"type": "Arc", "center", "radius", "startAngle", "endAngle", "xAxis", "yAxis"}
// (a model file may also give an arc as {"type": "Arc", "start", "end", "mid"}).
internal static class GeometryJson
{
    public static void WriteXyz(Utf8JsonWriter writer, string name, XYZ point)
    {
        writer.WritePropertyName(name);
        WriteXyz(writer, point);
    }

    public static void WriteXyz(Utf8JsonWriter writer, XYZ point)
    {
        writer.WriteStartArray();
        writer.WriteNumberValue(point.X);
        writer.WriteNumberValue(point.Y);
        writer.WriteNumberValue(point.Z);
        writer.WriteEndArray();
    }

    public static XYZ ReadXyz(JsonElement json)
    {
        var values = json.EnumerateArray().Select(v => v.GetDouble()).ToList();
        return new XYZ(values[0], values[1], values.Count > 2 ? values[2] : 0);
    }

    public static XYZ? ReadXyz(JsonElement json, string name, XYZ? fallback = null) =>
        json.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Array ? ReadXyz(v) : fallback;

    public static void WriteUv(Utf8JsonWriter writer, string name, UV point)
    {
        writer.WriteStartArray(name);
        writer.WriteNumberValue(point.U);
        writer.WriteNumberValue(point.V);
        writer.WriteEndArray();
    }

    public static UV? ReadUv(JsonElement json, string name) =>
        json.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Array
            ? new UV(v[0].GetDouble(), v[1].GetDouble()) : null;

    public static void WriteCurve(Utf8JsonWriter writer, string name, Curve curve)
    {
        writer.WritePropertyName(name);
        curve.WriteJson(writer);
    }

    public static Curve ReadCurve(JsonElement json)
    {
        var type = json.TryGetProperty("type", out var t) ? t.GetString() : "Line";
        if (type == "Arc")
        {
            if (json.TryGetProperty("mid", out var mid))
                return Arc.Create(ReadXyz(json.GetProperty("start")), ReadXyz(json.GetProperty("end")), ReadXyz(mid));
            return Arc.Create(ReadXyz(json.GetProperty("center")), json.GetProperty("radius").GetDouble(),
                json.GetProperty("startAngle").GetDouble(), json.GetProperty("endAngle").GetDouble(),
                ReadXyz(json.GetProperty("xAxis")), ReadXyz(json.GetProperty("yAxis")));
        }
        return Line.CreateBound(ReadXyz(json.GetProperty("start")), ReadXyz(json.GetProperty("end")));
    }

    public static Curve? ReadCurve(JsonElement json, string name) =>
        json.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Object ? ReadCurve(v) : null;

    public static void WriteLoops(Utf8JsonWriter writer, string name, IEnumerable<IEnumerable<Curve>> loops)
    {
        writer.WriteStartArray(name);
        foreach (var loop in loops)
        {
            writer.WriteStartArray();
            foreach (var curve in loop) curve.WriteJson(writer);
            writer.WriteEndArray();
        }
        writer.WriteEndArray();
    }

    // Loops of curves; a loop may also be given as an array of points (a closed polygon of lines).
    public static List<List<Curve>> ReadLoops(JsonElement json, string name)
    {
        var loops = new List<List<Curve>>();
        if (!json.TryGetProperty(name, out var array) || array.ValueKind != JsonValueKind.Array) return loops;
        foreach (var loop in array.EnumerateArray())
        {
            var items = loop.EnumerateArray().ToList();
            if (items.Count > 0 && items[0].ValueKind == JsonValueKind.Array)
            {
                var points = items.Select(ReadXyz).ToList();
                loops.Add(points.Select((p, i) => (Curve)Line.CreateBound(p, points[(i + 1) % points.Count])).ToList());
            }
            else loops.Add(items.Select(ReadCurve).ToList());
        }
        return loops;
    }

    public static double Double(JsonElement json, string name, double fallback = 0) =>
        json.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetDouble() : fallback;

    public static int Int(JsonElement json, string name, int fallback = 0) =>
        json.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : fallback;

    public static bool Bool(JsonElement json, string name, bool fallback = false) =>
        json.TryGetProperty(name, out var v) && v.ValueKind is JsonValueKind.True or JsonValueKind.False ? v.GetBoolean() : fallback;

    public static string? String(JsonElement json, string name, string? fallback = null) =>
        json.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : fallback;

    public static T Enum<T>(JsonElement json, string name, T fallback) where T : struct, System.Enum =>
        json.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String && System.Enum.TryParse<T>(v.GetString(), out var e) ? e : fallback;

    public static List<ElementId> Ids(JsonElement json, string name) =>
        json.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Array
            ? v.EnumerateArray().Select(x => new ElementId(x.GetInt64())).ToList() : [];

    public static void WriteIds(Utf8JsonWriter writer, string name, IEnumerable<ElementId> ids)
    {
        writer.WriteStartArray(name);
        foreach (var id in ids) writer.WriteNumberValue(id.Value);
        writer.WriteEndArray();
    }
}
