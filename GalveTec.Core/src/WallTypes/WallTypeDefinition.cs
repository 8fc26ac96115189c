using System.Globalization;
using GalveTec.Core.Materials;

namespace GalveTec.Core.WallTypes;

public enum WallLayerRole
{
    Finish,
    Core,
}

public enum WallUse
{
    Interior,
    Exterior,
    ShearWall,
    BasementRetaining,
}

/// <summary>One layer of a wall type, thickness in millimetres.</summary>
public sealed record WallLayerDefinition(MaterialDefinition Material, double ThicknessMm, WallLayerRole Role);

/// <summary>A layered wall type, layers from the exterior side to the interior side.</summary>
public sealed record WallTypeDefinition(
    string Group,
    string Name,
    IReadOnlyList<WallLayerDefinition> Layers,
    WallUse Use,
    bool Structural = false,
    string? Construction = null)
{
    public double CoreThicknessMm => Layers.Where(l => l.Role == WallLayerRole.Core).Sum(l => l.ThicknessMm);

    public double TotalThicknessMm => Layers.Sum(l => l.ThicknessMm);

    /// <summary>The layers in order with their thickness in cm, core layers starred, e.g.
    /// "Sıva Kireç-Çimento 3 + *Kagir Tuğla Yatay Delikli 10 + Sıva Kireç-Çimento 3".</summary>
    public string LayerSummary => string.Join(" + ", Layers.Select(l =>
        (l.Role == WallLayerRole.Core ? "*" : "")
        + (l.Material.Name.StartsWith("WF_", StringComparison.Ordinal) ? l.Material.Name.Substring(3) : l.Material.Name)
        + " " + Cm(l.ThicknessMm)));

    /// <summary>Millimetres as centimetres with at most one decimal, e.g. 135 → "13.5".</summary>
    public static string Cm(double mm) => (mm / 10).ToString("0.#", CultureInfo.InvariantCulture);
}
