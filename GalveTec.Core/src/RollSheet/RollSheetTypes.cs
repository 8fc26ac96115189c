namespace GalveTec.Core.RollSheet
{
    public enum DrawingGroup
    {
        SitePlan,
        FloorPlan,
        Section,
        Elevation,
        Detail,
        Calculation,
        Other,
    }

    public enum RollPageKind
    {
        Cover,
        Drawings,
    }

    public enum RollSheetError
    {
        None,
        NoItems,
        InvalidSettings,
    }

    /// <summary>Roll widths in millimetres; Auto picks the narrowest standard width that fits.</summary>
    public enum RollWidth
    {
        Auto = 0,
        Mm300 = 300,
        Mm450 = 450,
        Mm600 = 600,
        Mm750 = 750,
        Mm900 = 900,
        Mm1100 = 1100,
    }

    /// <summary>ByGroup sorts the drawings by group; Manual keeps the given order.</summary>
    public enum RollOrderMode
    {
        ByGroup,
        Manual,
    }

    /// <summary>PerGroup puts the columns of one group on one page; PerColumn gives each column a page.</summary>
    public enum RollPageMode
    {
        PerGroup,
        PerColumn,
    }

    public enum RollVerticalAlign
    {
        Center,
        Top,
        Bottom,
    }

    /// <summary>Where the title block strip sits on a page; Right is the default.</summary>
    public enum TitleBlockPlacement
    {
        Right,
        Left,
        Bottom,
    }

    public enum TemplateAlign
    {
        Left,
        Center,
        Right,
    }
}
