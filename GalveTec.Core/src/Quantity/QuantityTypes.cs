namespace GalveTec.Core.Quantity;

public enum QuantityGrouping
{
    Level,
    Unit,
    Room,
    Type,
    Material,
}

/// <summary>Whether a recipe measures rooms or model elements.</summary>
public enum QuantitySource
{
    Room,
    Element,
}

public enum QuantityMeasure
{
    Count,
    Area,
    Length,
    Volume,
}

public enum RoomSurface
{
    Unspecified,
    Floor,
    Wall,
    Ceiling,
}

/// <summary>Door is the default (0).</summary>
public enum OpeningKind
{
    Door,
    Window,
}
