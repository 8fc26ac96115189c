/*
 * Builds a fixed set of named hatch patterns, each made of one or more HatchLine entries, and
 * exposes them as static properties plus one ordered list. Every pattern goes through the shared
 * helper P, so all pattern names carry the same prefix. The patterns are created once, when the
 * class is first used, and the same instances are then shared by all callers.
 */
using System;
using System.Collections.Generic;

namespace GalveTec.Core.Materials;

public static class HatchPatterns
{
    /// <summary>
    /// Puts "WF_" in front of the given name, so Brick's pattern is named "WF_Tuğla". The params
    /// array lets each pattern pass any number of lines.
    /// </summary>
    private static HatchPattern P(string name, params HatchLine[] lines) =>
        new HatchPattern("WF_" + name, lines);

    public static HatchPattern ReinforcedConcrete { get; } = P("Betonarme",
        new HatchLine(45, 2.0, 0, Array.Empty<double>(), 0),
        new HatchLine(45, 2.0, 1, new[] { 0.8, 0.4 }, 0));

    public static HatchPattern LeanConcrete { get; } = P("Grobeton",
        new HatchLine(45, 1.5, 0, new[] { 0.8, 0.4 }, 0));

    public static HatchPattern Brick { get; } = P("Tuğla",
        new HatchLine(45, 1.5, 0, Array.Empty<double>(), 0));

    public static HatchPattern AeratedConcrete { get; } = P("Gazbeton",
        new HatchLine(45, 3.0, 0, Array.Empty<double>(), 0),
        new HatchLine(135, 3.0, 0, Array.Empty<double>(), 0));

    public static HatchPattern Pumice { get; } = P("Bims",
        new HatchLine(0, 1.5, 0, new[] { 0.15, 1.35 }, 0.75));

    public static HatchPattern ConcreteBlock { get; } = P("Briket",
        new HatchLine(45, 2.5, 0, new[] { 1.5, 0.8 }, 0),
        new HatchLine(135, 2.5, 0, new[] { 1.5, 0.8 }, 0));

    public static HatchPattern Stone { get; } = P("Taş",
        new HatchLine(30, 4.0, 0, new[] { 3.0, 1.5 }, 0),
        new HatchLine(150, 4.0, 1, new[] { 2.0, 2.5 }, 0));

    public static HatchPattern BoardInsulation { get; } = P("Yalıtım Levha",
        new HatchLine(0, 2.0, 0, Array.Empty<double>(), 0),
        new HatchLine(90, 2.0, 0, Array.Empty<double>(), 0));

    public static HatchPattern WoolInsulation { get; } = P("Yalıtım Yün",
        new HatchLine(45, 2.0, 0, new[] { 1.0, 1.0 }, 0),
        new HatchLine(135, 2.0, 0, new[] { 1.0, 1.0 }, 0));

    public static HatchPattern Plaster { get; } = P("Sıva",
        new HatchLine(0, 0.8, 0, new[] { 0.1, 0.7 }, 0.4));

    public static HatchPattern Timber { get; } = P("Ahşap",
        new HatchLine(0, 1.5, 0, new[] { 4.0, 1.0, 1.0, 1.0 }, 2.0));

    public static HatchPattern Earth { get; } = P("Toprak",
        new HatchLine(45, 3.0, 0, new[] { 2.0, 1.0 }, 0),
        new HatchLine(135, 3.0, 0, new[] { 0.6, 2.4 }, 0));

    public static HatchPattern Gravel { get; } = P("Blokaj",
        new HatchLine(0, 2.5, 0, new[] { 0.3, 2.2 }, 1.25),
        new HatchLine(45, 5.0, 0, new[] { 1.0, 4.0 }, 0));

    /// <summary>
    /// Static auto-property initializers run in source order, so this list must stay below the
    /// thirteen patterns it references. If it were moved above them, its entries would be null. Its
    /// order follows the declaration order.
    /// </summary>
    public static IReadOnlyList<HatchPattern> All { get; } = new[]
    {
        ReinforcedConcrete, LeanConcrete, Brick, AeratedConcrete, Pumice, ConcreteBlock,
        Stone, BoardInsulation, WoolInsulation, Plaster, Timber, Earth, Gravel,
    };
}
