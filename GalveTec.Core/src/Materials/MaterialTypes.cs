namespace GalveTec.Core.Materials;

/// <summary>How a material is drawn where it is cut.</summary>
public enum CutFill
{
    None,
    SolidFill,
    Hatch,
}

public enum StructuralKind
{
    Concrete,
    Metal,
}
