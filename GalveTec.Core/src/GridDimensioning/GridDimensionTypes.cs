namespace GalveTec.Core.GridDimensioning;

/// <summary>Which grid groups are dimensioned; Both takes vertical and horizontal grids.</summary>
public enum DimensionGroupFilter
{
    Both,
    Vertical,
    Horizontal,
}

/// <summary>Which side of a grid group the rows are placed on: the low side (bottom or left),
/// the high side (top or right), or both.</summary>
public enum DimensionSide
{
    LowSide,
    HighSide,
    BothSides,
}

public enum GridDimensionError
{
    None,
    InvalidOffset,
    NoGrids,
}

/// <summary>Where doors and windows are dimensioned on the opening row.</summary>
public enum OpeningReferenceKind
{
    JambLines,
    None,
}

/// <summary>Which wall face the detail row measures to.</summary>
public enum WallReferenceKind
{
    Core,
    Finish,
    Interior,
    Centerline,
}

/// <summary>What the overall dimension spans: the outermost grids or the building envelope.</summary>
public enum TotalReferenceKind
{
    Grids,
    Building,
}
