/*
 * Immutable records describing a roll-sheet layout: items to place, rectangles, placed drawings,
 * pages grouped into rolls, and per-width summaries of a roll option.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using GalveTec.Contracts.Geometry;

namespace GalveTec.Core.RollSheet;

public sealed record RollItem(
    string Key,
    string Name,
    double Width,
    double Height,
    DrawingGroup Group,
    double SortValue = 0.0,
    int ManualOrder = 0);

public readonly record struct Rect2D(double X, double Y, double Width, double Height)
{
    /// <summary>
    /// Derived edges and the center are left out of JSON, so only X, Y, Width and Height are
    /// serialized.
    /// </summary>
    [JsonIgnore]
    public double Right => X + Width;

    [JsonIgnore]
    public double Top => Y + Height;

    [JsonIgnore]
    public Point2D Center => new(X + (Width / 2.0), Y + (Height / 2.0));

    /// <summary>
    /// Shrinks each side by amount, e.g. (0, 0, 100, 50).Inset(5) gives (5, 5, 90, 40).
    /// </summary>
    public Rect2D Inset(double amount)
    {
        return new Rect2D(X + amount, Y + amount, Width - (2.0 * amount), Height - (2.0 * amount));
    }
}

public sealed record DrawingPlacement(
    string Key,
    Rect2D Bounds);

public sealed record RollPage(
    int Number,
    RollPageKind Kind,
    Rect2D Bounds,
    Rect2D Frame,
    Rect2D? TitleBlock,
    DrawingGroup? Group,
    IReadOnlyList<DrawingPlacement> Drawings);

public sealed record Roll(
    int Number,
    double Length,
    IReadOnlyList<RollPage> Pages);

public sealed record RollWidthOption(
    int RollWidthMm,
    bool FitsAll,
    double TotalLength,
    int RollCount);
