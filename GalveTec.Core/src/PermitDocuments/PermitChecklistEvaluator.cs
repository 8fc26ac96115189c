/*
 * Evaluate turns a checklist and a caller-supplied day into computed states: each template item is
 * paired with its entry, if any, and gets a status, a validity window, a signature state and a
 * readiness flag. Group and checklist records then add up counts, outstanding items and expiry
 * warnings from those per-item results. FolderName and ToAsciiPascal build numbered ASCII folder
 * names from group titles. Nothing here is stored between calls; results depend only on the
 * arguments.
 */
namespace GalveTec.Core.PermitDocuments;

/// <summary>Bir kalemin hesaplanmış durumu (yazılı olan değil).</summary>
public sealed record ItemEvaluation(
    PermitItemTemplate Item,
    DocumentEntry? Entry,
    DocumentStatus Status,
    bool NotApplicable,
    ValidityState Validity,
    DateOnly? ExpiresOn,
    SignatureState Signature,
    bool IsReady);

/// <summary>Bir grubun hesaplanmış durumu.</summary>
public sealed record GroupEvaluation(PermitGroupTemplate Group, IReadOnlyList<ItemEvaluation> Items)
{
    public int RequiredCount => Items.Count(i => !i.NotApplicable);
    /// <summary>
    /// IsReady is already false for not-applicable items, so ReadyCount never exceeds
    /// RequiredCount.
    /// </summary>
    public int ReadyCount => Items.Count(i => i.IsReady);
    /// <summary>
    /// Not-applicable items are left out; any other item that is not ready is listed, whatever the
    /// reason.
    /// </summary>
    public IEnumerable<ItemEvaluation> Outstanding => Items.Where(i => !i.NotApplicable && !i.IsReady);
}

/// <summary>Tüm dosyanın hesaplanmış durumu.</summary>
public sealed record ChecklistEvaluation(IReadOnlyList<GroupEvaluation> Groups)
{
    public int RequiredCount => Groups.Sum(g => g.RequiredCount);
    public int ReadyCount => Groups.Sum(g => g.ReadyCount);

    /// <summary>Tüm gerekli kalemler hazır. Hiç gerekli kalem yokken doğru olmaz.</summary>
    public bool IsComplete => RequiredCount > 0 && ReadyCount == RequiredCount;

    /// <summary>
    /// Items appear in template order: group order first, then item order within each group.
    /// </summary>
    public IEnumerable<ItemEvaluation> Outstanding => Groups.SelectMany(g => g.Outstanding);

    /// <summary>Süresi dolan ve dolmaya yaklaşanlar; en acil olan önce.</summary>
    public IEnumerable<ItemEvaluation> ExpiryWarnings =>
        Groups.SelectMany(g => g.Items)
            .Where(i => i.Validity is ValidityState.Expired or ValidityState.ExpiringSoon)
            .OrderBy(i => i.ExpiresOn);
}

/// <summary>
/// Bir evrak listesini hesaplar. Saf fonksiyon — bugün bir parametre olarak
/// gelir; sistem saatine dokunmadığı için testler kesin davranır.
/// </summary>
public static class PermitChecklistEvaluator
{
    /// <summary>
    /// Number of days before expiry at which an item moves from Valid to ExpiringSoon.
    /// </summary>
    public const int DefaultWarningDays = 30;

    public static ChecklistEvaluation Evaluate(
        PermitChecklist checklist,
        DateOnly today,
        int warningDays = DefaultWarningDays)
    {
        // If several entries share an ItemId, only the first is used. Entries whose id has no
        // template item are ignored, because only template items are walked below.
        var entries = checklist.Entries
            .GroupBy(e => e.ItemId)
            .ToDictionary(g => g.Key, g => g.First());

        var groups = checklist.Template.Groups
            .Select(g => new GroupEvaluation(
                g,
                g.Items.Select(i => EvaluateItem(i, entries.GetValueOrDefault(i.Id), today, warningDays)).ToList()))
            .ToList();

        return new ChecklistEvaluation(groups);
    }

    /// <summary>
    /// Paketteki grup klasörü adı: sıra öneki dahil
    /// (<c>03_IskeleProjesi</c>). Şablondaki konum sıra numarasından okunur;
    /// aynı sırada yinelenen grup adı olsa bile klasörler ayrı kalır.
    /// </summary>
    public static string FolderName(PermitTemplate template, PermitGroupTemplate group)
    {
        // Position comes from IndexOf equality, so the first equal group wins. A group not found
        // in the template gives -1 + 1 = 0 and the prefix "00_". For example, the third group
        // "İskele Projesi" becomes "03_IskeleProjesi".
        var index = template.Groups.ToList().IndexOf(group) + 1;
        return $"{index:00}_{ToAsciiPascal(group.Title)}";
    }

    private static ItemEvaluation EvaluateItem(
        PermitItemTemplate item, DocumentEntry? entry, DateOnly today, int warningDays)
    {
        // An item with no entry counts as Missing and applicable.
        var status = entry?.Status ?? DocumentStatus.Missing;
        var notApplicable = entry?.NotApplicable ?? false;

        var (validity, expires) = Validity(item, entry, today, warningDays);
        var signature = Signature(item, entry);

        // Ready needs all of the following: the item is applicable, its status is Received or
        // Submitted, its validity is Valid, ExpiringSoon or NotApplicable, and its signature is
        // NotRequired or Signed. An Unknown date blocks readiness.
        var isReady = !notApplicable
            && (status is DocumentStatus.Received or DocumentStatus.Submitted
                && validity is not ValidityState.Unknown and not ValidityState.Expired
                && signature is SignatureState.NotRequired or SignatureState.Signed);

        return new ItemEvaluation(item, entry, status, notApplicable, validity, expires, signature, isReady);
    }

    private static (ValidityState State, DateOnly? ExpiresOn) Validity(
        PermitItemTemplate item, DocumentEntry? entry, DateOnly today, int warningDays)
    {
        // Zero or negative months turns off expiry tracking for the item.
        if (item.ValidityMonths <= 0)
        {
            return (ValidityState.NotApplicable, null);
        }

        var issued = entry?.EffectiveIssueDate;
        if (issued is not { } date)
        {
            return (ValidityState.Unknown, null);
        }

        // AddMonths clamps to the end of the month, so an issue on day 31 plus one month lands on
        // the last day of a shorter month.
        var expires = date.AddMonths(item.ValidityMonths);
        // An item that expires today is ExpiringSoon, not Expired. With 30 warning days, an expiry
        // exactly 30 days away is ExpiringSoon, and one 31 days away is Valid.
        var state = expires < today
            ? ValidityState.Expired
            : expires <= today.AddDays(warningDays)
                ? ValidityState.ExpiringSoon
                : ValidityState.Valid;

        return (state, expires);
    }

    private static SignatureState Signature(PermitItemTemplate item, DocumentEntry? entry)
    {
        // Signers listed on the entry require a signature even when the template item does not.
        var required = entry?.RequiredSigners ?? [];
        if (!item.RequiresSignature && required.Count == 0)
        {
            return SignatureState.NotRequired;
        }

        var signatures = entry?.Signatures ?? [];
        // A single invalid signature outranks every other state, including a full set of signers.
        if (signatures.Any(s => !s.IsValid))
        {
            return SignatureState.Invalid;
        }

        if (signatures.Count == 0)
        {
            return SignatureState.Unsigned;
        }

        // Beklenen imzacılar verilmişse hepsi olmadan tam sayılmaz —
        // "imzalandı" sayımı sessizce abartılmaz.
        if (!required.All(r => signatures.Any(s =>
                string.Equals(s.Signer, r, StringComparison.OrdinalIgnoreCase))))
        {
            // When the required list is empty, any one valid signature is enough to reach Signed.
            return SignatureState.Partial;
        }

        return SignatureState.Signed;
    }

    /// <summary>
    /// Başlık kelimelerinden büyük harfle başlayan, Türkçe harf tabanı
    /// ASCII'ye indirgenmiş bir klasör adı üretir.
    /// </summary>
    internal static string ToAsciiPascal(string text)
    {
        var builder = new System.Text.StringBuilder();
        var startOfWord = true;
        foreach (var ch in text)
        {
            // Only Turkish letters are mapped. Other non-ASCII characters fall through and act as
            // word breaks.
            var letter = ch switch
            {
                'ç' => 'c', 'Ç' => 'C', 'ğ' => 'g', 'Ğ' => 'G',
                'ı' => 'i', 'İ' => 'I', 'ö' => 'o', 'Ö' => 'O',
                'ş' => 's', 'Ş' => 'S', 'ü' => 'u', 'Ü' => 'U',
                _ => ch,
            };

            // Digits continue a word, so "3d model" becomes "3dModel".
            if (letter is (>= 'A' and <= 'Z') or (>= 'a' and <= 'z') or (>= '0' and <= '9'))
            {
                builder.Append(startOfWord ? char.ToUpperInvariant(letter) : char.ToLowerInvariant(letter));
                startOfWord = false;
            }
            else
            {
                startOfWord = true;
            }
        }

        // A title with no ASCII letters or digits yields an empty name, leaving only the prefix,
        // such as "03_".
        return builder.ToString();
    }
}
