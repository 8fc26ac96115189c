/*
 * Turns SVG markup into point lists by scanning tags with regular expressions instead of building
 * a document tree. Parse walks the matched tags in order. It keeps a stack of accumulated
 * transforms for open groups and a depth counter for open defs, marker and clipPath blocks. Each
 * visible shape goes through ShapeToPolylines (paths through ParsePath), which returns points in
 * the shape's own coordinates; Parse then maps them through the transform in effect. Curves and
 * arcs become fixed numbers of straight segments set by CurveSegments, and the bounding box is
 * taken from the transformed points.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using GalveTec.Contracts.Geometry;

namespace GalveTec.Core.RollSheet;

/// <summary>
/// Reads a flat-pattern SVG's vector outlines into closed polylines (the Studio decides
/// what to do with them; an SVG with no vector outlines reads as an empty result). Handles
/// the outline elements (path / line / polyline / polygon / rect / ellipse / circle), nested groups, and
/// transform attributes (matrix, translate, scale, rotate). Style / text elements and the contents of defs, marker and clipPath are ignored.
/// </summary>
public static class SvgOutline
{
    /// <summary>
    /// A number is an optional minus, then digits with an optional fraction or a bare fraction,
    /// then an optional exponent, so compact path data splits correctly: "10-5" gives 10 and -5,
    /// and "1.5.5" gives 1.5 and .5. A leading plus sign is not captured, so "+5" reads as 5.
    /// </summary>
    private static readonly Regex NumberPattern = new(@"-?(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?", RegexOptions.Compiled);
    /// <summary>
    /// Only these element names and their group-like closing tags are matched. Closing tags of
    /// shapes, and every other element, produce no match and are skipped by Parse. Group 2 holds
    /// the raw attribute text up to the first '&gt;'.
    /// </summary>
    private static readonly Regex TagPattern = new(@"<(path|line|polyline|polygon|rect|circle|ellipse|g|/g|defs|/defs|marker|/marker|clipPath|/clipPath)\b([^>]*)>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// Matches name="value" pairs. Names may contain letters, digits, underscores, colons and
    /// hyphens.
    /// </summary>
    private static readonly Regex AttrPattern = new(@"([\w:-]+)\s*=\s*""([^""]*)""", RegexOptions.Compiled);
    /// <summary>
    /// Each Bézier segment is flattened into this many points. Circular and elliptical arcs use
    /// twice this many steps per full turn, with a floor of four.
    /// </summary>
    private const int CurveSegments = 16;

    /// <summary>
    /// Parses <paramref name="svg"/>. Returns the outline polylines plus the bounding box of all
    /// vertices. When the SVG has no vector outlines at all (e.g. a text-only "SVG"), the list is
    /// empty and the bounding box is all zeros.
    /// </summary>
    public static (IReadOnlyList<SvgPolyline> Outlines, double MinX, double MinY, double MaxX, double MaxY) Parse(string svg)
    {
        var outlines = new List<SvgPolyline>();
        // The root identity matrix is never popped, because "/g" only pops while more than one
        // entry remains. An unmatched closing group therefore cannot empty the stack.
        var stack = new Stack<Matrix>();
        stack.Push(Matrix.Identity);
        // Depth of open defs, marker and clipPath blocks. Shapes are dropped while it is above
        // zero.
        int hidden = 0;

        foreach (Match m in TagPattern.Matches(svg))
        {
            string tag = m.Groups[1].Value.ToLowerInvariant();
            // A self-closing defs or g has no matching close tag, so it must not change the hidden
            // depth or the group stack.
            bool selfClosing = m.Groups[2].Value.TrimEnd().EndsWith('/');
            if (tag is "defs" or "marker" or "clippath") { if (!selfClosing) hidden++; continue; }
            if (tag is "/defs" or "/marker" or "/clippath") { if (hidden > 0) hidden--; continue; }
            if (tag == "/g")
            {
                if (stack.Count > 1) stack.Pop();
                continue;
            }
            var attrs = ReadAttributes(m.Groups[2].Value);
            // A shape's own transform is applied before its ancestors' transforms. For example, a
            // parent translate(10,0) with a child scale(2) maps (1,0) to (2,0) and then to (12,0).
            var current = stack.Peek();
            if (attrs.TryGetValue("transform", out var transform)) current = current.Times(ParseTransform(transform));

            // Groups are pushed even inside hidden blocks, before the hidden check, so each later
            // "/g" still pops the matching entry.
            if (tag == "g") { if (!selfClosing) stack.Push(current); continue; }
            if (hidden > 0) continue;

            foreach (var raw in ShapeToPolylines(tag, attrs))
            {
                var mapped = raw.Select(current.Apply).ToList();
                // Shapes that yield fewer than two points, such as a path holding a lone moveto,
                // cannot form a line and are dropped.
                if (mapped.Count > 1) outlines.Add(new SvgPolyline(mapped));
            }
        }

        if (outlines.Count == 0)
            return (Array.Empty<SvgPolyline>(), 0, 0, 0, 0);

        // Extents are taken after transformation, so they are in the coordinate space of the
        // returned outlines.
        var all = outlines.SelectMany(p => p.Points).ToList();
        return (outlines, all.Min(p => p.X), all.Min(p => p.Y), all.Max(p => p.X), all.Max(p => p.Y));
    }

    // ---- attributes -----------------------------------------------------------------------------

    private static Dictionary<string, string> ReadAttributes(string text)
    {
        // Attribute names match without regard to case. A repeated attribute keeps its last value.
        var attrs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (Match m in AttrPattern.Matches(text)) attrs[m.Groups[1].Value] = m.Groups[2].Value;
        return attrs;
    }

    /// <summary>
    /// Returns the fallback when the attribute is missing or does not parse as a number. The
    /// invariant culture makes "1.5" parse the same under any locale.
    /// </summary>
    private static double Attr(Dictionary<string, string> a, string name, double fallback = 0)
    {
        return a.TryGetValue(name, out var value) && double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)
            ? d
            : fallback;
    }

    // ---- shapes ---------------------------------------------------------------------------------

    private static IEnumerable<List<Point2D>> ShapeToPolylines(string name, Dictionary<string, string> a)
    {
        switch (name)
        {
            case "path":
                // A path without d contributes nothing. A single d may produce several polylines,
                // one per subpath.
                return a.TryGetValue("d", out var d) ? ParsePath(d) : new List<List<Point2D>>();
            case "line":
                return [new List<Point2D>(2)
                {
                    new(Attr(a, "x1"), Attr(a, "y1")), new(Attr(a, "x2"), Attr(a, "y2")),
                }];
            case "polyline":
            case "polygon":
            {
                var nums = Numbers(a.GetValueOrDefault("points", string.Empty));
                var points = new List<Point2D>();
                for (int i = 0; i + 1 < nums.Count; i += 2) points.Add(new Point2D(nums[i], nums[i + 1]));
                // A polygon closes itself by repeating its first point, while a polyline stays
                // open. An odd trailing coordinate in points is ignored.
                if (name == "polygon" && points.Count > 0) points.Add(points[0]);
                return [points];
            }
            case "rect":
            {
                double x = Attr(a, "x"), y = Attr(a, "y");
                double width = Attr(a, "width"), height = Attr(a, "height");
                // The corner radius comes from rx, falls back to ry, and is clamped between zero
                // and half the shorter side. For example, width 10, height 4 and rx 5 give a
                // radius of 2. Corners are always circular, because ry serves only as that
                // fallback.
                double rx = Math.Min(Math.Max(Attr(a, "rx", Attr(a, "ry")), 0), Math.Min(width, height) / 2);
                if (width <= 0 || height <= 0) return Array.Empty<List<Point2D>>();
                if (rx <= 0)
                    return [new List<Point2D>(5)
                    {
                        new(x, y), new(x + width, y), new(x + width, y + height), new(x, y + height), new(x, y),
                    }];
                var pts = new List<Point2D>();
                // The corners are traced from the top right in y-down screen terms. Each 90-degree
                // arc takes 8 steps, or 9 points, and the straight edges come from joining the end
                // of one arc to the start of the next.
                AddArc(pts, x + width - rx, y + rx, rx, rx, 270, 360);
                AddArc(pts, x + width - rx, y + height - rx, rx, rx, 0, 90);
                AddArc(pts, x + rx, y + height - rx, rx, rx, 90, 180);
                AddArc(pts, x + rx, y + rx, rx, rx, 180, 270);
                pts.Add(pts[0]);
                return [pts];
            }
            case "ellipse":
            case "circle":
            {
                double rx = name == "circle" ? Attr(a, "r") : Attr(a, "rx");
                double ry = name == "circle" ? Attr(a, "r") : Attr(a, "ry");
                if (rx <= 0 || ry <= 0) return Array.Empty<List<Point2D>>();
                var pts = new List<Point2D>();
                // A full turn takes 32 steps, so 33 points, with both ends at angle 0 and 360. The
                // start point is then appended again to close the outline.
                AddArc(pts, Attr(a, "cx"), Attr(a, "cy"), rx, ry, 0, 360);
                pts.Add(pts[0]);
                return [pts];
            }
            default:
                return Array.Empty<List<Point2D>>();
        }
    }

    /// <summary>
    /// Appends points on an axis-aligned ellipse from fromDeg to toDeg. Both end angles are
    /// included, because i runs from 0 through steps.
    /// </summary>
    private static void AddArc(List<Point2D> into, double cx, double cy, double rx, double ry, double fromDeg, double toDeg)
    {
        // Steps scale with the swept angle at 2 * CurveSegments per full turn, with a floor of 4.
        // For example, 90 degrees gives ceil(0.25 * 32) = 8.
        int steps = Math.Max(4, (int)Math.Ceiling(Math.Abs(toDeg - fromDeg) / 360.0 * CurveSegments * 2));
        for (int i = 0; i <= steps; i++)
        {
            double angle = (fromDeg + (toDeg - fromDeg) * i / steps) * Math.PI / 180.0;
            into.Add(new Point2D(cx + rx * Math.Cos(angle), cy + ry * Math.Sin(angle)));
        }
    }

    // ---- path data ------------------------------------------------------------------------------

    private static List<double> Numbers(string text) => NumberPattern.Matches(text).Select(m => double.Parse(m.Value, CultureInfo.InvariantCulture)).ToList();

    /// <summary>
    /// Reads path data into subpaths. (cx, cy) is the current point, (startX, startY) is the
    /// current subpath's start used by Z, and lastCp holds the previous curve's control point for
    /// the smooth S and T commands.
    /// </summary>
    private static List<List<Point2D>> ParsePath(string d)
    {
        var result = new List<List<Point2D>>();
        var current = new List<Point2D>();
        // Ends the current subpath, keeping it only if it has at least two points.
        void Flush() { if (current.Count > 1) result.Add(current); current = new List<Point2D>(); }

        double cx = 0, cy = 0, startX = 0, startY = 0, lastCpX = 0, lastCpY = 0;
        char lastCommand = ' ';

        // Each match is one command letter and all argument text up to the next letter. The letter
        // 'e' is not a command, so exponents stay inside the argument text.
        foreach (Match token in Regex.Matches(d, @"([MmLlHhVvCcSsQqTtAaZz])([^MmLlHhVvCcSsQqTtAaZz]*)"))
        {
            char cmd = token.Groups[1].Value[0];
            var numbers = Numbers(token.Groups[2].Value);
            bool relative = char.IsLower(cmd);
            char upper = char.ToUpperInvariant(cmd);

            // Closing appends the subpath start, moves the current point back to it, and ends the
            // subpath. Later drawing starts a fresh point list.
            if (upper == 'Z') { if (current.Count > 0) { current.Add(new Point2D(startX, startY)); cx = startX; cy = startY; } Flush(); lastCommand = upper; continue; }

            int step = upper switch { 'L' or 'M' or 'T' => 2, 'H' or 'V' => 1, 'C' => 6, 'Q' or 'S' => 4, 'A' => 7, _ => 2 };
            // Arguments are consumed in whole groups, so a repeated command such as "L 1 2 3 4"
            // draws two segments. Leftover numbers too few for a full group are ignored.
            for (int set = 0; set + step <= numbers.Count; set += step)
            {
                // Relative values are offset from the current point as it stands for this group.
                // Because the current point moves after each group, relative repeats chain onto
                // each other.
                double Off(int i, double basePoint) => relative ? basePoint + numbers[set + i] : numbers[set + i];
                double nextX, nextY;
                switch (upper)
                {
                    case 'M':
                        nextX = Off(0, cx); nextY = Off(1, cy);
                        // Only the first pair starts a new subpath. Further pairs after a moveto
                        // are added as straight line points.
                        if (set == 0) { Flush(); startX = nextX; startY = nextY; current.Add(new Point2D(nextX, nextY)); }
                        else current.Add(new Point2D(nextX, nextY));
                        cx = nextX; cy = nextY;
                        continue;
                    case 'L': cx = Off(0, cx); cy = Off(1, cy); current.Add(new Point2D(cx, cy)); continue;
                    case 'H': cx = Off(0, cx); current.Add(new Point2D(cx, cy)); continue;
                    case 'V': cy = Off(0, cy); current.Add(new Point2D(cx, cy)); continue;
                    case 'C':
                    {
                        double c1x = Off(0, cx), c1y = Off(1, cy), c2x = Off(2, cx), c2y = Off(3, cy);
                        double ex = Off(4, cx), ey = Off(5, cy);
                        AddCubic(current, cx, cy, c1x, c1y, c2x, c2y, ex, ey);
                        lastCpX = c2x; lastCpY = c2y; cx = ex; cy = ey;
                        continue;
                    }
                    case 'S':
                    {
                        // The first control point of a smooth cubic reflects the previous cubic's
                        // second control point through the current point. After any other command,
                        // it equals the current point.
                        double c1x = lastCommand is 'C' or 'S' ? 2 * cx - lastCpX : cx;
                        double c1y = lastCommand is 'C' or 'S' ? 2 * cy - lastCpY : cy;
                        double c2x = Off(0, cx), c2y = Off(1, cy), ex = Off(2, cx), ey = Off(3, cy);
                        AddCubic(current, cx, cy, c1x, c1y, c2x, c2y, ex, ey);
                        lastCpX = c2x; lastCpY = c2y; cx = ex; cy = ey;
                        continue;
                    }
                    case 'Q':
                    {
                        double c1x = Off(0, cx), c1y = Off(1, cy), ex = Off(2, cx), ey = Off(3, cy);
                        AddQuadratic(current, cx, cy, c1x, c1y, ex, ey);
                        lastCpX = c1x; lastCpY = c1y; cx = ex; cy = ey;
                        continue;
                    }
                    case 'T':
                    {
                        double c1x = lastCommand is 'Q' or 'T' ? 2 * cx - lastCpX : cx;
                        double c1y = lastCommand is 'Q' or 'T' ? 2 * cy - lastCpY : cy;
                        double ex = Off(0, cx), ey = Off(1, cy);
                        AddQuadratic(current, cx, cy, c1x, c1y, ex, ey);
                        lastCpX = c1x; lastCpY = c1y; cx = ex; cy = ey;
                        continue;
                    }
                    case 'A':
                    {
                        // Radii and flags are never relative, so only the endpoint goes through
                        // Off. Any nonzero flag counts as set.
                        double rx = Math.Abs(numbers[set]), ry = Math.Abs(numbers[set + 1]);
                        double xAxisRotation = numbers[set + 2];
                        bool largeArc = numbers[set + 3] != 0, sweep = numbers[set + 4] != 0;
                        double ex = Off(5, cx), ey = Off(6, cy);
                        AddEllipticalArc(current, cx, cy, rx, ry, xAxisRotation, largeArc, sweep, ex, ey);
                        cx = ex; cy = ey;
                        continue;
                    }
                    default:
                        continue;
                }
            }

            // Set only after all argument groups in the token are processed, so the S and T
            // reflection checks see the previous token's command.
            lastCommand = upper;
        }
        Flush();
        return result;
    }

    /// <summary>
    /// Samples the cubic Bernstein form at t = 1/16 through 1. The start point at t = 0 is omitted
    /// because it is already the current point.
    /// </summary>
    private static void AddCubic(List<Point2D> into, double x0, double y0, double x1, double y1, double x2, double y2, double x3, double y3)
    {
        for (int i = 1; i <= CurveSegments; i++)
        {
            double t = (double)i / CurveSegments, u = 1 - t;
            into.Add(new Point2D(
                u * u * u * x0 + 3 * u * u * t * x1 + 3 * u * t * t * x2 + t * t * t * x3,
                u * u * u * y0 + 3 * u * u * t * y1 + 3 * u * t * t * y2 + t * t * t * y3));
        }
    }

    private static void AddQuadratic(List<Point2D> into, double x0, double y0, double cx, double cy, double x1, double y1)
    {
        for (int i = 1; i <= CurveSegments; i++)
        {
            double t = (double)i / CurveSegments, u = 1 - t;
            into.Add(new Point2D(u * u * x0 + 2 * u * t * cx + t * t * x1, u * u * y0 + 2 * u * t * cy + t * t * y1));
        }
    }

    /// <summary>Endpoint → center parameterisation (SVG 1.1 implementation notes, F.6.5).</summary>
    private static void AddEllipticalArc(List<Point2D> into, double x0, double y0, double rx, double ry,
        double rotationDeg, bool largeArc, bool sweep, double x1, double y1)
    {
        // Zero radii or coincident endpoints fall back to a single point at the endpoint, that is,
        // a straight segment or nothing.
        if (rx <= 0 || ry <= 0 || (Math.Abs(x1 - x0) < 1e-12 && Math.Abs(y1 - y0) < 1e-12))
        { into.Add(new Point2D(x1, y1)); return; }

        double psi = rotationDeg * Math.PI / 180.0;
        double cosPsi = Math.Cos(psi), sinPsi = Math.Sin(psi);
        double dx2 = (x0 - x1) / 2, dy2 = (y0 - y1) / 2;
        double x1p = cosPsi * dx2 + sinPsi * dy2, y1p = -sinPsi * dx2 + cosPsi * dy2;
        double lambda = (x1p * x1p) / (rx * rx) + (y1p * y1p) / (ry * ry);
        // Radii too small to span the endpoints are scaled up until they just fit. For example,
        // from (0,0) to (10,0) with radius 2: x1p = -5, lambda = 6.25, the scale is 2.5, the
        // radius becomes 5, coef becomes 0, and the center lands at the midpoint (5,0).
        if (lambda > 1) { double s = Math.Sqrt(lambda); rx *= s; ry *= s; }

        double num = rx * rx * y1p * y1p + ry * ry * x1p * x1p;
        // Clamping at zero keeps rounding from producing a negative value under the square root
        // once the radii have been scaled to fit exactly.
        double coef = Math.Sqrt(Math.Max(0, (rx * rx * ry * ry - num) / num));
        if (largeArc == sweep) coef = -coef;
        double cxp = coef * rx * y1p / ry, cyp = -coef * ry * x1p / rx;
        double cxp2 = cosPsi * cxp - sinPsi * cyp + (x0 + x1) / 2;
        double cyp2 = sinPsi * cxp + cosPsi * cyp + (y0 + y1) / 2;

        double Angle(double ux, double uy) => Math.Atan2(uy, ux);
        double theta1 = Angle((x1p - cxp) / rx, (y1p - cyp) / ry);
        double delta = Angle((-x1p - cxp) / rx, (-y1p - cyp) / ry) - theta1;
        // The sweep flag fixes the direction. delta is shifted by a full turn so that it is
        // negative when sweep is clear and positive when it is set.
        if (!sweep && delta > 0) delta -= 2 * Math.PI;
        else if (sweep && delta < 0) delta += 2 * Math.PI;

        // A half-turn arc gives ceil(0.5 * 32) = 16 steps. The points start at i = 1 because the
        // arc's start is already the current point.
        int steps = Math.Max(4, (int)Math.Ceiling(Math.Abs(delta) / (2 * Math.PI) * CurveSegments * 2));
        for (int i = 1; i <= steps; i++)
        {
            double theta = theta1 + delta * i / steps;
            double px = rx * Math.Cos(theta), py = ry * Math.Sin(theta);
            into.Add(new Point2D(cosPsi * px - sinPsi * py + cxp2, sinPsi * px + cosPsi * py + cyp2));
        }
    }

    // ---- transforms -----------------------------------------------------------------------------

    /// <summary>Affine 2D transform: p' = (A*x + C*y + E, B*x + D*y + F).</summary>
    private readonly record struct Matrix(double A, double B, double C, double D, double E, double F)
    {
        public static Matrix Identity => new(1, 0, 0, 1, 0, 0);

        /// <summary>
        /// Matrix entries follow SVG's matrix(a b c d e f) order, so parsed matrix() values load
        /// directly.
        /// </summary>
        public Point2D Apply(Point2D p) => new(A * p.X + C * p.Y + E, B * p.X + D * p.Y + F);

        /// <summary>Matrix product (apply <paramref name="inner"/> first, then this).</summary>
        public Matrix Times(Matrix inner) => new(
            A * inner.A + C * inner.B,
            B * inner.A + D * inner.B,
            A * inner.C + C * inner.D,
            B * inner.C + D * inner.D,
            A * inner.E + C * inner.F + E,
            B * inner.E + D * inner.F + F);
    }

    private static Matrix ParseTransform(string text)
    {
        var result = Matrix.Identity;
        // Transforms combine from left to right, each one applied inside the previous, so the
        // first listed is applied last. For example, "translate(10,0) scale(2)" maps (1,0) to
        // (12,0). Names not listed here are not matched.
        foreach (Match m in Regex.Matches(text, @"(matrix|translate|scale|rotate)\s*\(([^)]*)\)", RegexOptions.IgnoreCase))
        {
            var v = Numbers(m.Groups[2].Value);
            Matrix part;
            switch (m.Groups[1].Value.ToLowerInvariant())
            {
                case "matrix" when v.Count >= 6:
                    part = new Matrix(v[0], v[1], v[2], v[3], v[4], v[5]);
                    break;
                case "translate" when v.Count >= 1:
                    part = new Matrix(1, 0, 0, 1, v[0], v.Count > 1 ? v[1] : 0);
                    break;
                case "scale" when v.Count >= 1:
                    part = new Matrix(v[0], 0, 0, v.Count > 1 ? v[1] : v[0], 0, 0);
                    break;
                case "rotate" when v.Count >= 1:
                    part = Rotation(v);
                    break;
                // A function with too few arguments contributes the identity, leaving the other
                // functions unchanged.
                default:
                    part = Matrix.Identity;
                    break;
            }
            result = result.Times(part);
        }
        return result;
    }

    private static Matrix Rotation(List<double> v)
    {
        // The angle is in degrees. With exactly two values, the second is ignored and the rotation
        // is about the origin.
        double a = v[0] * Math.PI / 180, cos = Math.Cos(a), sin = Math.Sin(a);
        var rotate = new Matrix(cos, sin, -sin, cos, 0, 0);
        if (v.Count < 3) return rotate;
        // rotate(a, cx, cy) = translate(cx,cy) · rotate(a) · translate(-cx,-cy)
        var toOrigin = new Matrix(1, 0, 0, 1, v[1], v[2]);
        var fromOrigin = new Matrix(1, 0, 0, 1, -v[1], -v[2]);
        return toOrigin.Times(rotate).Times(fromOrigin);
    }
}
