using System.Collections.Generic;
using GalveTec.Contracts.Geometry;

namespace GalveTec.Core.RollSheet
{
    /// <summary>One polyline of an SVG path, vertices in SVG user units (Y-down).</summary>
    public sealed record SvgPolyline(IReadOnlyList<Point2D> Points);
}
