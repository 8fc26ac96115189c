namespace GalveTec.Contracts.Localization;

/// <summary>
/// Tr/En metin çifti — statik UI metni iki sabit string olarak tutulur; <c>Get(language)</c> seçili dile
/// göre metni, <c>ToString()</c> Türkçe metni döner.
/// </summary>
public sealed record LocalizedText(string Tr, string En)
{
    /// <summary>
    /// Only Turkish selects the Turkish text; any other language value, including one added later, falls
    /// back to English.
    /// </summary>
    public string Get(AppLanguage language) => language == AppLanguage.Turkish ? Tr : En;

    /// <summary>
    /// Debug output and string interpolation show the Turkish text regardless of the selected
    /// language.
    /// </summary>
    public override string ToString() => Tr;
}
