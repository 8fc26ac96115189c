using System;
using System.Collections.Generic;
using GalveTec.Core.ProjectInfo;

namespace GalveTec.Core.RollSheet;

/// <summary>
/// The roll sheet's cover page, as a set of field values, read off the Project
/// Information settings. Empty values are left out.
/// </summary>
public static class ProjectCoverFields
{
    /// <summary>
    /// Turkish casing maps "i" to "İ", so upper-casing with this culture keeps district and owner
    /// names spelled the way they are written in Turkish.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Turkish =
        System.Globalization.CultureInfo.GetCultureInfo("tr-TR");

    public static IReadOnlyDictionary<string, string> FromProjectInfo(ProjectInfoSettings p)
    {
        var values = new Dictionary<string, string>();

        void Put(string key, string? value)
        {
            // Blank or whitespace-only values leave no key at all, and kept values are trimmed. A
            // caller has to test for the key, not for an empty string.
            if (!string.IsNullOrWhiteSpace(value)) values[key] = value!.Trim();
        }

        // A district that is blank gives an empty string here, so Put drops the authority field as
        // well.
        Put("PermitAuthority", PermitAuthority(p.Ilce));
        Put("Neighbourhood",   p.Mahalle);
        Put("SheetNo",         p.Pafta);
        Put("BlockNo",         p.Ada);
        Put("ParcelNo",        p.Parsel);
        Put("ZoningNo",        p.ImarDurumuNo);
        Put("ZoningDate",      p.ImarDurumuTarihi);
        Put("OwnerName",       OwnerName(p));
        Put("OwnerTaxOffice",  p.MalSahibiVergiDairesi);
        Put("OwnerTaxNo",      p.MalSahibiKimlikNo);
        Put("ContractorName",  p.Muteahhit);
        Put("ContractorTaxOffice", p.MuteahhitVergiDairesi);
        Put("ContractorTaxNo", p.MuteahhitKimlikNo);
        Put("ContractorRegistryNo", p.MuteahhitYambisNo);
        Put("StoreyCount",     p.KatAdedi);
        Put("ProjectName",     p.ProjeAdi);
        Put("ClientName",      p.MalSahibi);
        // Line breaks become spaces, so a multi-line address fits in a single cover field.
        Put("ProjectAddress",  p.Adres.ReplaceLineEndings(" "));
        Put("AuthorName",      p.Mimar);
        return values;
    }

    /// <summary>The district's municipality, in capitals.</summary>
    public static string PermitAuthority(string? district)
        => string.IsNullOrWhiteSpace(district)
            ? string.Empty
            : district.Trim().ToUpper(Turkish) + " BELEDİYESİ";

    /// <summary>The "and shareholders" suffix is added when there is more than one
    /// owner, and only then, so an owner already written "hiss." is not given a
    /// second one.</summary>
    public static string OwnerName(ProjectInfoSettings p)
    {
        if (string.IsNullOrWhiteSpace(p.MalSahibi)) return string.Empty;
        var name = p.MalSahibi.Trim();
        // The search ignores case under Turkish rules, so "HİSS" and "hiss" both count as already
        // marked.
        var alreadyShared = Turkish.CompareInfo
                                   .IndexOf(name, "hiss", System.Globalization.CompareOptions.IgnoreCase) >= 0;
        // The suffix is added only when there are two or more shareholders and the name carries no
        // such mark yet.
        return p.Hissedarlar.Count > 1 && !alreadyShared
            ? name + " VE HİSS."
            : name;
    }
}
