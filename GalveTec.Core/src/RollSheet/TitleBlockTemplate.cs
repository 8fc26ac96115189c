using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace GalveTec.Core.RollSheet;

/// <summary>
/// The pure-data vertical title block (model space), mirroring the JSON the
/// published csharp/src ships (blocks.jsx TITLE_BLOCK + titleblocks/*.json).
/// Parsed from systems/titleblocks/&lt;preset&gt;.json, filled with project
/// values and stretched to the sheet.
/// </summary>
public sealed class TitleBlockTemplate
{
    public TitleBlockTemplate(double width, double height,
        IReadOnlyList<TemplateLine> lines, IReadOnlyList<TemplateText> texts,
        IReadOnlyList<ElasticBand> bands, TemplateBox? logoBox = null,
        TemplateTable? table = null)
    {
        Width = width;
        Height = height;
        Lines = lines;
        Texts = texts;
        // Bands are sorted by From here; Anchor returns at the first band containing the point,
        // and the prefix-sum lift assumes the bands do not overlap.
        Bands = bands.OrderBy(b => b.From).ToList();
        LogoBox = logoBox;
        Table = table;
    }

    public double Width { get; }
    public double Height { get; }
    public IReadOnlyList<TemplateLine> Lines { get; }
    public IReadOnlyList<TemplateText> Texts { get; }
    public IReadOnlyList<ElasticBand> Bands { get; }  // sorted bottom → top
    public TemplateBox? LogoBox { get; }
    public TemplateTable? Table { get; }

    /// <summary>The table's row capacity (0 without a table block).</summary>
    public int TableCapacity => Table?.MaxRows ?? 0;

    /// <summary>Design-height with every elastic band at its natural length —
    /// the floor below which an elastic stamp cannot shrink.</summary>
    public double FixedHeight => Height - Bands.Sum(b => b.Length);

    /// <summary>False when an elastic stamp cannot reach the target height
    /// (fixed content, e.g. a checklist box, already needs more room):
    /// stretching below the fixed height bulges the top. The caller must
    /// warn when this is false instead of stretching silently.</summary>
    public bool CanFit(double targetHeight) =>
        targetHeight >= FixedHeight - 1e-6;

    /// <summary>
    /// Stretch to <paramref name="targetHeight"/> (preset height when target
    /// ≤ 0 or when an elastic stamp cannot reach that target): each disjoint
    /// band grows (or shrinks) proportionally to its own length and the
    /// extra height accrues from below. An entity at/inside a band moves by
    /// its partial overlap; a line crossing a band stretches with it.
    /// </summary>
    public TitleBlockTemplate Stretch(double targetHeight)
    {
        double elastic = Bands.Sum(b => b.Length);
        // With no elastic bands there is nothing to scale and the division in Lift would be by
        // zero. A target below the fixed height also returns the preset unchanged, so callers must
        // check CanFit themselves.
        if (elastic <= 0 || !CanFit(targetHeight)
            || Math.Abs(targetHeight - Height) < 1e-9)
            return this;
        // Extra is negative when shrinking; each band then loses height in proportion to its
        // length.
        double extra = targetHeight - Height;

        // Lift maps a design distance to its stretched distance as a prefix sum over the disjoint
        // sorted bands, so lines crossing a band stretch with it.
        double Lift(double d)
        {
            double up = d;
            foreach (var b in Bands)
            {
                double space = extra * b.Length / elastic;
                // Clamping makes a band below d add its full share, a band above d add nothing,
                // and a band containing d add a linear part. Example: extra 4, two bands of length
                // 10 and 30 give shares 1 and 3; d halfway up the second band lifts by 1 + 1.5.
                double frac = Math.Clamp((d - b.From) / b.Length, 0, 1);
                up += space * frac;
            }
            return up;
        }
        // Text and table anchors inside a band keep their offset from the band's lifted start
        // instead of stretching, so glyphs and row pitch keep their spacing.
        double Anchor(double d)
        {
            foreach (var b in Bands)
                if (d > b.From && d < b.To) return Lift(b.From) + (d - b.From);
            return Lift(d);
        }

        var lines = Lines.Select(l => l with { D1 = Lift(l.D1), D2 = Lift(l.D2) })
            .ToList();
        var texts = Texts.Select(t => t with { D = Anchor(t.D) }).ToList();
        var bands = Bands.Select(b => new ElasticBand(Lift(b.From), Lift(b.To)))
            .ToList();
        // The logo's height is recomputed from its lifted bottom, so a logo spanning a band grows
        // with it.
        var logo = LogoBox is { } g
            ? g with { D = Lift(g.D), Height = Lift(g.Bottom) - Lift(g.D) }
            : null;
        var table = Table is { } tb ? tb with { Top = Anchor(tb.Top) } : null;
        // The stored bands are lifted too, so a stretched block can be stretched again against its
        // new height.
        return new TitleBlockTemplate(Width, targetHeight, lines, texts, bands,
            logo, table);
    }

    /// <summary>Fill placeholder field texts with project/sheet values.</summary>
    public TitleBlockTemplate Fill(IReadOnlyDictionary<string, string> values)
    {
        // Texts without a field, or whose field has no value, keep their placeholder text.
        var texts = Texts.Select(t => t.Field != null
            && values.TryGetValue(t.Field, out var v)
            ? t with { Text = v } : t).ToList();
        return new TitleBlockTemplate(Width, Height, Lines, texts, Bands, LogoBox,
            Table);
    }

    /// <summary>
    /// Fill the repeating body rows (revision history): each row slot is
    /// written from the <c>table</c> block's column fields — including the
    /// (empty) revision slots to clear columns a previous sheet used to fill.
    /// Rows beyond the capacity are ignored here (the command warns first).
    /// </summary>
    public TitleBlockTemplate FillTable(
        IReadOnlyList<IReadOnlyDictionary<string, string>> rows)
    {
        var table = Table;
        if (table == null || rows.Count == 0) return this;
        var texts = new List<TemplateText>(Texts);
        // Only the first MaxRows rows are written; a table with maxRows 0 writes nothing at all.
        foreach (var (row, i) in rows.Take(table.MaxRows).Select((r, i) => (r, i)))
        {
            // Rows step by Pitch from Top; Top is anchored rather than lifted, so the rows keep
            // their spacing after a stretch.
            double d = table.Top + i * table.Pitch;
            foreach (var col in table.Columns)
                if (row.TryGetValue(col.Field, out var v) && !string.IsNullOrWhiteSpace(v))
                    texts.Add(new TemplateText(v, table.Height, col.X, d, col.Align,
                        true, table.Font, false, 0, null));
        }
        return new TitleBlockTemplate(Width, Height, Lines, texts, Bands, LogoBox,
            Table);
    }

    /// <summary>Parse a title-block JSON (schema 1 or 2, camelCase
    /// properties: lines [x1,y1,x2,y2], texts {s,h,x,d,al,base,font,bold,w,
    /// field}, optional bands [[from,to]...], optional logo
    /// [dLeft,dBottom,width,height], optional table {top,pitch,maxRows,
    /// height,font,columns:[{field,x,al}]}).</summary>
    public static TitleBlockTemplate Parse(string json)
    {
        using var doc = JsonDocument.Parse(json);
        var root = doc.RootElement;
        var lines = root.GetProperty("lines").EnumerateArray().Select(l =>
            new TemplateLine(l[0].GetDouble(), l[1].GetDouble(), l[2].GetDouble(),
                l[3].GetDouble())).ToList();
        var texts = root.GetProperty("texts").EnumerateArray().Select(t =>
            new TemplateText(
                t.GetProperty("s").GetString() ?? string.Empty,
                t.GetProperty("h").GetDouble(),
                t.GetProperty("x").GetDouble(),
                t.GetProperty("d").GetDouble(),
                ParseAlign(t.TryGetProperty("al", out var a) ? a.GetString() : null),
                !t.TryGetProperty("base", out var b) || b.GetBoolean(),
                t.TryGetProperty("font", out var f)
                    ? f.GetString() ?? "Arial" : "Arial",
                t.TryGetProperty("bold", out var bd) && bd.GetBoolean(),
                t.TryGetProperty("w", out var w) ? w.GetDouble() : 0,
                t.TryGetProperty("field", out var fd) ? fd.GetString() : null)
        ).ToList();
        var bands = root.TryGetProperty("bands", out var be)
            ? be.EnumerateArray().Select(b => new ElasticBand(b[0].GetDouble(),
                b[1].GetDouble())).ToList()
            : new List<ElasticBand>();
        // A logo array with fewer than four numbers is treated as having no logo.
        var logo = root.TryGetProperty("logo", out var lg)
            && lg.GetArrayLength() >= 4
            ? new TemplateBox(lg[0].GetDouble(), lg[1].GetDouble(),
                lg[2].GetDouble(), lg[3].GetDouble())
            : null;
        TemplateTable? table = null;
        if (root.TryGetProperty("table", out var tb)
            && tb.ValueKind == JsonValueKind.Object)
        {
            var cols = tb.TryGetProperty("columns", out var ce)
                ? ce.EnumerateArray().Select(c => new TemplateTableColumn(
                    c.GetProperty("field").GetString() ?? string.Empty,
                    c.GetProperty("x").GetDouble(),
                    ParseAlign(c.TryGetProperty("al", out var a) ? a.GetString()
                        : null))).ToList()
                : new List<TemplateTableColumn>();
            // A missing maxRows gives a zero-capacity table that accepts no rows.
            int maxRows = tb.TryGetProperty("maxRows", out var mr)
                ? mr.GetInt32() : 0;
            double h = tb.TryGetProperty("height", out var he)
                ? he.GetDouble() : 2.1;
            table = new TemplateTable(
                tb.GetProperty("top").GetDouble(),
                tb.GetProperty("pitch").GetDouble(),
                maxRows, h,
                tb.TryGetProperty("font", out var fn)
                    ? fn.GetString() ?? "Arial" : "Arial",
                cols);
        }
        return new TitleBlockTemplate(
            root.GetProperty("width").GetDouble(),
            root.GetProperty("height").GetDouble(),
            lines, texts, bands, logo, table);
    }

    /// <summary>
    /// Any value other than "c" or "r", including a missing one, aligns left.
    /// </summary>
    private static TemplateAlign ParseAlign(string? value) => value switch
    {
        "c" => TemplateAlign.Center,
        "r" => TemplateAlign.Right,
        _ => TemplateAlign.Left,
    };
}
