/*
 * Converts an already computed regulation report into display text. Build returns an ordered list
 * of boxes, each with an id, a title and lines of arithmetic, and LevelTables returns one
 * floor-area table per block. Most figures are read straight from the report, its profile or the
 * parcel. The boxes work out only the intermediate steps they print, such as tier counts, group
 * products, excess units and quotients. One Formatter per call carries both the language and the
 * culture, so labels and number formats always switch together. Verdict lines need the report to
 * hold exactly one check for each code they look up.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GalveTec.Contracts.Localization;

namespace GalveTec.Core.Regulation;

/// <summary>
/// Turns a <see cref="RegulationReport"/> into exhibit calculation boxes — every area the report uses,
/// with the arithmetic that produced it. A reviewer can recompute each number from the boxes alone.
///
/// The wording follows the submission style: "X m² x 0.42 = Y m² ; Y m² > Z m² olduğundan uygun değildir."
/// </summary>
public static class CalculationBoxes
{
    /// <summary>The result boxes, top to bottom.</summary>
    public static IReadOnlyList<CalculationBox> Build(RegulationReport report, RegulationParcel parcel, AppLanguage language)
    {
        // A single Formatter is shared by every box builder, so all boxes in one result use the
        // same language and number culture.
        var f = new Formatter(language);
        // List order is display order: the four headline boxes come first, then the per-level
        // boxes, then the requirement boxes.
        var boxes = new List<CalculationBox>
        {
            TotalConstruction(report, f),
            Taks(report, parcel, f),
            Emsal(report, parcel, f),
            ThirtyPercent(report, f),
        };
        // Adds one FAR box per level, then one 30% box per level that has counted deductions.
        boxes.AddRange(EmsalPerLevel(report, f));
        boxes.AddRange(ThirtyPercentPerLevel(report, f));
        boxes.Add(CommonArea(report, f));
        boxes.Add(Parking(report, f));
        boxes.Add(Shelter(report, f));
        boxes.Add(WaterTank(report, f));
        boxes.Add(Trees(report, parcel, f));
        // Balcony and outbuilding boxes are added only when there is something to show.
        // Outbuilding also calls Verdict with "mustemilat", which needs that check to exist in the
        // report.
        if (report.Units.Any(u => u.BalconyM2 > 0)) boxes.Add(Balcony(report, f));
        if (report.OutbuildingM2 > 0) boxes.Add(Outbuilding(report, f));
        return boxes;
    }

    /// <summary>
    /// Per-level area tables, grouped by block. One table per block — a reviewer reads each block's
    /// floors together, and a two-block project gets two tables instead of one run-on table.
    /// </summary>
    public static IReadOnlyList<CalculationTable> LevelTables(RegulationReport report, AppLanguage language)
    {
        var f = new Formatter(language);
        var tables = new List<CalculationTable>();
        // Blocks that match no levels are skipped, so a project can yield fewer tables than
        // blocks.
        foreach (var block in report.Blocks)
        {
            // Block names are matched case-insensitively under the current thread culture, not the
            // Formatter's culture.
            var rows = report.Levels
                .Where(l => string.Equals(l.Block, block.Block, StringComparison.CurrentCultureIgnoreCase))
                .ToList();
            if (rows.Count == 0) continue;

            string heading = f.L("KAT ALAN TABLOSU", "FLOOR AREA TABLE");
            // With a single block the generic heading is kept; with several, an empty block name
            // marks the floors shared between blocks.
            if (report.Blocks.Count > 1)
            {
                heading = block.Block.Length > 0
                    ? f.L(block.Block + " BLOK KAT ALAN TABLOSU", "BLOCK " + block.Block + " FLOOR AREA TABLE")
                    : f.L("ORTAK KATLAR ALAN TABLOSU", "SHARED FLOORS AREA TABLE");
            }
            // The id becomes "kat-tablosu-A" for block "A", or plain "kat-tablosu" for an empty
            // name. The footer row sums only this block's rows, not the report-wide totals.
            tables.Add(new CalculationTable(
                block.Block.Length > 0 ? "kat-tablosu-" + block.Block : "kat-tablosu",
                heading,
                new[]
                {
                    f.L("KAT", "FLOOR"), f.L("BRÜT ALAN", "GROSS"), f.L("EMSALE DAHİL", "FAR INCL."),
                    f.L("%30 HARİCİ", "30% EXCL."), f.L("ORTAK ALAN", "COMMON"),
                },
                rows.Select(l => new[]
                {
                    l.LevelName, f.M2(l.GrossM2), f.M2(l.EmsalIncludedM2), f.M2(l.ThirtyPercentM2), f.M2(l.CommonAreaM2),
                }).ToList(),
                new[]
                {
                    f.L("TOPLAM", "TOTAL"), f.M2(rows.Sum(l => l.GrossM2)), f.M2(rows.Sum(l => l.EmsalIncludedM2)),
                    f.M2(rows.Sum(l => l.ThirtyPercentM2)), f.M2(rows.Sum(l => l.CommonAreaM2)),
                }));
        }
        return tables;
    }

    private static CalculationBox TotalConstruction(RegulationReport report, Formatter f)
    {
        // One line per level, then a total taken from the report rather than summed from the
        // listed lines.
        var lines = report.Levels.Select(l => LevelLabel(l, report, f) + " " + f.L("ALANI", "AREA") + " = " + f.M2(l.GrossM2)).ToList();
        lines.Add(f.L("TOPLAM", "TOTAL") + " = " + f.M2(report.TotalConstructionM2));
        return new CalculationBox("toplam-insaat", f.L("TOPLAM İNŞAAT ALANI", "TOTAL CONSTRUCTION AREA"), lines);
    }

    private static CalculationBox Taks(RegulationReport report, RegulationParcel parcel, Formatter f)
    {
        var lines = new List<string>();
        // The allowed-footprint line is printed only when the report has that value. The parcel
        // area and TAKS are then force-unwrapped, so both must be set whenever AllowedFootprintM2
        // is. Example: 500 x 0.40 = 200.00 m², printed as "500,00 x 0,40" in Turkish.
        if (report.AllowedFootprintM2 is double allowed)
        {
            lines.Add($"{f.N(parcel.ParcelAreaM2!.Value)} x {f.Ratio(parcel.Taks!.Value)} = {f.M2(allowed)}");
        }
        lines.Add(f.L("TAKS TOPLAM", "FOOTPRINT TOTAL") + " = " + f.M2(report.FootprintM2));
        lines.Add(Verdict(report, "taks", f));
        return new CalculationBox("taks", f.L("TAKS HESABI", "SITE COVERAGE"), lines);
    }

    private static CalculationBox Emsal(RegulationReport report, RegulationParcel parcel, Formatter f)
    {
        var lines = new List<string>();
        // Same rule as for TAKS, with KAKS in place of TAKS. KAKS is printed with N (grouped, two
        // decimals) rather than Ratio.
        if (report.AllowedTotalM2 is double allowed)
        {
            lines.Add($"{f.N(parcel.ParcelAreaM2!.Value)} x {f.N(parcel.Kaks!.Value)} = {f.M2(allowed)}");
        }
        // Only levels with a positive included area appear as addends. The right-hand side is the
        // report's EmsalIncludedM2, not a sum done here.
        var included = report.Levels.Where(l => l.EmsalIncludedM2 > 0).Select(l => f.N(l.EmsalIncludedM2)).ToList();
        if (included.Count > 0)
        {
            lines.Add(string.Join(" + ", included) + " = " + f.M2(report.EmsalIncludedM2));
        }
        lines.Add(Verdict(report, "emsal", f));
        return new CalculationBox("emsal", f.L("EMSAL HESABI", "FLOOR AREA RATIO"), lines);
    }

    private static CalculationBox ThirtyPercent(RegulationReport report, Formatter f)
    {
        var lines = new List<string>();
        // Both the allowed 30% area and the allowed total area must be known. For example,
        // 1,000.00 x 0.30 = 300.00 m².
        if (report.AllowedThirtyPercentM2 is double allowed && report.AllowedTotalM2 is double total)
        {
            lines.Add($"{f.N(total)} x {f.Ratio(report.Profile.ThirtyPercentRatio)} = {f.M2(allowed)}");
        }
        var counted = report.Levels.Where(l => l.ThirtyPercentM2 > 0).Select(l => f.N(l.ThirtyPercentM2)).ToList();
        if (counted.Count > 0)
        {
            lines.Add(string.Join(" + ", counted) + " = " + f.M2(report.ThirtyPercentM2));
        }
        // When the check passes, the fixed compliance sentence replaces the default "A < B" line.
        lines.Add(Verdict(report, "yuzde30", f, f.L("TOPLAM %30 KULLANIMI UYGUNDUR.", "TOTAL 30% USE IS COMPLIANT.")));
        return new CalculationBox("yuzde30", f.L("%30 HESABI", "30 PERCENT RULE"), lines);
    }

    private static IEnumerable<CalculationBox> EmsalPerLevel(RegulationReport report, Formatter f)
    {
        foreach (var level in report.Levels)
        {
            // Lists every deduction whose FAR status is anything other than Dahil under the gross
            // area, so a reader sees what was taken out.
            var deducted = level.Deductions.Where(d => d.Emsal != EmsalStatus.Dahil).ToList();
            var lines = new List<string> { f.L("BRÜT ALAN", "GROSS AREA") + " = " + f.M2(level.GrossM2) };
            lines.AddRange(deducted.Select(d => d.KindLabel.ToUpper(f.Culture) + " = " + f.M2(d.AreaM2)));

            // Adds the note when a basement counts nothing towards FAR but its listed deductions
            // do not cover its gross area. It explains the uncovered remainder. Example: gross
            // 120, deductions 20, included 0 adds the note.
            if (level.Kind == LevelKind.Basement && level.EmsalIncludedM2 == 0 && deducted.Sum(d => d.AreaM2) < level.GrossM2)
            {
                lines.Add(f.L(
                    "Bağımsız bölümü olmayan bodrum kat emsale girmez.",
                    "Basement without units is outside FAR."));
            }
            lines.Add(f.L("EMSALE DAHİL", "FAR INCLUDED") + " = " + f.M2(level.EmsalIncludedM2));

            // The block name is put into the id when present, so ids stay distinct across blocks
            // that share level keys.
            string id = level.Block.Length > 0 ? "emsal-" + level.Block + "-" + level.LevelKey : "emsal-" + level.LevelKey;
            yield return new CalculationBox(id, LevelLabel(level, report, f) + " " + f.L("EMSAL HESABI", "FAR CALCULATION"), lines);
        }
    }

    private static IEnumerable<CalculationBox> ThirtyPercentPerLevel(RegulationReport report, Formatter f)
    {
        foreach (var level in report.Levels)
        {
            // Levels without counted deductions produce no box at all.
            var counted = level.Deductions.Where(d => d.CountsTowardsThirtyPercent).ToList();
            if (counted.Count == 0) continue;

            // The per-level total comes from ThirtyPercentM2 on the level, not from summing the
            // listed deductions.
            var lines = counted.Select(d => d.KindLabel.ToUpper(f.Culture) + " = " + f.M2(d.AreaM2)).ToList();
            lines.Add(f.L("TOPLAM", "TOTAL") + " = " + f.M2(level.ThirtyPercentM2));
            string id = level.Block.Length > 0 ? "yuzde30-" + level.Block + "-" + level.LevelKey : "yuzde30-" + level.LevelKey;
            yield return new CalculationBox(id, LevelLabel(level, report, f) + " " + f.L("%30 HESABI", "30% CALCULATION"), lines);
        }
    }

    private static CalculationBox CommonArea(RegulationReport report, Formatter f)
    {
        var lines = new List<string>();
        // The first line names the contributing levels and the second gives their areas in the
        // same order, ending in the report's TotalCommonM2.
        var shared = report.Levels.Where(l => l.CommonAreaM2 > 0).ToList();
        if (shared.Count > 0)
        {
            lines.Add(string.Join(" + ", shared.Select(l => LevelLabel(l, report, f))) + " = " + f.L("TOPLAM ORTAK ALAN", "TOTAL COMMON AREA"));
            lines.Add(string.Join(" + ", shared.Select(l => f.N(l.CommonAreaM2))) + " = " + f.M2(report.TotalCommonM2));
        }

        // With several blocks, each block's common area and unit count is listed. Blocks with zero
        // units are skipped, and per-unit shares are left to the unit list.
        if (report.Blocks.Count > 1)
        {
            // Per-block denominators — each block's common area, and how many units it splits.
            foreach (var block in report.Blocks.Where(b => b.UnitCount > 0))
            {
                lines.Add(f.L(
                    $"{block.Block} blok: {f.M2(block.CommonM2)} ortak alan / {block.UnitCount} bağımsız bölüm",
                    $"Block {block.Block}: {f.M2(block.CommonM2)} common / {block.UnitCount} units"));
            }
            lines.Add(f.L(
                "Blokların ortak alanı bütün bağımsız bölümlere eşit bölünür; paylar bağımsız bölüm listesindedir.",
                "Shared areas are split equally among all units; shares are in the unit list."));
        }
        else if (report.Units.Count > 0)
        {
            // This branch runs when there is one block or none and at least one unit. Example:
            // 240.00 / 8 is printed with the report's CommonSharePerUnitM2, here 30.00 m².
            lines.Add(f.L(
                $"Toplam {report.Units.Count} adet Bağımsız Bölüm bulunduğundan; {f.M2(report.TotalCommonM2)} ortak alan / {report.Units.Count} = {f.M2(report.CommonSharePerUnitM2)} olarak bulunur.",
                $"With {report.Units.Count} units, {f.M2(report.TotalCommonM2)} common area / {report.Units.Count} = {f.M2(report.CommonSharePerUnitM2)}."));
        }
        return new CalculationBox("ortak-alan", f.L("ORTAK ALAN HESABI", "COMMON AREA"), lines);
    }

    private static CalculationBox Parking(RegulationReport report, Formatter f)
    {
        var lines = new List<string>();
        var profile = report.Profile.Parking;

        var residential = report.Units.Where(u => u.IsResidential).ToList();
        if (residential.Count > 0)
        {
            lines.Add(f.L("MESKEN İÇİN", "RESIDENTIAL"));
            // Tiers are walked in profile order, and each tier's lower bound is the previous
            // tier's maximum. The counts therefore split units correctly only when the profile
            // lists maxima in ascending order, with any open-ended tier last.
            double? lower = null;
            foreach (var tier in profile.Residential)
            {
                // A unit counts when it is strictly above the lower bound and at or below the
                // maximum, with a 1e-9 tolerance. With maxima 100 then none, a 100 m² unit falls
                // in the first tier and a 100.5 m² unit in the second.
                int count = residential.Count(u => (!lower.HasValue || u.TotalGrossM2 > lower) && (!tier.MaxGrossM2.HasValue || u.TotalGrossM2 <= tier.MaxGrossM2 + 1e-9));
                string range = tier.MaxGrossM2 is double max
                    ? (lower is double low ? f.L(f.N(low) + " ile " + f.N(max) + " m² arası", "between " + f.N(low) + " and " + f.N(max) + " m²") : f.L(f.N(max) + " m²'den küçük", "under " + f.N(max) + " m²"))
                    : (lower is double from ? f.L(f.N(from) + " m²'den büyük", "over " + f.N(from) + " m²") : f.L("her daire", "every unit"));
                // The per-tier quotient is printed as computed. The rounded requirement shown
                // later comes from report.Parking.RequiredSpaces.
                lines.Add(f.L(
                    $"Daireler {range} her {f.N0(tier.UnitsPerSpace)} daireye 1 oto: {count} daire / {f.N0(tier.UnitsPerSpace)} = {f.N(count / tier.UnitsPerSpace)} adet",
                    $"Units {range}, one space per {f.N0(tier.UnitsPerSpace)} units: {count} / {f.N0(tier.UnitsPerSpace)} = {f.N(count / tier.UnitsPerSpace)}"));
                // After an open-ended tier the lower bound resets to null, so any tier listed
                // after it counts from zero again.
                lower = tier.MaxGrossM2;
            }
        }

        var commercial = report.Units.Where(u => !u.IsResidential).ToList();
        if (commercial.Count > 0)
        {
            lines.Add(f.L("DÜKKAN İÇİN", "COMMERCIAL"));
            // The commercial gross total is divided by the profile's area per space; the printed
            // result is the report's CommercialSpaces.
            lines.Add($"{f.N(commercial.Sum(u => u.TotalGrossM2))} / {f.N0(profile.CommercialM2PerSpace)} = {f.N(report.Parking.CommercialSpaces)} {f.L("adet", "spaces")}");
        }

        lines.Add(f.L($"Toplam: {report.Parking.RequiredSpaces} adet otopark gereklidir.", $"Total: {report.Parking.RequiredSpaces} parking spaces required."));
        if (report.Parking.ProvidedSpaces is int provided)
        {
            lines.Add(f.L($"{provided} adet otopark vaziyet planında gösterilmiştir.", $"{provided} spaces shown on the site plan."));
        }
        return new CalculationBox("otopark", f.L("OTOPARK HESABI", "PARKING"), lines);
    }

    private static CalculationBox Shelter(RegulationReport report, Formatter f)
    {
        var lines = new List<string>();
        // Tiers are sorted by bedroom count. A unit joins the first tier with at least its bedroom
        // count, or the largest tier if none is big enough. With no tiers every key is null and
        // all units are filtered out.
        var tiers = report.Profile.Shelter.Residential.OrderBy(t => t.Bedrooms).ToList();

        var residential = report.Units.Where(u => u.IsResidential).ToList();
        var largest = tiers.LastOrDefault();
        foreach (var group in residential.GroupBy(u => tiers.FirstOrDefault(t => t.Bedrooms >= u.Bedrooms) ?? largest).Where(g => g.Key is not null))
        {
            var tier = group.Key!;
            // The "and larger" label appears only on the largest tier, and only when it actually
            // holds units above its bedroom count. With tiers 1, 2 and 3, a four-bedroom unit is
            // grouped under "3+1 and larger".
            string label = ReferenceEquals(tier, largest) && group.Any(u => u.Bedrooms > tier.Bedrooms)
                ? f.L($"{tier.Bedrooms}+1 ve üstü", $"{tier.Bedrooms}+1 and larger")
                : $"{tier.Bedrooms}+1";
            lines.Add(f.L(
                $"{label} her daire için {f.N(tier.M2PerUnit)} m²: {group.Count()} x {f.N(tier.M2PerUnit)} = {f.M2(group.Count() * tier.M2PerUnit)}",
                $"{label} units {f.N(tier.M2PerUnit)} m² each: {group.Count()} x {f.N(tier.M2PerUnit)} = {f.M2(group.Count() * tier.M2PerUnit)}"));
        }

        var commercial = report.Units.Where(u => !u.IsResidential).ToList();
        if (commercial.Count > 0)
        {
            // The Turkish line lists each commercial unit's area before the sum; the English line
            // shows only the sum.
            lines.Add(f.L(
                "DÜKKAN İÇİN: " + string.Join(" + ", commercial.Select(u => f.N(u.TotalGrossM2))) + " = " + f.N(commercial.Sum(u => u.TotalGrossM2)) + " / " + f.N0(report.Profile.Shelter.CommercialM2Divisor) + " = " + f.M2(report.Shelter.CommercialM2),
                "COMMERCIAL: " + f.N(commercial.Sum(u => u.TotalGrossM2)) + " / " + f.N0(report.Profile.Shelter.CommercialM2Divisor) + " = " + f.M2(report.Shelter.CommercialM2)));
        }

        // The required and provided areas come from the report. A provided area of zero or less
        // adds no second line.
        lines.Add(f.L(f.M2(report.Shelter.RequiredM2) + " sığınak alanı gereklidir.", f.M2(report.Shelter.RequiredM2) + " shelter area required."));
        if (report.Shelter.ProvidedM2 > 0)
        {
            lines.Add(f.L(f.M2(report.Shelter.ProvidedM2) + " sığınak alanı planda gösterilmiştir.", f.M2(report.Shelter.ProvidedM2) + " shelter area shown on the plan."));
        }
        return new CalculationBox("siginak", f.L("SIĞINAK HESABI", "SHELTER"), lines);
    }

    private static CalculationBox WaterTank(RegulationReport report, Formatter f)
    {
        var profile = report.Profile.WaterTank;
        // Units at or below the threshold add nothing. Example: 12 units with a threshold of 10
        // gives 2 x the per-unit volume, plus the base volume.
        int above = Math.Max(0, report.WaterTank.UnitCount - profile.UnitThreshold);
        return new CalculationBox("su-deposu", f.L("SU DEPOSU HESABI", "WATER TANK"), new[]
        {
            f.L(
                $"Toplam {report.WaterTank.UnitCount} bağımsız bölüm; {profile.UnitThreshold} bağımsızdan sonra her bağımsız için {f.N(profile.M3PerUnitAbove)} m³ depo konulmalıdır.",
                $"{report.WaterTank.UnitCount} units; {f.N(profile.M3PerUnitAbove)} m³ per unit above {profile.UnitThreshold}."),
            $"{above} x {f.N(profile.M3PerUnitAbove)} = {f.N(above * profile.M3PerUnitAbove)} m³ + {f.N(profile.BaseM3)} m³ = {f.N(report.WaterTank.RequiredM3)} m³",
        });
    }

    private static CalculationBox Trees(RegulationReport report, RegulationParcel parcel, Formatter f)
    {
        var lines = new List<string>();
        // The free-area line needs the parcel area. The quotient is printed unrounded, while the
        // tree count on the next line is the report's RequiredTrees.
        if (parcel.ParcelAreaM2 is double area)
        {
            lines.Add(f.L(
                $"Arsa alanı: {f.N(area)} m² − {f.N(report.FootprintM2)} m² = {f.N(report.Trees.FreeAreaM2)} m² / {f.N0(report.Profile.M2PerTree)} = {f.N(report.Trees.FreeAreaM2 / report.Profile.M2PerTree)}",
                $"Parcel: {f.N(area)} m² − {f.N(report.FootprintM2)} m² = {f.N(report.Trees.FreeAreaM2)} m² / {f.N0(report.Profile.M2PerTree)} = {f.N(report.Trees.FreeAreaM2 / report.Profile.M2PerTree)}"));
        }
        lines.Add(f.L($"{report.Trees.RequiredTrees} ağaç vaziyet planında gösterilmiştir.", $"{report.Trees.RequiredTrees} trees shown on the site plan."));
        return new CalculationBox("agac", f.L("AĞAÇ HESABI", "TREES"), lines);
    }

    private static CalculationBox Balcony(RegulationReport report, Formatter f)
    {
        double ratio = report.Profile.BalconyMaxRatioOfNet;
        var lines = report.Units.Where(u => u.BalconyM2 > 0).Select(u =>
        {
            // Each balcony limit is the unit's net area times the profile ratio. ">" is printed
            // when the balcony is within the limit (1e-6 tolerance), "<" when it exceeds it.
            // Example: 80.00 x 0.15 = 12.00 m² > 10.00 m².
            double max = u.NetM2 * ratio;
            return f.L(
                $"{u.Label} NOLU DAİRE {f.N(u.NetM2)} m² x {f.Ratio(ratio)} = {f.N(max)} m² {(u.BalconyM2 <= max + 1e-6 ? ">" : "<")} {f.N(u.BalconyM2)} m²",
                $"UNIT {u.Label} {f.N(u.NetM2)} m² x {f.Ratio(ratio)} = {f.N(max)} m² {(u.BalconyM2 <= max + 1e-6 ? ">" : "<")} {f.N(u.BalconyM2)} m²");
        }).ToList();
        return new CalculationBox("balkon", f.L("BALKON HESABI", "BALCONIES"), lines);
    }

    private static CalculationBox Outbuilding(RegulationReport report, Formatter f)
    {
        // On a pass this prints the profile maximum against the actual area instead of the default
        // "A < B" line.
        string verdict = Verdict(report, "mustemilat", f, f.M2(report.Profile.OutbuildingMaxM2) + " > " + f.M2(report.OutbuildingM2) + " " + f.L("UYGUNDUR.", "COMPLIANT."));
        return new CalculationBox("mustemilat", f.L("MÜŞTEMİLAT HESABI", "OUTBUILDINGS"), new[] { verdict });
    }

    /// <summary>"A > B" + "; not compliant", or a compliance line where one reads better than a peer of "A < B".</summary>
    private static string Verdict(RegulationReport report, string code, Formatter f, string? compliantText = null)
    {
        // Single throws when no check, or more than one check, carries this code.
        var check = report.Checks.Single(c => c.Code == code);
        // A check with no allowed value gets a "not checked" line, whatever Passes holds.
        if (check.AllowedValue is not double allowed) return f.L("Sınır bilinmediğinden denetlenemedi.", "Limit unknown; not checked.");

        // A null Passes is treated the same as false, so an undecided check reads as not
        // compliant.
        if (check.Passes != true)
        {
            return f.L(
                f.M2(check.ActualValue) + " > " + f.M2(allowed) + " OLDUĞUNDAN UYGUN DEĞİLDİR.",
                f.M2(check.ActualValue) + " > " + f.M2(allowed) + "; NOT COMPLIANT.");
        }
        return compliantText ?? f.L(f.M2(check.ActualValue) + " < " + f.M2(allowed) + " OLDUĞUNDAN UYGUNDUR.", f.M2(check.ActualValue) + " < " + f.M2(allowed) + "; COMPLIANT.");
    }

    private static string LevelLabel(LevelRow level, RegulationReport report, Formatter f)
    {
        // Names are upper-cased in the Formatter's culture. Block prefixes are added only when the
        // report has more than one block, and an empty block name reads as shared.
        string name = level.LevelName.ToUpper(f.Culture);
        if (report.Blocks.Count <= 1) return name;
        return level.Block.Length > 0
            ? level.Block.ToUpper(f.Culture) + " " + f.L("BLOK", "BLOCK") + " " + name
            : f.L("ORTAK", "SHARED") + " " + name;
    }

    /// <summary>
    /// Holds the language choice together with the number and casing culture it implies. Every
    /// label and number in the boxes goes through it.
    /// </summary>
    private sealed class Formatter
    {
        private readonly AppLanguage _language;
        /// <summary>
        /// Turkish uses tr-TR, which puts a comma before decimals and maps "i" to "İ" in ToUpper.
        /// English uses the invariant culture.
        /// </summary>
        public Formatter(AppLanguage language) { _language = language; Culture = _language == AppLanguage.Turkish ? CultureInfo.GetCultureInfo("tr-TR") : CultureInfo.InvariantCulture; }
        public CultureInfo Culture { get; }
        public string L(string tr, string en) => _language == AppLanguage.Turkish ? tr : en;
        /// <summary>
        /// N2 gives group separators and two decimals, and N0 rounds to a whole number. Ratio keeps
        /// two decimals with no grouping.
        /// </summary>
        public string N(double value) => value.ToString("N2", Culture);
        public string N0(double value) => value.ToString("N0", Culture);
        public string M2(double value) => N(value) + " m²";
        public string Ratio(double value) => value.ToString("0.00", Culture);
    }
}
