using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace GalveTec.Core.ElementProperties;

/// <summary>
/// Eleman özellik okuyucuların sözlüğü: İngilizce yerleşik parametre/grup/metin
/// adı → Türkçe. Sözlükte olmayan değer özgün adıyla kalır. Dosya formatı:
/// { "parameters": {yerleşik ad → "Ad"}, "groups": {grup-id → "Grup"},
///   "texts": {İngilizce metin → "Ad"} }
/// </summary>
public sealed class ParameterDictionary
{
    /// <summary>
    /// Every lookup on this instance finds nothing, so each name comes back unchanged.
    /// </summary>
    public static ParameterDictionary Empty { get; } = new(
        new(), new(), new());

    private readonly Dictionary<string, string> _parameters;
    private readonly Dictionary<string, string> _groups;
    private readonly Dictionary<string, string> _texts;

    private ParameterDictionary(
        Dictionary<string, string> parameters,
        Dictionary<string, string> groups,
        Dictionary<string, string> texts)
    {
        _parameters = parameters;
        _groups = groups;
        _texts = texts;
    }

    /// <summary>
    /// This is the total number of entries over all three sections. It is used to tell whether a
    /// loaded file added anything.
    /// </summary>
    public int Count => _parameters.Count + _groups.Count + _texts.Count;

    public static ParameterDictionary Load(string path)
        => Parse(File.ReadAllText(path));

    public static ParameterDictionary Parse(string json)
    {
        // The file may hold comments and trailing commas, so hand-edited dictionaries still parse.
        using var document = JsonDocument.Parse(json, new JsonDocumentOptions
        {
            AllowTrailingCommas = true,
            CommentHandling = JsonCommentHandling.Skip,
        });
        // Each section stores its keys in the same form that its lookup method produces. Parameter
        // keys match exactly, group ids ignore case and drop the version suffix, and text keys
        // have their whitespace collapsed.
        return new ParameterDictionary(
            ReadSection(document.RootElement, "parameters", StringComparer.Ordinal, key => key),
            ReadSection(document.RootElement, "groups", StringComparer.OrdinalIgnoreCase, NormalizeGroupId),
            ReadSection(document.RootElement, "texts", StringComparer.Ordinal, Normalize));
    }

    /// <summary>
    /// Parametre/tip adı: önce yerleşik ad anahtarı, yoksa özgün metin anahtarı.
    /// Hiçbiri yoksa özgün ad korunur.
    /// </summary>
    public string Name(string? builtInName, string? original)
        => (builtInName is not null && _parameters.TryGetValue(builtInName, out var byBuiltIn)
                ? byBuiltIn : null)
            ?? Text(original);

    /// <summary>Grup adı: tip yolundaki sürüm son eki kararlı id'den atılır.</summary>
    public string Group(string? groupTypeId, string? original)
        => (groupTypeId is not null && _groups.TryGetValue(NormalizeGroupId(groupTypeId), out var byGroup)
                ? byGroup : null)
            ?? Text(original);

    /// <summary>Serbest metin (grup içi parametre adı vb.): boşluk normalize edilir.</summary>
    public string Text(string? original)
        => string.IsNullOrWhiteSpace(original) ? original!
            : _texts.TryGetValue(Normalize(original), out var byText) ? byText : original!;

    /// <summary>
    /// Denetim için: bu parametre/metin sözlükte biliniyor mu? (Bilinmeyen
    /// değer sessizce özgün adıyla kalır; denetim bunu raporlar.)
    /// </summary>
    public bool Knows(string? builtInName, string? original)
        => (builtInName is not null && _parameters.ContainsKey(builtInName))
            || (original is not null && _texts.ContainsKey(Normalize(original)));

    /// <summary>Grup id'sinin sonundaki sürüm ekini atar: "...-6.2.0" → "...".</summary>
    public static string NormalizeGroupId(string id) => VersionSuffix.Replace(id.Trim(), "");

    /// <summary>
    /// Metin normalize: baş/son boşluklar atılır, iç boşluk tekrarı → tek boşluk.
    /// </summary>
    private static string Normalize(string text)
        => string.Join(' ', text.Split(null as char[],
            StringSplitOptions.RemoveEmptyEntries));

    /// <summary>
    /// A missing section yields an empty map. A null or empty value is skipped so that the original
    /// name is kept. A later duplicate key, including one that only becomes a duplicate after
    /// normalizing, overwrites the earlier one.
    /// </summary>
    private static Dictionary<string, string> ReadSection(
        JsonElement root, string name, StringComparer comparer,
        Func<string, string> key)
    {
        var map = new Dictionary<string, string>(comparer);
        if (!root.TryGetProperty(name, out var section)) return map;
        foreach (var entry in section.EnumerateObject())
        {
            // GetString throws if the value is not a JSON string.
            var value = entry.Value.GetString();
            if (!string.IsNullOrEmpty(value)) map[key(entry.Name)] = value;
        }
        return map;
    }

    // Grup id'si "ad-x.y.z" biçiminde sürüm eki taşıyabilir; ek atılınca kalan
    // kısım grubun kararlı kimliğidir.
    private static readonly Regex VersionSuffix = new(@"-\d+\.\d+\.\d+$", RegexOptions.Compiled);
}
