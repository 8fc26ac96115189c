namespace GalveTec.Contracts.Geometry;

/// <summary>
/// Immutable Revit-independent 2D point.
/// Keep it struct + init-only (no mutable state outside contract).
/// </summary>
public readonly record struct Point2D(double X, double Y)
{
    /// <summary>
    /// Redeclaring the positional properties with init accessors, each seeded from its parameter,
    /// keeps the generated constructor, deconstruction and value equality while allowing
    /// with-expressions to change one axis.
    /// </summary>
    public double X { get; init; } = X;
    public double Y { get; init; } = Y;
}

/// <summary>
/// Revit-independent line segment.
/// Methods deliberately return new readonly contracts (no in-place mutation by default).
/// </summary>
public readonly record struct Line2D(Point2D Start, Point2D End)
{
    // Side-effect free: returns new Point2D.
    public Point2D Midpoint => new((Start.X + End.X) / 2.0, (Start.Y + End.Y) / 2.0);
}
