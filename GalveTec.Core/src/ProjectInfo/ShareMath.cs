namespace GalveTec.Core.ProjectInfo;

/// <summary>Adding shares as exact fractions: the sum is kept reduced, so two 1/2 shares are one whole share, and a total
/// below or above the whole is reported as a problem alongside anything wrong with the rows themselves.</summary>
public static class ShareMath
{
    public static ShareTotal Total(IEnumerable<Shareholder> shareholders)
    {
        var problems = new List<ShareProblem>();
        var rows = shareholders.ToList();

        // Each check adds its problem once, however many rows fail it.
        if (rows.Any(r => string.IsNullOrWhiteSpace(r.Ad)))
        {
            problems.Add(ShareProblem.NameMissing);
        }

        if (rows.Any(r => r.Payda <= 0))
        {
            problems.Add(ShareProblem.DenominatorInvalid);
        }

        // A numerator is judged only where the denominator is usable, so a bad row is not reported
        // twice.
        if (rows.Any(r => r.Payda > 0 && r.Pay <= 0))
        {
            problems.Add(ShareProblem.NumeratorInvalid);
        }

        if (rows.Any(r => r.IdState is not (IdNumberState.Empty or IdNumberState.Valid)))
        {
            problems.Add(ShareProblem.IdNumberInvalid);
        }

        if (DuplicateIdNumbers(rows).Count > 0)
        {
            problems.Add(ShareProblem.IdNumberDuplicated);
        }

        long pay = 0;
        long payda = 1;
        foreach (var row in rows.Where(r => r.HasUsableShare))
        {
            try
            {
                // pay/payda + rowpay/rowpayda over a common denominator, then reduced: two 1/2 rows are one whole share, 1/1.
                (pay, payda) = Reduce(checked(pay * row.Payda + row.Pay * payda), checked(payda * row.Payda));
            }
            catch (OverflowException)
            {
                // On overflow the total is reported as nought over nought, so a caller cannot
                // mistake it for a real sum.
                problems.Add(ShareProblem.TooLargeToAdd);
                return new ShareTotal(0, 0, problems);
            }
        }

        // A zero total, for example every row bare, is not called below the whole; only real
        // shares are compared with one.
        if (pay > 0)
        {
            if (pay < payda)
            {
                problems.Add(ShareProblem.TotalBelowWhole);
            }
            else if (pay > payda)
            {
                problems.Add(ShareProblem.TotalAboveWhole);
            }
        }

        return new ShareTotal(pay, payda, problems);
    }

    /// <summary>A national ID number is the one real identity, so two holders sharing one cannot be two people.</summary>
    public static ISet<string> DuplicateIdNumbers(IEnumerable<Shareholder> shareholders) =>
        shareholders
            .Select(s => TurkishIdNumber.Normalise(s.KimlikNo))
            .Where(id => id.Length > 0)
            .GroupBy(id => id, StringComparer.Ordinal)
            .Where(group => group.Count() > 1)
            .Select(group => group.Key)
            .ToHashSet(StringComparer.Ordinal);

    /// <summary>The numerator and denominator reduced by their greatest common divisor, with the sign carried on the
    /// numerator: a hundred of a thousand is a tenth. Zero is a share no one holds and reads nought over one; a zero
    /// denominator reads nought over nought.</summary>
    public static (long Pay, long Payda) Reduce(long pay, long payda)
    {
        if (payda == 0)
        {
            return (0, 0);
        }

        // The sign moves to the numerator so that -1/-2 and 1/2 reduce to the same pair.
        if (payda < 0)
        {
            pay = -pay;
            payda = -payda;
        }

        long divisor = GreatestCommonDivisor(Math.Abs(pay), payda);
        return divisor > 1 ? (pay / divisor, payda / divisor) : (pay, payda);
    }

    private static long GreatestCommonDivisor(long a, long b)
    {
        while (b != 0)
        {
            (a, b) = (b, a % b);
        }

        // With both inputs zero the divisor would be zero; one keeps the divisions in Reduce
        // defined.
        return a == 0 ? 1 : a;
    }
}
