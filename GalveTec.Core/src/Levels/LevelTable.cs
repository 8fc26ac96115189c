/*
 * Holds an editable list of building levels loaded from snapshots and keeps their storey heights
 * and one anchor row consistent while the user edits them. At the end it turns the edits into a
 * plan of changes, unchanged rows, additions and deletions. LevelRow's public setters report user
 * edits back to the owning LevelTable through its Table back-reference. The table uses the quiet
 * setters for its own batch updates, and _busy makes it ignore those callbacks so one edit never
 * sets off another round. Rows are kept in descending elevation order, and heights are recomputed
 * from that order after every batch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using GalveTec.Contracts.Localization;

namespace GalveTec.Core.Levels;

public sealed record LevelSnapshot(string Key, string Name, double ElevationMm, int ElementCount);

public sealed record LevelChange(string Key, string OldName, string NewName, double OldElevationMm, double NewElevationMm)
{
    public bool NameChanged => !string.Equals(OldName, NewName, StringComparison.Ordinal);
    /// <summary>
    /// Uses the table's 0.5 mm tolerance, so a move smaller than that is not reported as an
    /// elevation change.
    /// </summary>
    public bool ElevationChanged => !LevelTable.SameLength(OldElevationMm, NewElevationMm);
}

public sealed record LevelAddition(string Name, double ElevationMm);

/// <summary>
/// One editable level: Key and the Original values keep what was loaded so Plan can compare against
/// them, and each setter returns without any event when the new value equals the current one.
/// </summary>
public sealed class LevelRow : INotifyPropertyChanged
{
    private string _name = string.Empty;
    private double _elevationMm;
    private double _heightMm;
    private bool _isAnchor;

    /// <summary>Revit öğesi kimliği. Boşsa satır yeni eklenmiştir.</summary>
    public string Key { get; init; } = string.Empty;
    public string OriginalName { get; init; } = string.Empty;
    public double OriginalElevationMm { get; init; }
    public int ElementCount { get; init; }
    /// <summary>
    /// Set by Attach and cleared by Remove; while it is null, edits to the row reach no table.
    /// </summary>
    internal LevelTable? Table { get; set; }

    public string Name
    {
        get => _name;
        // Unlike the other setters, a name edit is not reported to the table; Validate and Plan
        // read names when they are called.
        set
        {
            if (string.Equals(_name, value, StringComparison.Ordinal)) return;
            _name = value ?? string.Empty;
            Raise();
        }
    }

    public double ElevationMm
    {
        get => _elevationMm;
        set
        {
            // Differences under ToleranceMm are ignored, so writing 3000.3 over 3000 raises
            // nothing and does not invalidate the order.
            if (LevelTable.SameLength(_elevationMm, value)) return;
            _elevationMm = value;
            Raise();
            // The table only raises OrderInvalidated here; it neither moves the row nor recomputes
            // heights.
            Table?.ElevationEdited(this);
        }
    }

    public double HeightMm
    {
        get => _heightMm;
        set
        {
            if (LevelTable.SameLength(_heightMm, value)) return;
            // The old height is passed on so the table can shift the other rows by the difference.
            var previous = _heightMm;
            _heightMm = value;
            Raise();
            Table?.HeightEdited(this, previous);
        }
    }

    public bool IsAnchor
    {
        get => _isAnchor;
        set
        {
            if (_isAnchor == value) return;
            _isAnchor = value;
            Raise();
            // The table may reverse this: clearing the flag on the anchor sets it back, and
            // setting it clears it on every other row.
            Table?.AnchorEdited(this);
        }
    }

    /// <summary>
    /// Used by the table in batch updates: bindings still get PropertyChanged, but the table
    /// callback is skipped so the table is not re-entered.
    /// </summary>
    internal void SetAnchorQuietly(bool value)
    {
        if (_isAnchor == value) return;
        _isAnchor = value;
        Raise(nameof(IsAnchor));
    }

    internal void SetElevationQuietly(double millimeters)
    {
        if (LevelTable.SameLength(_elevationMm, millimeters)) return;
        _elevationMm = millimeters;
        Raise(nameof(ElevationMm));
    }

    internal void SetHeightQuietly(double millimeters)
    {
        if (LevelTable.SameLength(_heightMm, millimeters)) return;
        _heightMm = millimeters;
        Raise(nameof(HeightMm));
    }

    /// <summary>
    /// Compares the untrimmed name, while Plan compares the trimmed one.
    /// </summary>
    public bool NameChanged => !string.Equals(Name, OriginalName, StringComparison.Ordinal);
    public bool ElevationChanged => !LevelTable.SameLength(ElevationMm, OriginalElevationMm);
    public event PropertyChangedEventHandler? PropertyChanged;
    private void Raise([CallerMemberName] string? property = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
}

/// <summary>
/// Owns the rows in top-to-bottom order, the list of removed rows that existed in Revit, and the
/// anchor rule: the anchor's side of the table stays put when heights change or rows are inserted
/// or removed.
/// </summary>
public sealed class LevelTable
{
    /// <summary>Bu değerin altındaki kot farkı aynı kabul edilir ki, dokunulmamış bir
    /// satır için değişiklik üretilmesin.</summary>
    public const double ToleranceMm = 0.5;
    public static readonly CultureInfo DisplayCulture = CultureInfo.GetCultureInfo("tr-TR");

    public ObservableCollection<LevelRow> Rows { get; } = new();
    /// <summary>
    /// Only rows with a Key are kept here, because rows added in this table have nothing to delete.
    /// </summary>
    private readonly List<LevelRow> _removed = new();
    /// <summary>
    /// True while the table itself is changing rows; the Edited callbacks return early so quiet
    /// updates are not treated as user edits.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Raised after a user edits an elevation; the table leaves the rows in their old order until
    /// Reorder is called.
    /// </summary>
    public event EventHandler? OrderInvalidated;

    public static LevelTable FromSnapshots(IEnumerable<LevelSnapshot> levels)
    {
        var table = new LevelTable();
        foreach (var level in levels)
        {
            var row = new LevelRow
            {
                Key = level.Key,
                OriginalName = level.Name,
                OriginalElevationMm = level.ElevationMm,
                ElementCount = level.ElementCount,
                Name = level.Name
            };
            // Set quietly so the loaded elevation is not reported as an edit.
            row.SetElevationQuietly(level.ElevationMm);
            table.Attach(row);
        }
        // Snapshots may come in any order, so they are sorted before heights and the default
        // anchor are derived.
        table.Reorder();
        table.AnchorDefault();
        return table;
    }

    public LevelRow? Anchor => Rows.FirstOrDefault(r => r.IsAnchor);

    /// <summary>İlk ankraj zemin kotuna en yakın katıdır.</summary>
    public void AnchorDefault()
    {
        if (Rows.Count == 0 || Anchor is not null) return;
        // Picks the row closest to zero and prefers the higher one on a tie: with rows at +300 and
        // −300, +300 wins.
        var chosen = Rows.OrderBy(r => Math.Abs(r.ElevationMm)).ThenByDescending(r => r.ElevationMm).First();
        SetAnchor(chosen);
    }

    public void SetAnchor(LevelRow row)
    {
        _busy = true;
        try
        {
            // Exactly the given row ends up anchored; a row that is not in the table leaves no
            // anchor at all.
            foreach (var other in Rows) other.SetAnchorQuietly(ReferenceEquals(other, row));
        }
        finally
        {
            _busy = false;
        }
    }

    internal void AnchorEdited(LevelRow row)
    {
        if (_busy || !Rows.Contains(row)) return;
        // A user clearing the anchor flag is undone, so the table never loses its anchor that way.
        if (!row.IsAnchor) { row.SetAnchorQuietly(true); return; }
        SetAnchor(row);
    }

    public void Reorder()
    {
        // Equal elevations are ordered by name so the result does not depend on insertion order.
        var ordered = Rows
            .OrderByDescending(r => r.ElevationMm)
            .ThenBy(r => r.Name, StringComparer.Ordinal)
            .ToList();
        for (var i = 0; i < ordered.Count; i++)
        {
            // Earlier positions already hold ordered[0..i-1], so current is never below i and each
            // Move only pulls a row upward.
            var current = Rows.IndexOf(ordered[i]);
            if (current != i) Rows.Move(current, i);
        }
        RecalculateHeights();
    }

    /// <summary>Kat yüksekliği = bir üstteki katın koduyla bu katın kodu arasındaki fark.
    /// En üstteki katın yüksekliği sıfırdır.</summary>
    public void RecalculateHeights()
    {
        // Elevations 6000, 3000 and 0 give heights 0, 3000 and 3000.
        for (var i = 0; i < Rows.Count; i++)
            Rows[i].SetHeightQuietly(i == 0 ? 0 : Rows[i - 1].ElevationMm - Rows[i].ElevationMm);
    }

    internal void ElevationEdited(LevelRow row)
    {
        if (_busy || !Rows.Contains(row)) return;
        OrderInvalidated?.Invoke(this, EventArgs.Empty);
    }

    internal void HeightEdited(LevelRow row, double previousHeightMm)
    {
        if (_busy || !Rows.Contains(row)) return;
        var index = Rows.IndexOf(row);
        // The top row has no level above it, so its height is forced back to zero.
        if (index == 0) { row.SetHeightQuietly(0); return; }
        _busy = true;
        try
        {
            var delta = row.HeightMm - previousHeightMm;
            // With no anchor, the bottom row counts as the anchor. If the anchor is at or below
            // the edited row, the rows above rise by delta; otherwise the edited row and
            // everything below it drop. Rows 6000/3000/0 with the anchor at 0: changing the middle
            // height from 3000 to 3500 lifts the top row to 6500.
            if (Rows.IndexOf(Anchor ?? Rows[^1]) >= index)
            {
                for (var i = 0; i < index; i++) Rows[i].SetElevationQuietly(Rows[i].ElevationMm + delta);
            }
            else
            {
                for (var i = index; i < Rows.Count; i++) Rows[i].SetElevationQuietly(Rows[i].ElevationMm - delta);
            }
            RecalculateHeights();
        }
        finally
        {
            _busy = false;
        }
    }

    public IReadOnlyList<LevelRow> Removed => _removed;

    /// <summary>Yeni kat referansın üstüne, istenen kat yüksekliğiyle eklenir.</summary>
    public LevelRow InsertAbove(LevelRow reference, double storeyHeightMm)
    {
        var index = Rows.IndexOf(reference);
        // The reference becomes the lower neighbour and the row above it, if any, the upper one.
        return Insert(reference, index > 0 ? Rows[index - 1] : null, storeyHeightMm);
    }

    /// <summary>Yeni kat referansın altına eklenir.</summary>
    public LevelRow InsertBelow(LevelRow reference, double storeyHeightMm)
    {
        var index = Rows.IndexOf(reference);
        // The reference becomes the upper neighbour and the row below it, if any, the lower one.
        return Insert(index < Rows.Count - 1 ? Rows[index + 1] : null, reference, storeyHeightMm);
    }

    /// <summary>
    /// Neither the anchor nor the last remaining row can be removed.
    /// </summary>
    public bool CanRemove(LevelRow row) => Rows.Count > 1 && !row.IsAnchor && Rows.Contains(row);

    /// <summary>Aralık kapatılacaksa ankrajın bulunduğu taraf yerinde kalır, öbür taraftaki
    /// katlar silinen katın yüksekliği kadar kaydırılır. Revit'te var olan kat silinenler
    /// listesine alınır.</summary>
    public void Remove(LevelRow row, bool closeGap)
    {
        if (!CanRemove(row)) return;
        _busy = true;
        try
        {
            var index = Rows.IndexOf(row);
            // A row's height is its distance to the row above, so this is the space that
            // disappears when it goes.
            var gap = row.HeightMm;
            if (closeGap && gap > 0)
            {
                // Anchor below the removed row: the rows above drop by gap; otherwise the rows
                // below rise by gap. With 9000/6000/3000/0, the anchor at 0 and 6000 removed, the
                // top row moves to 6000.
                if (Rows.IndexOf(Anchor ?? Rows[^1]) > index)
                {
                    for (var i = 0; i < index; i++) Rows[i].SetElevationQuietly(Rows[i].ElevationMm - gap);
                }
                else
                {
                    for (var i = index + 1; i < Rows.Count; i++) Rows[i].SetElevationQuietly(Rows[i].ElevationMm + gap);
                }
            }
            Rows.RemoveAt(index);
            // Detached so later edits to the removed row no longer reach this table.
            row.Table = null;
            if (row.Key.Length > 0) _removed.Add(row);
            RecalculateHeights();
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>Yeni kat iki komşu arasına girerken ankrajın bulunduğu taraf yerinde kalır;
    /// öbür taraftaki katlar kat yüksekliği kadar kaydırılır.</summary>
    private LevelRow Insert(LevelRow? lower, LevelRow? upper, double storeyHeightMm)
    {
        _busy = true;
        try
        {
            double elevation;
            if (upper is null)
            {
                // Upper is null only when inserting above the top row, where lower is the
                // reference and never null.
                elevation = lower!.ElevationMm + storeyHeightMm;
            }
            else if (lower is null)
            {
                elevation = upper.ElevationMm - storeyHeightMm;
            }
            else
            {
                var index = Rows.IndexOf(lower);
                // Anchor at or below lower: the new row takes upper's elevation and upper and
                // everything above it rise. Otherwise lower and everything below it drop. With
                // 6000/3000/0, the anchor at 0 and a 3000 storey above 3000, the new row sits at
                // 6000 and the top moves to 9000.
                if (Rows.IndexOf(Anchor ?? lower) >= index)
                {
                    elevation = upper.ElevationMm;
                    for (var i = 0; i < index; i++) Rows[i].SetElevationQuietly(Rows[i].ElevationMm + storeyHeightMm);
                }
                else
                {
                    elevation = upper.ElevationMm - storeyHeightMm;
                    for (var i = index; i < Rows.Count; i++) Rows[i].SetElevationQuietly(Rows[i].ElevationMm - storeyHeightMm);
                }
            }

            // An empty Key marks the row as an addition for Plan.
            var row = new LevelRow { Name = UniqueName("YENİ KAT") };
            row.SetElevationQuietly(elevation);
            Attach(row);
            Reorder();
            return row;
        }
        finally
        {
            _busy = false;
        }
    }

    private string UniqueName(string stem)
    {
        // Names are compared trimmed and case-insensitively; if the stem and "stem 2" are taken,
        // "stem 3" is returned.
        var taken = Rows.Select(r => r.Name.Trim()).ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (!taken.Contains(stem)) return stem;
        for (var n = 2; ; n++)
        {
            var candidate = $"{stem} {n}";
            if (!taken.Contains(candidate)) return candidate;
        }
    }

    /// <summary>Revit'a dokunmadan önce tablonun kendi doğrulama kuralları.</summary>
    public IReadOnlyList<LocalizedText> Validate()
    {
        var issues = new List<LocalizedText>();
        // An empty table yields only this issue, because the other checks need rows.
        if (Rows.Count == 0) { issues.Add(new LocalizedText("Tabloda kat yok.", "The table has no levels.")); return issues; }

        foreach (var row in Rows.Where(r => r.Name.Trim().Length == 0))
        {
            var at = row.OriginalName.Length > 0 ? row.OriginalName : Metre(row.ElevationMm);
            issues.Add(new LocalizedText("Kat adı boş olamaz: " + at, "Level name cannot be empty: " + at));
        }
        // Blank names are excluded here because the loop above already reports them.
        foreach (var group in Rows.GroupBy(r => r.Name.Trim(), StringComparer.OrdinalIgnoreCase)
                     .Where(g => g.Key.Length > 0 && g.Count() > 1))
            issues.Add(new LocalizedText("Aynı ad birden çok katta kullanılmış: " + group.Key, "The same name is used by more than one level: " + group.Key));
        // Only neighbours are compared, so these checks rely on the rows being in elevation order.
        // A negative height means a lower row now stands higher, e.g. after an elevation edit
        // without Reorder.
        for (var i = 1; i < Rows.Count; i++)
        {
            if (SameLength(Rows[i - 1].ElevationMm, Rows[i].ElevationMm))
                issues.Add(new LocalizedText(
                    "İki kat aynı kotta: " + Rows[i - 1].Name + " / " + Rows[i].Name + " (" + Metre(Rows[i].ElevationMm) + ")",
                    "Two levels share one elevation: " + Rows[i - 1].Name + " / " + Rows[i].Name + " (" + Metre(Rows[i].ElevationMm) + ")"));
            else if (Rows[i].HeightMm < 0)
                issues.Add(new LocalizedText(
                    Rows[i].Name + " katı üstündeki " + Rows[i - 1].Name + " katının üzerine çıkıyor.",
                    "Level " + Rows[i].Name + " rises above " + Rows[i - 1].Name + ", which sits on top of it."));
        }
        return issues;
    }

    public LevelTablePlan Plan()
    {
        var changes = new List<LevelChange>();
        var unchanged = new List<string>();
        foreach (var row in Rows.Where(r => r.Key.Length > 0))
        {
            var name = row.Name.Trim();
            // The trimmed name is compared and sent, so stray spaces alone do not count as a
            // rename.
            if (row.ElevationChanged || !string.Equals(name, row.OriginalName, StringComparison.Ordinal))
                changes.Add(new LevelChange(row.Key, row.OriginalName, name, row.OriginalElevationMm, row.ElevationMm));
            else
                unchanged.Add(row.OriginalName + " · " + Metre(row.OriginalElevationMm));
        }
        var additions = Rows.Where(r => r.Key.Length == 0).Select(r => new LevelAddition(r.Name.Trim(), r.ElevationMm)).ToList();
        var deletions = _removed.Select(r => new LevelDeletion(r.Key, r.OriginalName, r.OriginalElevationMm, r.ElementCount)).ToList();
        return new LevelTablePlan(changes, unchanged, additions, deletions);
    }

    internal void Attach(LevelRow row)
    {
        row.Table = this;
        Rows.Add(row);
    }

    /// <summary>
    /// 3000 and 3000.4 count as equal; 3000 and 3000.5 do not.
    /// </summary>
    public static bool SameLength(double a, double b) => Math.Abs(a - b) < ToleranceMm;

    /// <summary>Metre cinsinden, işaretli ve iki ondalıklı.</summary>
    public static string Metre(double millimeters)
    {
        var meters = millimeters / 1000d;
        // Values under half a millimetre show as zero. Otherwise 3250 gives "+3,25" and −1200
        // gives "-1,20", the minus sign coming from the formatting.
        if (Math.Abs(meters) < 0.0005) return "±0,00";
        return (meters > 0 ? "+" : "") + meters.ToString("0.00", DisplayCulture);
    }
}
