namespace GalveTec.Core.Regulation;

/// <summary>A category a drawn view can show: its key with its Turkish and English labels.</summary>
public sealed record CalculationViewCategory(string Key, string LabelTr, string LabelEn);

/// <summary>
/// What the view settings are for — each drawn view has its own settings with its own initial defaults.
/// Emsal is a small general plan: rooms, room tags and dimensions are shown.
/// </summary>
public enum CalculationViewPurpose
{
    Units,
    Emsal,
    ThirtyPercent
}

/// <summary>
/// One drawn view's style: scale, detail level and wall halftone, plus the set of visible categories.
/// </summary>
public sealed class CalculationViewStyle
{
    /// <summary>
    /// The initial scale, one of the presets in Scales.
    /// </summary>
    public int Scale { get; set; } = 100;

    /// <summary>
    /// Left at the enum's default value, since no initialiser is given.
    /// </summary>
    public CalculationViewDetail Detail { get; set; }

    public bool HalftoneWalls { get; set; } = true;

    /// <summary>Keys of the categories drawn in the view.</summary>
    public List<string> Visible { get; set; } = new();

    /// <summary>Copy sharing no list with the original.</summary>
    public CalculationViewStyle Clone()
    {
        // Visible is copied into a new list; the other members are values, so nothing the clone
        // holds is shared with this style.
        return new CalculationViewStyle
        {
            Scale = Scale,
            Detail = Detail,
            HalftoneWalls = HalftoneWalls,
            Visible = Visible.ToList()
        };
    }
}

/// <summary>One style per drawn view.</summary>
public sealed class CalculationViewSettings
{
    /// <summary>The scale presets offered for the drawn views.</summary>
    public static readonly int[] Scales = { 50, 100, 200 };

    /// <summary>
    /// The categories a drawn view can show, with their Turkish and English names.
    /// </summary>
    public static IReadOnlyList<CalculationViewCategory> Categories { get; } =
    [
        new CalculationViewCategory("walls", "Duvarlar", "Walls"),
        new CalculationViewCategory("doors", "Kapılar", "Doors"),
        new CalculationViewCategory("windows", "Pencereler", "Windows"),
        new CalculationViewCategory("stairs", "Merdivenler", "Stairs"),
        new CalculationViewCategory("railings", "Korkuluklar", "Railings"),
        new CalculationViewCategory("columns", "Kolonlar", "Columns"),
        new CalculationViewCategory("structural_columns", "Taşıyıcı kolonlar", "Structural columns"),
        new CalculationViewCategory("floors", "Döşemeler", "Floors"),
        new CalculationViewCategory("grids", "Akslar", "Grids"),
        new CalculationViewCategory("rooms", "Mahaller", "Rooms"),
        new CalculationViewCategory("room_tags", "Mahal etiketleri", "Room tags"),
        new CalculationViewCategory("furniture", "Mobilya", "Furniture"),
        new CalculationViewCategory("plumbing", "Tesisat armatürleri", "Plumbing fixtures"),
        new CalculationViewCategory("dimensions", "Ölçüler", "Dimensions"),
        new CalculationViewCategory("spot_elevations", "Kotlar", "Spot elevations"),
        new CalculationViewCategory("sections", "Kesit işaretleri", "Section marks"),
        new CalculationViewCategory("elevations", "Görünüş işaretleri", "Elevation marks")
    ];

    /// <summary>Initial defaults: Units shows walls and grids, the others rooms, room tags and dimensions.</summary>
    public static CalculationViewStyle Defaults(CalculationViewPurpose purpose)
    {
        // Each call builds a fresh style and a fresh list, so the three properties never share one
        // Visible list and editing one view leaves the others alone.
        return purpose == CalculationViewPurpose.Units
            ? new CalculationViewStyle { Visible = new List<string> { "walls", "grids" } }
            : new CalculationViewStyle
            {
                Visible = new List<string> { "rooms", "room_tags", "dimensions" }
            };
    }

    /// <summary>Floor area ratio (Turkish: emsal) view.</summary>
    public CalculationViewStyle Emsal { get; set; } = Defaults(CalculationViewPurpose.Emsal);

    /// <summary>30% areas view.</summary>
    public CalculationViewStyle ThirtyPercent { get; set; } = Defaults(CalculationViewPurpose.ThirtyPercent);

    /// <summary>Independent units view.</summary>
    public CalculationViewStyle Units { get; set; } = Defaults(CalculationViewPurpose.Units);

    /// <summary>
    /// Any purpose other than Emsal or ThirtyPercent, including a value outside the enum, falls
    /// through to Units.
    /// </summary>
    public CalculationViewStyle For(CalculationViewPurpose purpose)
    {
        return purpose switch
        {
            CalculationViewPurpose.Emsal => Emsal,
            CalculationViewPurpose.ThirtyPercent => ThirtyPercent,
            _ => Units
        };
    }

    /// <summary>
    /// The style is stored as given, not cloned, so later changes to it show up in these settings;
    /// pass a Clone to keep them apart.
    /// </summary>
    public void Set(CalculationViewPurpose purpose, CalculationViewStyle style)
    {
        switch (purpose)
        {
            case CalculationViewPurpose.Emsal:
                Emsal = style;
                break;
            case CalculationViewPurpose.ThirtyPercent:
                ThirtyPercent = style;
                break;
            // As in For, an unknown purpose lands on Units, so For and Set always agree on the
            // view.
            default:
                Units = style;
                break;
        }
    }
}
