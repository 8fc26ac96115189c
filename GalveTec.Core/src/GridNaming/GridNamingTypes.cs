namespace GalveTec.Core.GridNaming;

public enum GridOrientation
{
    Vertical,
    Horizontal,
}

/// <summary>The grid group a naming run renames.</summary>
public enum GridGroup
{
    Vertical,
    Horizontal,
}

/// <summary>Sort direction along the grid coordinate: ascending or descending.</summary>
public enum SortDirection
{
    LeftToRight,
    RightToLeft,
}

public enum GridNamingError
{
    None,
    NoTargetGrids,
    InvalidStartValue,
}
