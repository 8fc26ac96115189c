/*
 * Records the lock and equal-spacing constraints on dimensions that reference two or more levels,
 * so levels can be moved freely and the constraints put back afterwards. Scan builds the entries,
 * Release clears their constraints, and Restore re-applies them to the same dimension and segment
 * objects. Before re-applying equal spacing, Restore checks whether the level gaps are still
 * equal. Revit errors on a single dimension are swallowed, so one bad dimension never stops the
 * others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace GalveTec.Revit.Adapter.Services;

/// <summary>
/// Kotlara bağlı ölçülerdeki kilit ve eşit aralık kısıtlarını saklar,
/// gevşetir ve sonradan geri kurar.
/// </summary>
public sealed class LevelConstraints
{
    /// <summary>
    /// Used by GapsStillEqual. For example, gaps of 10.000 and 10.0015 ft pass, but 10.000 and
    /// 10.003 ft fail.
    /// </summary>
    private const double EqualityToleranceFeet = 0.002; // ~0.6 mm

    private readonly Document _document;
    private readonly List<Entry> _entries;

    /// <summary>
    /// Private, so instances only come from Scan.
    /// </summary>
    private LevelConstraints(Document document, List<Entry> entries)
    {
        _document = document;
        _entries = entries;
    }

    /// <summary>
    /// En az iki kota bağlı ve kilitli ya da eşit aralıklı ölçüleri toplar.
    /// </summary>
    public static LevelConstraints Scan(Document document)
    {
        var entries = new List<Entry>();
        // Collects dimensions from every view in the document, not only the active one.
        foreach (var element in new FilteredElementCollector(document).OfClass(typeof(Dimension)))
        {
            if (element is not Dimension dimension)
            {
                continue;
            }
            try
            {
                // Distinct makes two references to the same level count once. Such a dimension has
                // a count of 1 and is skipped.
                var levelIds = dimension.References.Cast<Reference>()
                    .Select(reference => reference.ElementId)
                    .Where(id => document.GetElement(id) is Level)
                    .Distinct()
                    .ToList();
                if (levelIds.Count < 2)
                {
                    continue; // seviye ölçüsü değil
                }

                var lockedSegments = Segments(dimension).Where(segment => segment.IsLocked).ToList();
                // The whole-dimension lock is read only when no segment is locked, so segment
                // locks take precedence when both exist.
                var wholeLocked = lockedSegments.Count == 0 && SafeIsLocked(dimension);
                var equal = SafeAreSegmentsEqual(dimension);
                if (lockedSegments.Count == 0 && !wholeLocked && !equal)
                {
                    continue; // kısıtı yok, dokunma
                }

                // The view name falls back to "?" when the owner view id does not resolve to a
                // View.
                entries.Add(new Entry(
                    dimension,
                    levelIds,
                    lockedSegments,
                    wholeLocked,
                    equal,
                    (document.GetElement(dimension.OwnerViewId) as View)?.Name ?? "?"));
            }
            catch (Autodesk.Revit.Exceptions.ApplicationException)
            {
                // Okuma başarısızsa olduğu gibi bırak.
            }
        }

        return new LevelConstraints(document, entries);
    }

    public bool Any => _entries.Count > 0;
    public int Count => _entries.Count;

    /// <summary>
    /// Each line reads like "Plan 1: 3 levels, locked + equal spacing (EQ)". The parts list is
    /// never empty, because Scan keeps only constrained dimensions.
    /// </summary>
    public IReadOnlyList<string> Describe(bool turkish)
    {
        return _entries.Select(e =>
        {
            var parts = new List<string>();
            if (e.WholeLocked || e.LockedSegments.Count > 0)
            {
                parts.Add(turkish ? "kilitli" : "locked");
            }
            if (e.Equal)
            {
                parts.Add(turkish ? "eşit aralık (EQ)" : "equal spacing (EQ)");
            }
            return $"{e.ViewName}: {e.LevelIds.Count} {(turkish ? "kot" : "levels")}, {string.Join(" + ", parts)}";
        }).ToList().AsReadOnly();
    }

    /// <summary>Konsola yapıştırılacak tam döküm.</summary>
    public string Dump()
    {
        // The text is always Turkish, whatever the UI language, and entries are separated by " |
        // ".
        return _entries.Count == 0
            ? "kot kısıtı bulunamadı"
            : string.Join(" | ", _entries.Select(e =>
                $"ölçü {e.Dimension.Id.Value} [{e.ViewName}] kotlar={string.Join(",", e.LevelIds.Select(i => i.Value))}" +
                $" kilitliParça={e.LockedSegments.Count} tümKilit={e.WholeLocked} EQ={e.Equal}"));
    }

    /// <summary>Kotlar sürüklenebilsin diye kısıtlar gevşetilir; gevşetilen ölçü sayısını döner.</summary>
    public int Release()
    {
        var released = 0;
        foreach (var entry in _entries)
        {
            try
            {
                // Unlocks segments, then the whole lock, then EQ. An exception midway keeps the
                // steps already done, and that dimension is not counted.
                foreach (var segment in entry.LockedSegments)
                {
                    segment.IsLocked = false;
                }

                if (entry.WholeLocked)
                {
                    entry.Dimension.IsLocked = false;
                }
                if (entry.Equal)
                {
                    entry.Dimension.AreSegmentsEqual = false;
                }
                released++;
            }
            catch (Autodesk.Revit.Exceptions.ApplicationException)
            {
                // Gevşetilemeyen ölçü atlanır.
            }
        }

        return released;
    }

    /// <summary>
    /// Kısıtları saklandığı gibi geri koyar. EQ için aradaki elevasyon farklarının
    /// hâlâ eşit olup olmadığı denetlenir; eşit değilse o ölçünün EQ'su atlanır ve sayılır.
    /// </summary>
    public (int Restored, int EqualRestored, int EqualSkipped) Restore()
    {
        var restored = 0;
        var equalRestored = 0;
        var equalSkipped = 0;
        foreach (var entry in _entries)
        {
            // A dimension deleted since Scan is skipped without being counted.
            if (!entry.Dimension.IsValidObject)
            {
                continue; // ölçü artık yok
            }
            try
            {
                // EQ is re-applied before the locks, and only when the current level gaps still
                // match.
                if (entry.Equal)
                {
                    if (GapsStillEqual(entry))
                    {
                        entry.Dimension.AreSegmentsEqual = true;
                        equalRestored++;
                    }
                    else
                    {
                        equalSkipped++;
                    }
                }

                foreach (var segment in entry.LockedSegments)
                {
                    segment.IsLocked = true;
                }

                if (entry.WholeLocked)
                {
                    entry.Dimension.IsLocked = true;
                }
                // Only dimensions with locks count here; EQ outcomes are counted separately, so an
                // EQ-only dimension adds nothing to restored.
                if (entry.WholeLocked || entry.LockedSegments.Count > 0)
                {
                    restored++;
                }
            }
            catch (Autodesk.Revit.Exceptions.ApplicationException)
            {
                // Kısıt kurulamadı; ölçü olduğu gibi bırakılır.
            }
        }

        return (restored, equalRestored, equalSkipped);
    }

    private bool GapsStillEqual(Entry entry)
    {
        // Deleted levels drop out through OfType, and sorting makes the gaps consecutive. For
        // example, elevations 0, 10 and 20.001 give gaps 10 and 10.001, which differ by 0.001, so
        // the result is true.
        var elevations = entry.LevelIds
            .Select(id => _document.GetElement(id))
            .OfType<Level>()
            .Select(level => level.Elevation)
            .OrderBy(e => e)
            .ToList();
        if (elevations.Count < 3)
        {
            return true; // iki seviye arasında eşitlik ölçüsü pek anlamsız, EQ güvenli kurulur
        }

        var gap = elevations[1] - elevations[0];
        for (var i = 2; i < elevations.Count; i++)
        {
            if (Math.Abs((elevations[i] - elevations[i - 1]) - gap) > EqualityToleranceFeet)
            {
                return false;
            }
        }

        return true;
    }

    private static IEnumerable<DimensionSegment> Segments(Dimension dimension)
    {
        // Returns an empty sequence when reading fails or the array has no segments, as with a
        // single-segment dimension.
        DimensionSegmentArray array = null;
        try
        {
            array = dimension.Segments;
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException)
        {
            // Segment okunamadı; kilitli parça olmadan tarama sürer.
        }

        return array is not null && array.Size > 0
            ? array.Cast<DimensionSegment>()
            : Array.Empty<DimensionSegment>();
    }

    /// <summary>
    /// A read failure returns false, so Scan treats that constraint as absent.
    /// </summary>
    private static bool SafeIsLocked(Dimension dimension)
    {
        try
        {
            return dimension.IsLocked;
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException)
        {
            return false;
        }
    }

    /// <summary>
    /// Like SafeIsLocked, a read failure counts as not equal.
    /// </summary>
    private static bool SafeAreSegmentsEqual(Dimension dimension)
    {
        try
        {
            return dimension.AreSegmentsEqual;
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException)
        {
            return false;
        }
    }

    /// <summary>
    /// Holds live Revit objects from Scan, so Restore relocks exactly the segments that were
    /// locked, without looking them up again.
    /// </summary>
    private sealed record Entry(
        Dimension Dimension,
        List<ElementId> LevelIds,
        List<DimensionSegment> LockedSegments,
        bool WholeLocked,
        bool Equal,
        string ViewName)
    {
    }
}
