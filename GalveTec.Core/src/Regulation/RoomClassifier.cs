using System.Globalization;

namespace GalveTec.Core.Regulation;

/// <summary>Bir mahalin alan sınıfını belirler: mahalin kendi sınıfı (Kind) > ada göre öneri (bölüm numarası varsa yalnız eş/balkon)
/// > bağımsız bölüm numarası (null) > bölüm dışı (ortak kullanım alanı).
/// Bu işlem mahal etiketine dokunmaz.</summary>
public static class RoomClassifier
{
    /// <summary>
    /// Turkish rules keep dotted and dotless i apart when ignoring case, so "ISIK" and "ışık" match
    /// as Turkish speakers expect.
    /// </summary>
    private static readonly CompareInfo Turkish = CultureInfo.GetCultureInfo("tr-TR").CompareInfo;

    public static AreaKind? Classify(RegulationRoom room, RegulationProfile profile)
    {
        // An explicit kind on the room wins even when its name suggests something else.
        if (profile.Kind(room.KindKey) is { } explicitKind)
            return explicitKind;
        var hasUnit = !string.IsNullOrWhiteSpace(room.UnitNo);
        var suggestion = Suggest(room.Name, profile);
        // A room inside a unit takes a name suggestion only if it is an annex or a balcony; other
        // suggestions are dropped so the unit decides.
        if (suggestion is not null && (!hasUnit || suggestion.IsUnitAnnex || suggestion.IsBalcony))
            return suggestion;
        // Bağımsız bölüm numarası olan mahalin sınıfı burada belirlenmez.
        if (hasUnit)
            return null;
        // Rooms with no unit number and no matching name fall back to the profile's common-area
        // kind.
        return profile.Kind(profile.DefaultCommonKind);
    }

    /// <summary>Adı profildeki adsız mahal adlarından biri ("Oda" vb.) olan mahaller.</summary>
    public static bool IsUnnamed(string roomName, RegulationProfile profile)
        => !string.IsNullOrWhiteSpace(roomName)
           && profile.UnnamedRoomNames.Any(name => string.Equals(name, roomName.Trim(), StringComparison.CurrentCultureIgnoreCase));

    /// <summary>Adına göre önerilen sınıf; uymuyorsa null. Sıra önemli: "balkon bahçe" "bahçe"den önce.</summary>
    public static AreaKind? Suggest(string? roomName, RegulationProfile profile)
    {
        if (string.IsNullOrWhiteSpace(roomName))
            return null;
        // First kind in profile order wins, so a longer keyword like "balkon bahçe" must sit
        // before "bahçe".
        return profile.Kinds.FirstOrDefault(kind => kind.Keywords.Any(keyword => Contains(roomName, keyword)));
    }

    /// <summary>Ad yatak odası sözcüklerinden birini içeriyor ve yatak odası olmayan sözcüklerin (banyo/tuvalet vb.) hiçbirini
    /// içermiyorsa true; adsız mahaller sayılmaz.</summary>
    public static bool IsBedroom(string? roomName, RegulationProfile profile)
    {
        if (string.IsNullOrWhiteSpace(roomName) || IsUnnamed(roomName, profile))
            return false;
        // Exclusions are checked first, so a name holding both a bedroom word and "banyo" is not a
        // bedroom.
        if (profile.NotBedroomKeywords.Any(k => Contains(roomName, k)))
            return false;
        return profile.BedroomKeywords.Any(k => Contains(roomName, k));
    }

    /// <summary>
    /// Bedrooms plus one living room, e.g. 3 gives "3+1".
    /// </summary>
    public static string RoomLabel(int bedrooms) => $"{bedrooms}+1";

    /// <summary>
    /// An empty keyword would match every text, so it is rejected up front.
    /// </summary>
    public static bool Contains(string? text, string keyword)
        => keyword.Length > 0 && Turkish.IndexOf(text!, keyword, CompareOptions.IgnoreCase) >= 0;
}
