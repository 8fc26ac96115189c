using System.Collections.Generic;

namespace GalveTec.Core.ProjectInfo;

/// One shareholder of the plot: name, person kind, share and ID number.
public sealed record Shareholder(string Ad, PersonKind Tur, long Pay, long Payda, string KimlikNo = "")
{
    /// The ID number checked against the person kind.
    public IdNumberState IdState => TurkishIdNumber.Check(KimlikNo, Tur);

    /// <summary>
    /// The denominator is 1 so the share text reads 0/1 rather than dividing by zero, yet the share
    /// is still unusable because Pay is 0.
    /// </summary>
    public static Shareholder Empty { get; } = new("", PersonKind.Gercek, 0, 1);

    /// A share only counts with both a numerator and a denominator.
    public bool HasUsableShare => Payda > 0 && Pay > 0;

    /// Always as written, never reduced.
    public string ShareText => $"{Pay}/{Payda}";

    /// The share as a percentage. Null without a share.
    public double? Percent => HasUsableShare ? 100d * Pay / Payda : null;
}

/// The shareholders' shares added up, with the problems found.
public sealed record ShareTotal(long Pay, long Payda, IReadOnlyList<ShareProblem> Problems)
{
    /// Whether the shares add up to the whole.
    public bool IsWhole => Payda != 0 && Pay == Payda;

    /// Whether the holders hold more than the whole.
    public bool IsOver => Payda > 0 && Pay > Payda;

    /// As a fraction, a dash without a denominator.
    public string Text => Payda == 0 ? "—" : $"{Pay}/{Payda}";

    /// Null without a positive denominator.
    public double? Percent => Payda <= 0 ? null : 100d * Pay / Payda;
}
