/*
 * Turns the owner's and contractor's share texts into fractions, adds them, and returns both the
 * result and a list of problems in one ContractSplit. Calculate runs each text through Fraction,
 * checks the raw texts to decide which problems apply, and builds a total only when both shares
 * were read. ContractSplit then shows each fraction as "pay/payda", or a dash when it is absent.
 */
using System;
using System.Collections.Generic;

namespace GalveTec.Core.ProjectInfo;

/// What the parties got, out of the construction contract's shares.
public sealed record ContractSplit(
    (long Pay, long Payda)? ArsaSahibi,
    (long Pay, long Payda)? Muteahhit,
    (long Pay, long Payda)? Toplam,
    IReadOnlyList<ContractProblem> Problems)
{
    /// Landowner's + contractor's, reduced — the whole must be one.
    public bool IsWhole => Toplam is { } t && t.Payda != 0 && t.Pay == t.Payda;

    /// <summary>
    /// All three texts go through Text, so a missing share and one with a zero denominator both
    /// show as a dash.
    /// </summary>
    public string ArsaSahibiText => Text(ArsaSahibi);
    public string MuteahhitText => Text(Muteahhit);
    public string ToplamText => Text(Toplam);

    private static string Text((long Pay, long Payda)? share) =>
        share is { Payda: not 0 } s ? $"{s.Pay}/{s.Payda}" : "—";
}

/// Reads the owner's and the contractor's shares; 1/2 and %50 reduce to
/// the same fraction.
public static class ContractShareCalculator
{
    public static ContractSplit Calculate(ContractKind kind, string ownerText, string contractorText)
    {
        var problems = new List<ContractProblem>();
        var owner = Fraction(ownerText);
        var contractor = Fraction(contractorText);

        var bothEmpty = string.IsNullOrWhiteSpace(ownerText) && string.IsNullOrWhiteSpace(contractorText);
        // An empty pair counts as missing only for FlatForLand, so for any other contract kind two
        // blank shares raise no problem.
        if (kind == ContractKind.FlatForLand && bothEmpty)
            problems.Add(ContractProblem.SharesMissing);
        // An unreadable share is text that is present but that Fraction rejects. Blank text is not
        // unreadable, and two bad texts still add the problem only once.
        if ((owner is null && !string.IsNullOrWhiteSpace(ownerText))
            || (contractor is null && !string.IsNullOrWhiteSpace(contractorText)))
            problems.Add(ContractProblem.ShareUnreadable);

        (long Pay, long Payda)? total = null;
        if (owner is { } o && contractor is { } c)
        {
            // The two fractions are added by cross-multiplying over a common denominator. For 1/3
            // and 2/3 this gives (1·3 + 2·3)/(3·3) = 9/9, which is whole.
            var (pay, payda) = ShareMath.Reduce(o.Pay * c.Payda + c.Pay * o.Payda, o.Payda * c.Payda);
            total = (pay, payda);
            if (pay != payda) problems.Add(ContractProblem.TotalNotWhole);
        }
        return new ContractSplit(owner, contractor, total, problems);
    }

    /// From 1/2, 3 / 7, %50 or 0,25. Nothing else.
    public static (long Pay, long Payda)? Fraction(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        var slash = text!.IndexOf('/');
        // Only a slash after the first character takes the fraction path. Text that starts with
        // "/" falls through to ratio parsing instead.
        if (slash > 0)
        {
            var num = AreaText.Parse(text.Substring(0, slash));
            var den = AreaText.Parse(text.Substring(slash + 1));
            // A zero or unreadable denominator gives null. Both parts are rounded to whole numbers
            // with Math.Round, whose default rounds a .5 to the even neighbour.
            return num is not null && den is not (null or 0)
                ? ShareMath.Reduce((long)Math.Round(num.Value), (long)Math.Round(den.Value))
                : null;
        }
        var ratio = AreaText.ParseRatio(text);
        // A ratio of zero or less is rejected, so a share written as 0 counts as unreadable.
        if (ratio is null or <= 0) return null;
        // The ratio is scaled to thousandths before reducing, so a ratio of 0.25 starts as
        // 250/1000 and anything past three decimals is lost.
        return ShareMath.Reduce((long)Math.Round(ratio.Value * 1000), 1000);
    }
}
