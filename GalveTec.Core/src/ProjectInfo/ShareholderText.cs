using System.Globalization;

namespace GalveTec.Core.ProjectInfo;

/// <summary>The shareholding list is described as its text in one box, so reading it back must be exact: every beginning
/// writes the box first and every compliance check reads it. A person's name is the part before the last bracket, so a
/// trailing bracket reads as part of the name; and an idea left meaning whatever the next beginning makes it mean is
/// never what anyone typed.</summary>
public static class ShareholderText
{
    private const char RowSeparator = ';';

    /// <summary>
    /// Rows with neither a name nor a usable share are dropped, so an empty row never writes a
    /// stray separator into the text.
    /// </summary>
    public static string Write(IEnumerable<Shareholder> shareholders) =>
        string.Join($"{RowSeparator} ", shareholders.Where(s => !string.IsNullOrWhiteSpace(s.Ad) || s.HasUsableShare).Select(Format));

    private static string Format(Shareholder shareholder)
    {
        // The bracket holds the kind alone when there is no number, and "kind, number" otherwise;
        // the reader splits on the first comma only.
        string kind = shareholder.KimlikNo.Trim().Length > 0 ? $"{KindText(shareholder.Tur)}, {CleanField(shareholder.KimlikNo)}" : KindText(shareholder.Tur);
        // The fraction is written last and after a space, which is where the reader looks for it.
        return $"{CleanName(shareholder.Ad)} ({kind}) {shareholder.Pay}/{shareholder.Payda}";
    }

    /// <summary>Each row reads on its own: a list with every row but one bare has one owner wearing every other one's number.
    /// The fraction is at the end, because the name and number before it are what is wanted; where there is no fraction no
    /// share is read (nought over one), since plenty of projects show a bare name and a reader must not then invent a share
    /// for them.</summary>
    public static IReadOnlyList<Shareholder> Read(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return Array.Empty<Shareholder>();
        }

        var shareholders = new List<Shareholder>();
        // Empty pieces between separators are skipped, so a doubled separator adds no blank
        // shareholder.
        foreach (string part in text.Split(RowSeparator, StringSplitOptions.RemoveEmptyEntries))
        {
            if (ReadRow(part.Trim()) is Shareholder row)
            {
                shareholders.Add(row);
            }
        }

        return shareholders;
    }

    /// <summary>
    /// Returns null only for an empty row; any other text becomes a shareholder, even one with
    /// nothing but a name.
    /// </summary>
    private static Shareholder? ReadRow(string row)
    {
        if (row.Length == 0)
        {
            return null;
        }

        string rest = row;
        long pay = 0;
        long payda = 1;

        // The fraction is taken from after the last space; when that tail does not parse as a
        // fraction, the whole row stays as name text and the share stays nought over one.
        int lastSpace = rest.LastIndexOf(' ');
        if (lastSpace >= 0
            && TryReadFraction(rest[(lastSpace + 1)..], out long readPay, out long readPayda))
        {
            pay = readPay;
            payda = readPayda;
            rest = rest[..lastSpace].TrimEnd();
        }

        var kind = PersonKind.Gercek;
        string kimlik = "";
        // A bracket is read as kind and number only when its first part names a kind, so a name
        // such as "Ali (Jr)" keeps its bracket.
        if (rest.EndsWith(')'))
        {
            int open = rest.LastIndexOf('(');
            if (open >= 0)
            {
                // Splitting into at most two parts keeps any further commas inside the number
                // rather than losing them.
                string[] parts = rest[(open + 1)..^1].Split(',', 2);
                if (TryReadKind(parts[0].Trim(), out PersonKind readKind))
                {
                    kind = readKind;
                    kimlik = parts.Length > 1 ? parts[1].Trim() : "";
                    rest = rest[..open].TrimEnd();
                }
            }
        }

        return new Shareholder(rest.Trim(), kind, pay, payda, kimlik);
    }

    private static bool TryReadFraction(string text, out long pay, out long payda)
    {
        pay = 0;
        payda = 1;
        int slash = text.IndexOf('/');
        // Both sides of the slash must be present and whole numbers, so "/4", "3/" and "1.5/2" are
        // not fractions; a zero or negative denominator still reads and is flagged by the share
        // check.
        return slash > 0
            && slash < text.Length - 1
            && long.TryParse(text[..slash], NumberStyles.Integer, CultureInfo.InvariantCulture, out pay)
            && long.TryParse(text[(slash + 1)..], NumberStyles.Integer, CultureInfo.InvariantCulture, out payda);
    }

    private static bool TryReadKind(string text, out PersonKind kind)
    {
        // Prefixes are matched with and without Turkish letters and in English, so text typed by
        // hand on another keyboard still reads.
        if (text.StartsWith("Tüzel", StringComparison.OrdinalIgnoreCase)
            || text.StartsWith("Tuzel", StringComparison.OrdinalIgnoreCase)
            || text.StartsWith("Legal", StringComparison.OrdinalIgnoreCase))
        {
            kind = PersonKind.Tuzel;
            return true;
        }

        if (text.StartsWith("Gerçek", StringComparison.OrdinalIgnoreCase)
            || text.StartsWith("Gercek", StringComparison.OrdinalIgnoreCase)
            || text.StartsWith("Natural", StringComparison.OrdinalIgnoreCase))
        {
            kind = PersonKind.Gercek;
            return true;
        }

        // An unknown kind falls back to Gerçek, but the false return leaves the bracket in the
        // name.
        kind = PersonKind.Gercek;
        return false;
    }

    public static string KindText(PersonKind kind) => kind == PersonKind.Tuzel ? "Tüzel" : "Gerçek";

    private static string CleanName(string name)
    {
        // A separator inside a name would end the row early, so it is turned into a space; runs of
        // spaces collapse to one.
        string cleaned = name.Replace(RowSeparator, ' ');
        return string.Join(' ', cleaned.Split(' ', StringSplitOptions.RemoveEmptyEntries));
    }

    /// <summary>The brackets close a person's number, the comma divides it from the kind and the separator ends the row, so
    /// any of them anywhere in a number would cut the whole shareholding short when it is read back.</summary>
    private static string CleanField(string value) =>
        new(value.Where(c => c is not ('(' or ')' or RowSeparator or ',')).ToArray());
}
