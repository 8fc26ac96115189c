namespace GalveTec.Core.OpeningMarks;

/// <summary>Which openings get marks.</summary>
public enum OpeningCategoryFilter
{
    Both,
    Doors,
    Windows,
}

/// <summary>One opening type as read from the drawing; sizes are null when not readable.</summary>
public sealed record OpeningTypeInput(
    string Key,
    string TypeName,
    string CurrentMark,
    double? WidthMm,
    double? HeightMm);
