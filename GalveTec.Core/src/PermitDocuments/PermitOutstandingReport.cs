/*
 * Builds a plain-text list of outstanding permit documents for one group or for all groups, in the
 * requested language. Build evaluates the checklist, then for each group writes numbered
 * outstanding items with their requirement and reason. It then adds ready items whose validity is
 * expiring soon and, for a single group, the items marked not applicable. FileName gives a dated
 * file name for the same selection.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using GalveTec.Contracts.Localization;

namespace GalveTec.Core.PermitDocuments;

public static class PermitOutstandingReport
{
    public static string Build(PermitChecklist checklist, string? groupId, DateOnly today, AppLanguage language)
    {
        var evaluation = PermitChecklistEvaluator.Evaluate(checklist, today, 30);
        var groups = evaluation.Groups.Where(g => groupId is null || g.Group.Id == groupId).ToList();
        // Single-group mode applies only when groupId matches a group. An unknown groupId leaves
        // the list empty, so the header falls back to the template name and the text ends with the
        // "nothing outstanding" line.
        var single = groupId is not null && groups.Count == 1;

        var text = new StringBuilder();
        text.AppendLine(new LocalizedText("RUHSAT EVRAKLARI — EKSİK LİSTESİ", "PERMIT DOCUMENTS — OUTSTANDING LIST").Get(language));
        text.AppendLine(single
            ? $"{groups[0].Group.Title} · {today:dd.MM.yyyy}"
            : $"{checklist.Template.Name} · {today:dd.MM.yyyy}");

        var any = false;

        foreach (var groupEvaluation in groups)
        {
            var outstanding = groupEvaluation.Outstanding.ToList();
            var expiring = groupEvaluation.Items.Where(i => i.IsReady && i.Validity == ValidityState.ExpiringSoon).ToList();
            var notRequired = groupEvaluation.Items.Where(i => i.NotApplicable).ToList();

            // A group with neither outstanding nor expiring items is skipped entirely, so its
            // not-required list is not printed either.
            if (outstanding.Count == 0 && expiring.Count == 0)
                continue;

            any = true;
            text.AppendLine();

            // The heading appears only in multi-group mode and uses Turkish casing rules, so "i"
            // becomes "İ". The count covers outstanding items only.
            if (!single)
                text.AppendLine($"{groupEvaluation.Group.Title.ToUpper(CultureInfo.GetCultureInfo("tr-TR"))} ({outstanding.Count})");

            for (var i = 0; i < outstanding.Count; i++)
                text.AppendLine($"{i + 1}. {Line(outstanding[i], language)}");

            if (expiring.Count > 0)
            {
                // A blank line separates the expiring list only when a numbered list was written
                // above it.
                if (outstanding.Count > 0) text.AppendLine();
                text.AppendLine(new LocalizedText("Süresi yaklaşanlar:", "Expiring soon:").Get(language));
                foreach (var item in expiring)
                    text.AppendLine("- " + new LocalizedText(
                        $"{item.Item.Title} — {item.ExpiresOn:dd.MM.yyyy} tarihinde doluyor",
                        $"{item.Item.Title} — expires {item.ExpiresOn:yyyy-MM-dd}").Get(language));
            }

            if (single && notRequired.Count > 0)
            {
                text.AppendLine();
                text.AppendLine(new LocalizedText("Bu projede gerekmeyenler: ", "Not required for this project: ").Get(language)
                    + string.Join(", ", notRequired.Select(i => i.Item.Title)));
            }
        }

        if (!any)
        {
            text.AppendLine();
            text.AppendLine(new LocalizedText("Eksik evrak yok.", "Nothing outstanding.").Get(language));
        }

        // Trailing blank lines and spaces are removed so the text ends with exactly one newline.
        return text.ToString().TrimEnd() + Environment.NewLine;
    }

    /// <summary>
    /// A null or unmatched groupId selects the whole-template name, giving
    /// "yyyy-MM-dd_TumEksikler.txt" for the given day.
    /// </summary>
    public static string FileName(PermitChecklist checklist, string? groupId, DateOnly today)
    {
        var group = checklist.Template.Groups.FirstOrDefault(g => g.Id == groupId);
        var part = group is null ? "TumEksikler" : PermitChecklistEvaluator.ToAsciiPascal(group.Title);
        return $"{today:yyyy-MM-dd}_{part}.txt";
    }

    /// <summary>
    /// Each line is the title, then " — " and the requirement when it is non-empty, then the reason
    /// in parentheses when there is one.
    /// </summary>
    private static string Line(ItemEvaluation item, AppLanguage language)
    {
        var line = new StringBuilder(item.Item.Title);
        var requirement = PermitDialogMapper.Requirement(item.Item, language);

        if (requirement.Length > 0)
            line.Append(" — ").Append(requirement);

        var reason = Reason(item);

        if (reason is not null)
            line.Append(" (").Append(reason.Get(language)).Append(')');

        return line.ToString();
    }

    /// <summary>
    /// Expiry is checked before status, so an expired item that is also at signature reports the
    /// expiry. Only received or submitted items can report a missing issue date or a signature
    /// problem; all other statuses give no reason.
    /// </summary>
    private static LocalizedText? Reason(ItemEvaluation item)
    {
        if (item.Validity == ValidityState.Expired)
            return new LocalizedText(
                $"elinizdeki {item.Entry?.EffectiveIssueDate:dd.MM.yyyy} tarihli belgenin süresi {item.ExpiresOn:dd.MM.yyyy} tarihinde dolmuş; yenisi gerekiyor",
                $"the document dated {item.Entry?.EffectiveIssueDate:yyyy-MM-dd} expired on {item.ExpiresOn:yyyy-MM-dd}; a new one is needed");

        if (item.Status == DocumentStatus.AtSignature)
            return new LocalizedText("imzada", "at signature");

        if (item.Status is DocumentStatus.Received or DocumentStatus.Submitted)
        {
            if (item.Validity == ValidityState.Unknown)
                return new LocalizedText("geldi; belge tarihi bildirilmeli", "received; issue date needed");

            // A missing issue date takes precedence over the signature message, and signature
            // states other than those listed add no reason.
            return item.Signature switch
            {
                SignatureState.Unsigned or SignatureState.Partial => new LocalizedText("imza bekleniyor", "awaiting signature"),
                SignatureState.Invalid => new LocalizedText("imza geçersiz; yeniden imzalanmalı", "invalid signature; must be re-signed"),
                _ => null,
            };
        }

        return null;
    }
}
