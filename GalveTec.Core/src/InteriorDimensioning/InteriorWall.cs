using System.Collections.Generic;
using GalveTec.Contracts.Geometry;

namespace GalveTec.Core.InteriorDimensioning
{
    // A wall centreline segment, with the positions of its two faces.
    public sealed record InteriorWall(string Key, WallAxis Axis,
        double FromMm, double ToMm, double FaceLowMm, double FaceHighMm);

    // A room with its location and boundary.
    public sealed record InteriorRoom(string Key, string Name, Point2D Location, IReadOnlyList<Point2D> Boundary);
}
