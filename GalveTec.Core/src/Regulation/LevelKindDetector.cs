namespace GalveTec.Core.Regulation;

/// <summary>
/// The level's kind, from its name (basement, ground and roof keywords in Turkish and English)
/// and, failing that, from its elevation.
/// </summary>
public static class LevelKindDetector
{
    /// <summary>Names containing these mean the basement.</summary>
    private static readonly string[] Basement = { "BODRUM", "BASEMENT" };

    /// <summary>Names containing these mean the ground level.</summary>
    private static readonly string[] Ground = { "ZEMİN", "ZEMIN", "GİRİŞ KATI", "GIRIS KATI", "GROUND" };

    /// <summary>Names containing these mean the roof.</summary>
    private static readonly string[] Roof = { "ÇATI", "CATI", "ROOF" };

    /// <summary>
    /// The kind: the name decides first (roof, then basement, then ground), then the elevation
    /// (below −0.3 m the basement, within ±0.3 m of zero the ground level), else normal.
    /// </summary>
    public static LevelKind Detect(string name, double elevationMm)
    {
        // The roof is checked first, so a name holding both a roof keyword and another keyword
        // counts as roof; basement then wins over ground.
        if (Matches(name, Roof)) return LevelKind.Roof;
        if (Matches(name, Basement)) return LevelKind.Basement;
        if (Matches(name, Ground)) return LevelKind.Ground;

        // Elevations are in millimetres: −450 is basement, −300 through 300 is ground, 301 is
        // normal. The exact value −300 counts as ground, not basement.
        if (elevationMm < -300) return LevelKind.Basement;
        return Math.Abs(elevationMm) <= 300 ? LevelKind.Ground : LevelKind.Normal;
    }

    /// <summary>Whether the name contains any of the keywords.</summary>
    private static bool Matches(string name, string[] keywords)
    {
        // Null or blank names never match, so such a level is sorted by elevation alone.
        return !string.IsNullOrWhiteSpace(name) && keywords.Any(k => RoomClassifier.Contains(name, k));
    }
}
