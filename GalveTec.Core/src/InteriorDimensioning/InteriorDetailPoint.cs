namespace GalveTec.Core.InteriorDimensioning
{
    // Where a detail point lands on a wall.
    public sealed record InteriorDetailPoint(string Key, string WallKey, double PositionMm, DetailPointKind Kind);

    // A reading of a wall face. PointKey is optional and stays null when no point is assigned.
    public sealed record FaceHit(string WallKey, bool IsHighFace, double PositionMm, string PointKey = null);
}
