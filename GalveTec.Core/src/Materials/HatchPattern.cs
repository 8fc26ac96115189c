using System.Collections.Generic;

namespace GalveTec.Core.Materials;

/// <summary>
/// One hatch family line: a set of parallel lines at one angle, repeating every
/// spacing.
/// </summary>
/// <param name="AngleDegrees">Line direction.</param>
/// <param name="SpacingMm">Gap between parallel lines (millimetres).</param>
/// <param name="OffsetMm">Offset of the family (millimetres).</param>
/// <param name="DashesMm">Empty = continuous line; otherwise an on/off pattern along the line.</param>
/// <param name="ShiftMm">Shift between successive lines (millimetres).</param>
public sealed record HatchLine(
    double AngleDegrees,
    double SpacingMm,
    double OffsetMm,
    IReadOnlyList<double> DashesMm,
    double ShiftMm = 0);

/// <summary>
/// A named, tile-able parallel-line hatch pattern.
/// </summary>
public sealed record HatchPattern(string Name, IReadOnlyList<HatchLine> Lines);
