/*
 * Builds five fixed hatch patterns through P, so every pattern name carries the same "WF_Döşeme "
 * prefix. They are exposed as single properties, as an ordered list, and through PatternFor, which
 * maps a FinishHatch value to the same shared instances.
 */
namespace GalveTec.Core.RoomFinishes;

using System.Collections.Generic;
using GalveTec.Core.Materials;

/// <summary>The five built-in surface hatches. Nothing here names a Revit class;
/// the running project turns these into patterns of its own.</summary>
public static class FinishHatches
{
    /// <summary>
    /// The name is the prefix plus the given word, so "Çizgi" becomes "WF_Döşeme Çizgi".
    /// </summary>
    private static HatchPattern P(string name, params HatchLine[] lines) => new("WF_Döşeme " + name, lines);

    public static HatchPattern Lines { get; } = P("Çizgi",
        new HatchLine(0, 3, 0, new[] { 6.0, 1.0 }, 3));

    public static HatchPattern CrossLines { get; } = P("Çapraz",
        new HatchLine(45, 5, 0, System.Array.Empty<double>(), 0),
        new HatchLine(135, 5, 0, System.Array.Empty<double>(), 0));

    public static HatchPattern Grid { get; } = P("Kare",
        new HatchLine(0, 4, 0, System.Array.Empty<double>(), 0),
        new HatchLine(90, 4, 0, System.Array.Empty<double>(), 0));

    public static HatchPattern Dots { get; } = P("Nokta",
        new HatchLine(0, 2.5, 0, new[] { 0.15, 2.35 }, 1.25));

    public static HatchPattern Woven { get; } = P("Dokuma",
        new HatchLine(0, 1.2, 0, new[] { 0.6, 0.6 }, 0),
        new HatchLine(90, 1.2, 0, new[] { 0.6, 0.6 }, 0));

    /// <summary>
    /// Static initializers run in textual order, so this line must stay below the five properties
    /// it reads; placed above them, it would hold nulls.
    /// </summary>
    public static IReadOnlyList<HatchPattern> All { get; } = new[] { Lines, CrossLines, Grid, Dots, Woven };

    /// <summary>
    /// Any value outside the five cases, such as an out-of-range integer cast to FinishHatch, gives
    /// null, so callers must handle a missing pattern.
    /// </summary>
    public static HatchPattern? PatternFor(FinishHatch hatch) => hatch switch
    {
        FinishHatch.Lines => Lines,
        FinishHatch.CrossLines => CrossLines,
        FinishHatch.Grid => Grid,
        FinishHatch.Dots => Dots,
        FinishHatch.Woven => Woven,
        _ => null,
    };
}
