using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalveTec.Core.PermitDocuments;

/// <summary>
/// Bir izin dosyasının evrak listesi — <c>.permit.json</c>. Şablonun
/// kullanıcıya göre düzenlenmiş hali (gruplar/kalemler birlikte taşınır) ve
/// her kalem için girdi.
/// </summary>
/// <remarks>
/// Şablon bu dosyada da taşındığı için dosya, şablon revizyonuna bağlı
/// kalmaz: eski bir listeyi açmak her zaman mümkündür.
/// </remarks>
public sealed class PermitChecklist
{
    /// <summary>
    /// String enums keep saved files readable and stable if enum members are reordered.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() },
    };

    public PermitTemplate Template { get; set; } = new(string.Empty, string.Empty, []);
    public List<DocumentEntry> Entries { get; set; } = [];

    /// <summary>Şablondan boş liste üretir.</summary>
    public static PermitChecklist FromTemplate(PermitTemplate template)
        => new() { Template = template };

    /// <summary>Bir kalem için girdiyi döndürür; listede yoksa eklenir.</summary>
    public DocumentEntry Entry(string itemId)
    {
        var entry = Entries.FirstOrDefault(e => e.ItemId == itemId);
        if (entry is not null)
        {
            return entry;
        }

        // Only template items may get an entry; an unknown id throws rather than adding an entry
        // no group would show.
        if (Template.AllItems.All(i => i.Id != itemId))
        {
            throw new ArgumentException($"Şablonda böyle bir kalem yok: {itemId}", nameof(itemId));
        }

        entry = new DocumentEntry { ItemId = itemId };
        Entries.Add(entry);
        return entry;
    }

    public string ToJson() => JsonSerializer.Serialize(this, Options);

    /// <summary>
    /// JSON'dan okur. Şablonun bir iç sürümündeki eski şema değerleri yeni
    /// şemaya taşınır (örn. dosya başına tek yol → evrak başına tek bağlantı);
    /// böylece şablon revizyonu daha önce girilmiş listeleri kaybettirmez.
    /// </summary>
    public static PermitChecklist FromJson(string json)
    {
        // Şema taşıma: legacy düz yol alanlarından Files'a.
        var list = JsonSerializer.Deserialize<PermitChecklist>(json, Options)
            ?? throw new JsonException("Evrak listesi boş.");
        foreach (var entry in list.Entries.Where(e => !string.IsNullOrWhiteSpace(e.FilePath)))
        {
            // Skips adding a file already linked under the same path, so loading a list that still
            // holds the legacy path adds no duplicate.
            if (entry.Files.All(f => f.RelativePath != entry.FilePath))
            {
                entry.Files.Add(new LinkedFile(
                    entry.FilePath!,
                    entry.FileSha256 ?? string.Empty,
                    IssueDate: null));
            }

            // Legacy fields are cleared once moved, so saving again writes only Files and the move
            // runs once.
            entry.FilePath = null;
            entry.FileSha256 = null;
        }

        // Şablon farkı: IsDrawing iç sürümde eklendi; eski listelerde
        // varsayılan false gelir. Şablonun güncel açık listesinden yeniden
        // türetilir — defter kontrolü çizimleri de görsün diye.
        var fresh = PermitTemplates.Find(list.Template.Id);
        // A template id with no current match keeps the saved IsDrawing values; lists are not
        // rejected for an unknown template.
        if (fresh is not null)
        {
            // IsDrawing comes from the current template by item id; saved items missing from it
            // end up false.
            var drawings = fresh.AllItems.Where(i => i.IsDrawing).Select(i => i.Id).ToHashSet();
            list.Template = list.Template with
            {
                Groups = list.Template.Groups
                    .Select(g => g with
                    {
                        Items = g.Items
                            .Select(i => i with { IsDrawing = drawings.Contains(i.Id) })
                            .ToList(),
                    })
                    .ToList(),
            };
        }

        // Şema taşıma: tek tarih → dosya sürümünün kendi tarihi. Süre hesabı
        // dosya sürümü tarihinden başlar; yeni sürüm eski sürümün tarihiyle
        // devam etmesin. Daha önce dosya kaydetmiş bir kaleme tekrar
        // dokunulmadıysa (artık dosya yok) eski tarih korunur; böylece tarih
        // taşıma akışı taşınmış dosyaların süresini sessizce kısaltmaz.
        foreach (var entry in list.Entries)
        {
            // Only entries with a legacy single date are touched; those with no files keep it,
            // since EffectiveIssueDate may still read it.
            if (entry.IssueDate is { } legacyDate)
            {
                // The date goes to the last file only when no file has its own date, so a date set
                // on a newer version is never overwritten.
                if (entry.Files.Count > 0
                    && entry.Files.All(f => f.IssueDate is null))
                {
                    var last = entry.Files.Count - 1;
                    entry.Files[last] = entry.Files[last] with { IssueDate = legacyDate };
                }

                // The entry date is cleared whenever files exist, even when a file already had a
                // date and the legacy one was dropped.
                if (entry.Files.Count > 0)
                {
                    entry.IssueDate = null;
                }
            }
        }

        return list;
    }
}
