/*
 * Loads a JSON translation file for the Revit UI once and answers lookups against it: ribbon
 * buttons by id, labels and window titles by whitespace-normalized text, and dialog titles, dialog
 * texts and View Control Bar labels by exact, prefix, suffix or wildcard matches. Load reads each
 * top-level section into its own table, and the constructor derives normalized dialog-text indexes
 * from the raw table. The view-bar and suffix tables are set by Load's object initializer after
 * the constructor runs, so Empty keeps them empty. Every lookup returns null, or false, when
 * nothing matches, leaving the caller to keep the original text.
 */
using System.IO;
using System.Text.Json;

namespace GalveTec.Revit.UI.Ribbon.Translation;

/// <summary>Translation data for the Revit ribbon. `ids` maps a button id to its
/// label and tooltip:
///   text     - the button visible label
///   tip      - ToolTip
///   variants - labels keyed by the original label, for ids shared by several buttons
/// `texts` holds exact strings from the Revit UI that are not buttons and so are
/// not in `ids`: command tooltips, dialog titles and messages, and so on.</summary>
public sealed class RevitRibbonDictionary
{
    public sealed record Entry(string? Text, string? Tip, IReadOnlyDictionary<string, string>? Variants = null)
    {
        /// <summary>
        /// Variant keys were normalized in Load, so an original label that differs only in spacing
        /// or line breaks still picks its variant; otherwise, including for a null original, the
        /// plain Text is returned.
        /// </summary>
        public string? For(string? original) => original is not null
            && Variants is not null
            && Variants.TryGetValue(Normalize(original), out var variant) ? variant : Text;
    }

    /// <summary>
    /// A dictionary with every table empty, so every lookup on it misses.
    /// </summary>
    public static RevitRibbonDictionary Empty { get; } =
        new(new Dictionary<string, Entry>(), new Dictionary<string, string>(), new Dictionary<string, string>(), new Dictionary<string, string>(), new Dictionary<string, string>());

    private readonly Dictionary<string, Entry> _byId;
    private readonly Dictionary<string, string> _byText;
    private readonly Dictionary<string, string> _chrome;
    private readonly Dictionary<string, string> _dialogs;
    private readonly Dictionary<string, string> _dialogTexts;
    /// <summary>
    /// Built in the constructor from _dialogTexts with normalized keys; if two keys normalize
    /// alike, the later value wins.
    /// </summary>
    private readonly Dictionary<string, string> _dialogTextsByKey;
    /// <summary>
    /// Normalized translated dialog texts, used to recognize text that is already translated.
    /// </summary>
    private readonly HashSet<string> _dialogTranslations;

    private RevitRibbonDictionary(
        Dictionary<string, Entry> byId,
        Dictionary<string, string> byText,
        Dictionary<string, string> chrome,
        Dictionary<string, string> dialogs,
        Dictionary<string, string> dialogTexts)
    {
        _byId = byId;
        _byText = byText;
        _chrome = chrome;
        _dialogs = dialogs;
        _dialogTexts = dialogTexts;
        _dialogTextsByKey = new Dictionary<string, string>(dialogTexts.Count, StringComparer.Ordinal);
        _dialogTranslations = new HashSet<string>(dialogTexts.Count, StringComparer.Ordinal);
        foreach (var (key, value) in dialogTexts)
        {
            _dialogTextsByKey[Normalize(key)] = value;
            _dialogTranslations.Add(Normalize(value));
        }
    }

    public int IdCount => _byId.Count;
    /// <summary>
    /// Counts normalized keys, so texts that differ only by spacing count once.
    /// </summary>
    public int TextCount => _byText.Count;
    public int ChromeCount => _chrome.Count;
    public int DialogCount => _dialogs.Count;
    public int DialogTextCount => _dialogTexts.Count;

    public static RevitRibbonDictionary Load(string path)
    {
        using var stream = File.OpenRead(path);
        // Comments are skipped and trailing commas accepted; a malformed file makes Parse throw,
        // and a missing file makes OpenRead throw.
        using var document = JsonDocument.Parse(stream, new JsonDocumentOptions
        {
            CommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        });
        // Ids are matched ignoring case, so ids differing only by case overwrite each other and
        // the last one read wins.
        var byId = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);
        var byText = new Dictionary<string, string>(StringComparer.Ordinal);
        var root = document.RootElement;

        if (root.TryGetProperty("ids", out var ids))
        {
            foreach (var element in ids.EnumerateObject())
            {
                Dictionary<string, string>? variants = null;
                // An id whose value is not an object cannot carry variants; a value that is
                // neither a string nor an object makes TryGetProperty throw.
                if (element.Value.ValueKind == JsonValueKind.Object
                    && element.Value.TryGetProperty("variants", out var variantElement))
                {
                    variants = new Dictionary<string, string>(StringComparer.Ordinal);
                    foreach (var variant in variantElement.EnumerateObject())
                    {
                        // JSON null values are dropped; GetString throws on non-string values such
                        // as numbers.
                        if (variant.Value.GetString() is { } value)
                        {
                            variants[Normalize(variant.Name)] = value;
                        }
                    }
                }

                // A plain string value is shorthand for a label with no tooltip.
                byId[element.Name] = element.Value.ValueKind == JsonValueKind.String
                    ? new Entry(element.Value.GetString(), null)
                    : new Entry(
                        element.Value.TryGetProperty("text", out var text) ? text.GetString() : null,
                        element.Value.TryGetProperty("tip", out var tip) ? tip.GetString() : null,
                        variants);
            }
        }

        if (root.TryGetProperty("texts", out var texts))
        {
            foreach (var element in texts.EnumerateObject())
            {
                // Text labels may differ only by spacing;
                // lookups normalize the source as well.
                if (element.Value.GetString() is { } value)
                {
                    byText[Normalize(element.Name)] = value;
                }
            }
        }

        // The initializer can set the private view-bar and suffix fields because it runs inside
        // the class; they are not readonly for this reason.
        return new RevitRibbonDictionary(byId, byText, ReadExact(root, "chrome"), ReadExact(root, "dialogs"), ReadExact(root, "dialogTexts"))
        {
            _viewBar = ReadExact(root, "viewBar"),
            _viewBarPrefixes = ReadExact(root, "viewBarPrefixes"),
            _viewBarValues = ReadExact(root, "viewBarValues"),
            _dialogSuffixes = ReadExact(root, "dialogSuffixes")
        };
    }

    // ─── View Control Bar (dynamic) ───

    /// <summary>View Control Bar: exact label first, then a registered prefix
    /// followed by a value, which is translated when it is registered.</summary>
    public string? ViewBarText(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }
        // The exact lookup uses trimmed text, but the prefix test below uses the untrimmed text,
        // so leading spaces prevent any prefix match.
        if (_viewBar.TryGetValue(text.Trim(), out var exact))
        {
            return exact;
        }
        foreach (var (prefix, translatedPrefix) in _viewBarPrefixes)
        {
            // The first matching prefix in dictionary order wins, so overlapping prefixes depend
            // on that order.
            if (text.StartsWith(prefix, StringComparison.Ordinal))
            {
                var value = text[prefix.Length..].Trim();
                // The remainder is translated when registered and kept otherwise: prefix "Detail "
                // with text "Detail Fine" and no entry for "Fine" gives the translated prefix plus
                // "Fine".
                return translatedPrefix + (_viewBarValues.GetValueOrDefault(value) ?? value);
            }
        }
        return null;
    }

    private Dictionary<string, string> _viewBar = new();
    private Dictionary<string, string> _viewBarPrefixes = new();
    private Dictionary<string, string> _viewBarValues = new();
    private Dictionary<string, string> _dialogSuffixes = new();

    /// <summary>
    /// Reads one section as exact, case-sensitive string pairs; a missing section gives an empty
    /// table and null values are skipped.
    /// </summary>
    private static Dictionary<string, string> ReadExact(JsonElement root, string name)
    {
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        if (root.TryGetProperty(name, out var section))
        {
            foreach (var entry in section.EnumerateObject())
            {
                if (entry.Value.GetString() is { } value)
                {
                    result[entry.Name] = value;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Ids are not trimmed or normalized; with Load's table, case is ignored.
    /// </summary>
    public Entry? ById(string? id) =>
        string.IsNullOrEmpty(id) ? null : _byId.GetValueOrDefault(id);

    public string? ByText(string? text) =>
        string.IsNullOrWhiteSpace(text) ? null : _byText.GetValueOrDefault(Normalize(text));

    /// <summary>
    /// Chrome strings match only exactly, with no trimming.
    /// </summary>
    public string? Chrome(string? text) =>
        string.IsNullOrEmpty(text) ? null : _chrome.GetValueOrDefault(text);

    /// <summary>Exact title first; then a title that is already a translation;
    /// then a wildcard title registered as `Pattern*`, seen in either language.</summary>
    public (string From, string Value)? Dialog(string? title)
    {
        if (string.IsNullOrEmpty(title))
        {
            return null;
        }
        if (_dialogs.TryGetValue(title, out var exact))
        {
            return (title, exact);
        }
        foreach (var (key, value) in _dialogs)
        {
            // A title equal to a translation is reported with its source key, so a title
            // translated earlier is recognized instead of missed.
            if (value == title)
            {
                return (key, value);
            }
            // Both sides must end in '*' to count as a wildcard pair; a key of only "*" has an
            // empty prefix and matches every title.
            if (key.EndsWith('*') && value.EndsWith('*'))
            {
                var sourcePrefix = key[..^1];
                var targetPrefix = value[..^1];
                if (title.StartsWith(sourcePrefix, StringComparison.Ordinal))
                {
                    // Example: key "Open*" with value "Abrir*" and title "Open file" gives
                    // ("Open*", "Abrir file").
                    return (key, targetPrefix + title[sourcePrefix.Length..]);
                }
                if (title.StartsWith(targetPrefix, StringComparison.Ordinal))
                {
                    // The title already starts with the translated prefix, so it is returned
                    // unchanged.
                    return (key, title);
                }
            }
        }
        return null;
    }

    /// <summary>Registered Revit dialog text, matched exactly or by a registered suffix.</summary>
    public string? DialogText(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }
        // Matching is on normalized text, so differences in spacing or line breaks still match.
        if (_dialogTextsByKey.GetValueOrDefault(Normalize(text)) is { } exact)
        {
            return exact;
        }
        foreach (var (suffix, translatedSuffix) in _dialogSuffixes)
        {
            if (text.EndsWith(suffix, StringComparison.Ordinal))
            {
                // Only the suffix is replaced and the start of the text is kept: with suffix "
                // failed", "Export failed" becomes "Export" plus the translated suffix.
                return string.Concat(text.AsSpan(0, text.Length - suffix.Length), translatedSuffix);
            }
        }
        return null;
    }

    public bool IsDialogTranslation(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }
        if (_dialogTranslations.Contains(Normalize(text)))
        {
            return true;
        }
        // Any text ending in a translated suffix counts, even when its start was never registered.
        foreach (var translatedSuffix in _dialogSuffixes.Values)
        {
            if (text.EndsWith(translatedSuffix, StringComparison.Ordinal))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>Translate a window title which joins registered strings with
    /// " | ", keeping any part that is not registered as-is.</summary>
    public string? Title(string? title)
    {
        if (string.IsNullOrWhiteSpace(title))
        {
            return null;
        }
        // Splitting on '|' leaves the surrounding spaces on each part; ByText normalizes them, and
        // the join below trims them.
        var parts = title.Split('|');
        var changed = false;
        for (var i = 0; i < parts.Length; i++)
        {
            if (ByText(parts[i]) is { } translated)
            {
                parts[i] = translated;
                changed = true;
            }
        }
        // Returns null when no part was registered, so untouched titles are not rewritten;
        // otherwise unregistered parts are kept in place.
        return changed ? string.Join(" | ", parts.Select(p => p.Trim())) : null;
    }

    /// <summary>
    /// Splitting with null separators breaks on any whitespace and drops empty pieces: "  Open\n
    /// File " becomes "Open File".
    /// </summary>
    public static string Normalize(string text) =>
        string.Join(' ', text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));

    /// <summary>Revit wraps long button labels: when the original label has a
    /// line break, break the translation at the space closest to its middle.</summary>
    public static string MatchLineBreaks(string original, string translated)
    {
        // Nothing to do when the original is on one line or the translation already has its own
        // break; only one break is ever inserted.
        if (!original.Contains('\n') || translated.Contains('\n'))
        {
            return translated;
        }
        var target = translated.Length / 2;
        var best = -1;
        for (var i = 0; i < translated.Length; i++)
        {
            // The strict comparison keeps the earlier space on a tie: "Load Family Types" has
            // length 17 and target 8, and its spaces at 4 and 11 are 4 and 3 away, giving "Load
            // Family\nTypes".
            if (translated[i] == ' ' && (best < 0 || Math.Abs(i - target) < Math.Abs(best - target)))
            {
                best = i;
            }
        }
        // A translation with no space is returned unbroken; the chosen space itself is replaced by
        // the line break.
        return best < 0 ? translated : $"{translated[..best]}\n{translated[(best + 1)..]}";
    }
}
