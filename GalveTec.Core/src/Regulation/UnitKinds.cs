namespace GalveTec.Core.Regulation;

/// <summary>Atanmış bağımsız bölümün niteliği.</summary>
public static class UnitKinds
{
    /// <summary>
    /// Keys are what gets stored; labels are the Turkish text shown in reports.
    /// </summary>
    private static readonly (string Key, string Label)[] Known =
    [
        ("mesken", "Mesken"), ("dukkan", "Dükkan"), ("ofis", "Ofis"), ("diger", "Diğer"),
    ];

    /// <summary>
    /// Any option without its own case maps to "diger".
    /// </summary>
    public static string KeyOf(UnitKindOption option) => option switch
    {
        UnitKindOption.Mesken => "mesken",
        UnitKindOption.Dukkan => "dukkan",
        UnitKindOption.Ofis => "ofis",
        _ => "diger",
    };

    /// <summary>niteliğin raporda gösterilen etiketi</summary>
    public static string LabelOf(UnitKindOption option) => LabelOf(KeyOf(option));

    /// <summary>anahtarın raporda gösterilen etiketi; tanınmayan anahtar kendisiyle döner</summary>
    public static string LabelOf(string key)
        => Known.FirstOrDefault(k => string.Equals(k.Key, key, StringComparison.OrdinalIgnoreCase)).Label ?? key;

    /// <summary>nitelik metninden anahtar; tanınmayan metin küçük harfle taşınır, boş değer null.</summary>
    public static string? KeyOf(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return null;
        var value = text.Trim();
        foreach (var (key, label) in Known)
            if (string.Equals(key, value, StringComparison.OrdinalIgnoreCase) || RoomClassifier.Contains(value, label) && value.Length == label.Length)
                return key;
        // Unknown kinds are kept as lowercase text rather than forced into "diger".
        return value.ToLowerInvariant();
    }
}
