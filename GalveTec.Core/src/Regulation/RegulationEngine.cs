/*
 * Turns a project's rooms, levels and parcel figures into one regulation report. Calculate first
 * resolves every room once, then builds a LevelRow for each level and block scope through LevelOf.
 * It then groups rooms into units through UnitsOf, which hands the sorted units to
 * ShareCommonArea, and that step reads the common areas from the level rows already built.
 * Parking, shelter, water tank and trees are derived from the units and the parcel, and Check
 * compares them with their limits. Every step appends to one shared findings list, which is sorted
 * by severity only at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GalveTec.Contracts.Localization;

namespace GalveTec.Core.Regulation;

/// <summary>
/// Computes the regulation figures of a project: level and block areas, site coverage,
/// floor area ratio, the 30 % rule, independent units with their common-area shares,
/// parking, shelter, water tank and trees, together with the findings they raise.
/// </summary>
public static class RegulationEngine
{
    /// <summary>
    /// Serves both the case-insensitive block and entrance comparisons and the number formatting in
    /// messages. Turkish casing maps "I" to "ı", so lower-casing with this culture differs from the
    /// invariant culture.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Turkish =
        System.Globalization.CultureInfo.GetCultureInfo("tr-TR");
    /// <summary>
    /// Lets "a" and "A" name the same block when blocks are listed, compared, grouped and sorted.
    /// </summary>
    private static readonly StringComparer TurkishComparer =
        StringComparer.Create(Turkish, ignoreCase: true);

    /// <summary>A mahal with its resolved kind, rule area and block. Pure data.</summary>
    private sealed record ResolvedRoom(
        RegulationRoom Room,
        AreaKind? Kind,
        double GrossM2,
        bool HasGeometry)
    {
        /// <summary>
        /// Null and blank blocks both become "", and the empty string means "no block" throughout
        /// the engine.
        /// </summary>
        public string Block => Room.Block?.Trim() ?? "";
        public string Entrance => Room.Entrance?.Trim() ?? "";
        public bool HasUnit => !string.IsNullOrWhiteSpace(Room.UnitNo);
        /// <summary>
        /// A room counts as a plain unit room only when it carries a unit number and the classifier
        /// gave it no kind.
        /// </summary>
        public bool IsUnitRoom => HasUnit && Kind is null; // net, counts towards the unit's rooms
        /// <summary>
        /// Annexes and balconies need a unit number; a balcony or annex kind without one falls
        /// under IsCommon instead.
        /// </summary>
        public bool IsAnnex => HasUnit && (Kind?.IsUnitAnnex ?? false);
        public bool IsBalcony => HasUnit && (Kind?.IsBalcony ?? false);
        /// <summary>
        /// Any room without a unit number is common, whatever its kind, including shelters and
        /// outbuildings.
        /// </summary>
        public bool IsCommon => !HasUnit;
    }

    /// <summary>
    /// Level rows must exist before UnitsOf runs, because common-area sharing reads their
    /// CommonAreaM2.
    /// </summary>
    public static RegulationReport Calculate(RegulationInput input, RegulationProfile profile)
    {
        var findings = new List<Finding>();
        // Resolving up front runs classification and the gross-area calculation once per room, so
        // later filters reuse the results.
        var rooms = input.Rooms.Select(r => Resolve(r, profile)).ToList();

        // Only unit rooms and annexes are reported, because their gross feeds unit totals. Common
        // rooms without geometry also fall back to net area, but without a warning.
        var withoutGeometry = rooms.Where(r => !r.HasGeometry && (r.IsUnitRoom || r.IsAnnex)).ToList();
        if (withoutGeometry.Count > 0)
        {
            findings.Add(new Finding(
                FindingSeverity.Warning,
                "brut-geometri-yok",
                new LocalizedText(
                    $"{withoutGeometry.Count} mahalin sınır geometrisi yok; brüt alanı net alınmıştır.",
                    $"{withoutGeometry.Count} rooms have no boundary geometry; gross area taken as net."),
                "Brüt = net + duvar payı",
                withoutGeometry.Select(r => r.Room.Key).ToList()));
        }

        // Blocks come from both room tags and per-block level areas. Blanks are dropped and
        // duplicates merged case-insensitively, keeping the first spelling met. Rooms "A", "a" and
        // a level key "B" give ["A", "B"].
        var blocks = rooms.Select(r => r.Block)
            .Concat(input.Levels.SelectMany(l => l.GrossByBlock?.Keys ?? Array.Empty<string>()))
            .Where(b => b.Length > 0)
            .Distinct(TurkishComparer)
            .OrderBy(b => b, TurkishComparer)
            .ToList();
        // Without blocks, every level has a single scope "" that covers the whole level.
        var hasBlocks = blocks.Count > 0;

        var levels = new List<LevelRow>();
        foreach (var level in input.Levels.OrderBy(l => l.Order))
        {
            // With blocks, an extra "" scope is appended last, which catches rooms that carry no
            // block on a level split into blocks.
            var scopes = hasBlocks ? blocks.Append("") : new[] { "" };
            var perBlock = new List<LevelRow>();
            foreach (var block in scopes)
            {
                var onLevel = rooms.Where(r => r.Room.LevelKey == level.Key
                    && TurkishComparer.Equals(r.Block, block)).ToList();
                // Without blocks, the level's own gross area applies. With blocks, only the
                // GrossByBlock entry for this scope applies, so the "" scope gets a given area
                // only if the dictionary has a "" key.
                double? given = !hasBlocks ? level.GrossAreaM2
                    : level.GrossByBlock is not null && level.GrossByBlock.TryGetValue(block, out var g) ? g
                    : null;
                // Scopes with neither rooms nor a given area produce no row, so named blocks
                // absent from a level add nothing to it.
                if (onLevel.Count == 0 && given is null) continue;
                perBlock.Add(LevelOf(level, block, onLevel, given, profile, findings));
            }

            // The blocks of a level should add up to the level's own gross area;
            // a mismatch is worth saying.
            if (hasBlocks && level.GrossAreaM2 is { } levelGross && perBlock.Count > 0)
            {
                var blockSum = perBlock.Sum(r => r.GrossM2);
                // The tolerance is the larger of 1 m² and 2 %. A level of 400 m² allows 8 m², so a
                // block sum of 390 m² (off by 10) raises the warning.
                if (Math.Abs(levelGross - blockSum) > Math.Max(1, levelGross * 0.02))
                {
                    findings.Add(new Finding(
                        FindingSeverity.Warning,
                        "blok-brut-fark",
                        new LocalizedText(
                            $"{level.Name}: blokların brüt toplamı {Number(blockSum)} m², " +
                            $"katın döşeme alanı {Number(levelGross)} m².",
                            $"{level.Name}: block gross total {Number(blockSum)} m², " +
                            $"level floor area {Number(levelGross)} m²."),
                        "Her döşeme bir bloğa ait olmalı"));
                }
            }
            // Rows end up in level order, then in block order, with the blockless scope last
            // within each level.
            levels.AddRange(perBlock);
        }

        var grossTotal = levels.Sum(l => l.GrossM2);
        var emsalTotal = levels.Sum(l => l.EmsalIncludedM2);
        var thirtyTotal = levels.Sum(l => l.ThirtyPercentM2);
        var commonTotal = levels.Sum(l => l.CommonAreaM2);

        // A level split into blocks yields one ground row per block, which is why the multi-ground
        // test below counts distinct level keys rather than rows.
        var ground = levels.Where(l => l.Kind == LevelKind.Ground).ToList();
        if (ground.Count == 0)
        {
            findings.Add(new Finding(
                FindingSeverity.Error,
                "zemin-kat-yok",
                new LocalizedText("Zemin kat bulunamadı; TAKS hesaplanamadı.", "No ground floor found; site coverage could not be computed."),
                "TAKS = zemin kat taban alanı / parsel alanı"));
        }
        else if (ground.Select(l => l.LevelKey).Distinct().Count() > 1)
        {
            findings.Add(new Finding(
                FindingSeverity.Warning,
                "zemin-kat-coklu",
                new LocalizedText("Birden çok zemin kat var; taban alanları toplandı.", "More than one ground floor; footprints were summed."),
                "TAKS"));
        }

        // Only ground rows carry a footprint, so the null fallback adds nothing. Footprints of
        // several ground rows or blocks are summed.
        var footprint = ground.Sum(l => l.FootprintM2 ?? 0);

        var units = UnitsOf(rooms, input.Levels, levels, hasBlocks, profile, findings);
        // Zero units gives 0 instead of dividing by zero. 300 m² of common area over 12 units
        // gives 25 m².
        var avgUnit = units.Count == 0 ? 0 : commonTotal / units.Count;

        // There is one summary per scope, as in the level loop. The filter keeps named blocks
        // always but drops the blockless "" scope when blocks exist and it has no construction
        // area and no units.
        var scopeNames = hasBlocks ? blocks.Append("") : new[] { "" };
        var blockSummaries = scopeNames
            .Select(block => new BlockSummary(
                block,
                units.Count(u => TurkishComparer.Equals(u.Block, block)),
                levels.Where(l => TurkishComparer.Equals(l.Block, block)).Sum(l => l.GrossM2),
                levels.Where(l => TurkishComparer.Equals(l.Block, block)).Sum(l => l.EmsalIncludedM2),
                levels.Where(l => TurkishComparer.Equals(l.Block, block)).Sum(l => l.ThirtyPercentM2),
                levels.Where(l => TurkishComparer.Equals(l.Block, block) && l.Kind == LevelKind.Ground)
                    .Sum(l => l.FootprintM2 ?? 0),
                levels.Where(l => TurkishComparer.Equals(l.Block, block)).Sum(l => l.CommonAreaM2)))
            .Where(b => b.Block.Length > 0 || b.ConstructionM2 > 0 || b.UnitCount > 0 || !hasBlocks)
            .ToList();

        var parcel = input.Parcel;
        // Allowed values stay null when the parcel area or the ratio is missing or not positive. A
        // 1000 m² parcel with a TAKS of 0.35 allows a 350 m² footprint.
        double? allowedFootprint = parcel.ParcelAreaM2 > 0 && parcel.Taks is > 0
            ? parcel.ParcelAreaM2 * parcel.Taks : null;
        double? allowedEmsal = parcel.ParcelAreaM2 > 0 && parcel.Kaks is > 0
            ? parcel.ParcelAreaM2 * parcel.Kaks : null;
        // The 30 % cap follows the allowed floor area, so it is null whenever that is. With 1500
        // m² allowed and a ratio of 0.30, the cap is 450 m².
        double? allowedThirty = allowedEmsal is not null
            ? allowedEmsal.Value * profile.ThirtyPercentRatio : null;

        // "is not > 0" is also true for null, so a missing area and a zero area both raise this
        // error.
        if (parcel.ParcelAreaM2 is not > 0)
        {
            findings.Add(new Finding(
                FindingSeverity.Error,
                "parsel-alani-yok",
                new LocalizedText(
                    "Parsel alanı girilmemiş; TAKS, emsal ve yüzde 30 sınırları denetlenemez.",
                    "Parcel area missing; coverage, FAR and 30% limits cannot be checked."),
                "Proje Bilgileri › Parsel Alanı"));
        }
        if (parcel.Taks is not > 0)
        {
            findings.Add(new Finding(
                FindingSeverity.Warning,
                "taks-yok",
                new LocalizedText("TAKS girilmemiş.", "TAKS not given."),
                "Proje Bilgileri › TAKS"));
        }
        if (parcel.Kaks is not > 0)
        {
            findings.Add(new Finding(
                FindingSeverity.Warning,
                "kaks-yok",
                new LocalizedText("KAKS / emsal girilmemiş.", "FAR not given."),
                "Proje Bilgileri › KAKS"));
        }

        // Outbuildings are measured by net area, wherever they sit and whether or not they belong
        // to a unit.
        var outbuildingArea = rooms.Where(r => r.Kind?.IsOutbuilding is true).Sum(r => r.Room.NetAreaM2);
        var parking = ParkingOf(units, input.ParkingSpacesProvided, profile);
        var shelter = ShelterOf(units, rooms, profile);
        // The tank grows only above the unit threshold. With a base of 10 m³, a threshold of 10
        // and 2 m³ per extra unit, 14 units need 10 + 4 × 2 = 18 m³.
        var waterTank = new WaterTankResult(
            units.Count,
            profile.WaterTank.BaseM3 + Math.Max(0, units.Count - profile.WaterTank.UnitThreshold)
                * profile.WaterTank.M3PerUnitAbove);
        // Open area is the parcel less the footprint, floored at zero, and the count rounds up.
        // The 1e-9 keeps exact multiples from rounding up: 650/100 gives 7, 600/100 gives 6.
        var tree = new TreeResult(
            Math.Max(0, (parcel.ParcelAreaM2 ?? 0) - footprint),
            profile.M2PerTree > 0
                ? (int)Math.Ceiling(Math.Max(0, (parcel.ParcelAreaM2 ?? 0) - footprint) / profile.M2PerTree - 1e-9)
                : 0);

        // For parking and shelter the roles swap. The provided amount is passed as "allowed" and
        // the requirement as "actual", and atLeast makes a check pass when provided ≥ required.
        var checks = new List<LimitCheck>
        {
            Check("taks", new LocalizedText("TAKS hesabı", "Site coverage"),
                allowedFootprint, footprint),
            Check("emsal", new LocalizedText("Emsal hesabı", "Floor area ratio"),
                allowedEmsal, emsalTotal),
            Check("yuzde30", new LocalizedText("%30 hesabı", "30 percent rule"),
                allowedThirty, thirtyTotal),
            Check("mustemilat", new LocalizedText("Müştemilat hesabı", "Outbuildings"),
                profile.OutbuildingMaxM2, outbuildingArea),
            Check("otopark", new LocalizedText("Otopark hesabı", "Parking"),
                allowed: parking.ProvidedSpaces, actual: parking.RequiredSpaces,
                unit: "adet", atLeast: true),
            Check("siginak", new LocalizedText("Sığınak hesabı", "Shelter"),
                allowed: shelter.ProvidedM2, actual: shelter.RequiredM2,
                atLeast: true),
        };
        // Passes is null whenever no limit exists, so only checks with a limit reach this loop,
        // and AllowedValue is then never null. A null provided parking count therefore yields no
        // finding.
        foreach (var check in checks.Where(c => c.Passes is false))
        {
            var limit = Number(check.AllowedValue!.Value);
            var actual = Number(check.ActualValue);
            // In at-least messages, "actual" holds the requirement and "limit" holds what was
            // provided.
            findings.Add(new Finding(
                FindingSeverity.Error,
                $"{check.Code}-asim",
                check.AtLeast
                    ? new LocalizedText(
                        $"{check.Title.Tr}: gereken {actual} {check.Unit}, sağlanan {limit} {check.Unit}.",
                        $"{check.Title.En}: required {actual} {check.Unit}, provided {limit} {check.Unit}.")
                    : new LocalizedText(
                        $"{check.Title.Tr}: {actual} {check.Unit}, sınır {limit} {check.Unit}.",
                        $"{check.Title.En}: {actual} {check.Unit}, limit {limit} {check.Unit}."),
                profile.Name));
        }

        // Each unit's balconies are capped at a share of its own net area.
        foreach (var unit in units)
        {
            // A unit with 80 m² net and a ratio of 0.15 may have 12 m² of balcony. The 1e-6 keeps
            // floating-point noise from tripping the check.
            var limit = unit.NetM2 * profile.BalconyMaxRatioOfNet;
            if (unit.BalconyM2 > limit + 1e-6)
            {
                findings.Add(new Finding(
                    FindingSeverity.Error,
                    "balkon-asim",
                    new LocalizedText(
                        $"{unit.Label} nolu bağımsız bölümde balkon {Number(unit.BalconyM2)} m², sınır {Number(limit)} m².",
                        $"Unit {unit.Label}: balcony {Number(unit.BalconyM2)} m², limit {Number(limit)} m²."),
                    $"Balkon ≤ net × {profile.BalconyMaxRatioOfNet:0.00}",
                    unit.RoomKeys));
            }
        }

        // This manual reminder is added on every run, whatever the figures.
        findings.Add(new Finding(
            FindingSeverity.Manual,
            "pafta-karsilastir",
            new LocalizedText(
                "Hesaplanan toplamlar paftadaki hesap kutularıyla karşılaştırılmalı.",
                "Computed totals should be compared with the calculation boxes on the sheet."),
            "RG 33331 EK-9 madde 10"));

        // ToDictionary throws on a duplicate key, so level keys must be unique. A room on an
        // unknown level shows its raw level key as the name.
        var levelNamesByKey = input.Levels.ToDictionary(l => l.Key, l => l.Name);
        var roomDetails = rooms.Select(r => new RoomDetail(
                r.Room.Key,
                r.Room.Name,
                levelNamesByKey.GetValueOrDefault(r.Room.LevelKey, r.Room.LevelKey),
                r.Room.UnitNo?.Trim() ?? "",
                r.Kind?.Label ?? "",
                r.Room.NetAreaM2,
                r.GrossM2,
                r.HasGeometry))
            .ToList();

        // OrderBy is stable, so findings of equal severity keep the order in which they were
        // added.
        return new RegulationReport(
            profile, allowedFootprint, allowedEmsal, allowedThirty,
            levels, units, blockSummaries, roomDetails,
            grossTotal, footprint, emsalTotal, thirtyTotal, commonTotal, avgUnit,
            outbuildingArea, parking, shelter, waterTank, tree, checks,
            findings.OrderBy(f => f.Severity).ToList());
    }

    /// <summary>
    /// Fewer than three outline points count as no geometry. Gross area then equals net, which is
    /// the case Calculate warns about for unit rooms and annexes.
    /// </summary>
    private static ResolvedRoom Resolve(RegulationRoom room, RegulationProfile profile)
    {
        var kind = RoomClassifier.Classify(room, profile);
        var hasGeometry = room.OuterLoop.Count >= 3;
        var grossM2 = hasGeometry ? OffsetPolygon.GrossAreaM2(room.OuterLoop) : room.NetAreaM2;
        return new ResolvedRoom(room, kind, grossM2, hasGeometry);
    }

    private static LevelRow LevelOf(
        RegulationLevel level,
        string block,
        List<ResolvedRoom> onLevel,
        double? givenGross,
        RegulationProfile profile,
        List<Finding> findings)
    {
        // Room gross sums the resolved gross areas, so rooms without geometry add their net area
        // here.
        var roomGross = onLevel.Sum(r => r.GrossM2);
        // A given floor area wins over the sum of the room gross areas.
        var gross = givenGross ?? roomGross;
        // Produces "A · 1. Kat" for a block, or just the level name for the blockless scope.
        var blockLabel = block.Length > 0 ? $"{block} · {level.Name}" : level.Name;

        // Area the storey's own rooms did not account for, or rooms that exceed the storey.
        if (givenGross is { } outline)
        {
            // The same 2 %/1 m² tolerance as the block check applies. An outline of 500 m² gives
            // 10 m²: rooms of 480 m² leave 20 m² uncovered, and rooms of 515 m² overrun it by 15
            // m²; both raise a warning.
            var unclassified = outline - roomGross;
            var tolerance = Math.Max(1, outline * 0.02);
            if (unclassified > tolerance)
            {
                findings.Add(new Finding(
                    FindingSeverity.Warning,
                    "siniflandirilmamis-alan",
                    new LocalizedText(
                        $"{blockLabel}: {Number(unclassified)} m² mahal olarak " +
                        $"tanımlanmamış (kat brütü ile mahal toplamı arasındaki fark).",
                        $"{blockLabel}: {Number(unclassified)} m² not covered by rooms " +
                        $"(gap between level gross and room total)."),
                    "Her m² bir mahale ait olmalı"));
            }
            else if (unclassified < -tolerance)
            {
                findings.Add(new Finding(
                    FindingSeverity.Warning,
                    "mahal-taskini",
                    new LocalizedText(
                        $"{blockLabel}: mahal brütleri kat brütünü " +
                        $"{Number(-unclassified)} m² aşıyor (çakışan mahal ya da yanlış duvar payı).",
                        $"{blockLabel}: room gross total exceeds level gross by " +
                        $"{Number(-unclassified)} m² (overlapping rooms or wrong wall share)."),
                    "Her m² bir mahale ait olmalı"));
            }
        }

        // Each classified room kind becomes one row. The first room of a group supplies the label
        // and flags, and areas add net areas, not gross.
        var deductions = onLevel
            .Where(r => r.Kind is not null)
            .GroupBy(r => r.Kind!.Key)
            .Select(g =>
            {
                var kind = g.First().Kind!;
                return new DeductionRow(
                    kind.Key,
                    kind.Label,
                    kind.Emsal,
                    kind.CountsTowardsThirtyPercent,
                    g.Sum(r => r.Room.NetAreaM2),
                    g.Select(r => r.Room.Key).ToList());
            })
            .OrderBy(d => d.KindLabel, TurkishComparer)
            .ToList();

        // Only plain unit rooms count here; a basement holding just annexes is still treated as
        // having no unit.
        var hasUnit = onLevel.Any(r => r.IsUnitRoom);

        // Basement storeys with no housing unit do not enter the total floor area when the profile says so.
        var emsal = level.Kind == LevelKind.Basement
            && !hasUnit
            && profile.BasementWithoutUnitsExcludedFromEmsal
                ? 0
                : Math.Max(0, gross
                    - deductions.Where(d => d.Emsal != EmsalStatus.Dahil).Sum(d => d.AreaM2));

        // The 30 % figure adds the net area of the flagged kinds only, independent of the
        // floor-area deductions above.
        var thirty = deductions.Where(d => d.CountsTowardsThirtyPercent).Sum(d => d.AreaM2);

        // The footprint is the ground floor's gross area less the rooms excluded from it.
        double? footprint = level.Kind == LevelKind.Ground
            ? Math.Max(0, gross - onLevel.Where(r => r.Kind?.ExcludedFromFootprint == true).Sum(r => r.Room.NetAreaM2))
            : null;

        // Common area is whatever gross the unit rooms and annexes do not take, floored at zero. A
        // gross of 500 m² with 420 m² of unit gross leaves 80 m².
        var unitGross = onLevel.Where(r => r.IsUnitRoom || r.IsAnnex).Sum(r => r.GrossM2);
        var common = Math.Max(0, gross - unitGross);

        return new LevelRow(
            level.Key,
            level.Name,
            block,
            level.Kind,
            gross,
            roomGross,
            emsal,
            thirty,
            footprint,
            common,
            deductions);
    }

    private static List<UnitRow> UnitsOf(
        List<ResolvedRoom> rooms,
        IReadOnlyList<RegulationLevel> levels,
        List<LevelRow> levelRows,
        bool hasBlocks,
        RegulationProfile profile,
        List<Finding> findings)
    {
        // A unit may span levels, so every room with the same block, entrance and
        // unit number is one unit, wherever drawn.
        var groups = rooms
            .Where(r => r.HasUnit)
            .GroupBy(r => (
                Block: r.Block.ToLower(Turkish),
                Entrance: r.Entrance.ToLower(Turkish),
                UnitNo: r.Room.UnitNo.Trim()))
            .ToList();
        // The missing-entrance warning applies only once some room in the project names an
        // entrance.
        var anyEntrance = rooms.Any(r => r.Entrance.Length > 0);

        // Like in Calculate, duplicate level keys make these ToDictionary calls throw.
        var levelName = levels.ToDictionary(l => l.Key, l => l.Name);
        var levelOrder = levels.ToDictionary(l => l.Key, l => l.Order);
        var drawn = new List<(int Order, UnitRow Row)>();

        foreach (var group in groups)
        {
            var members = group.Where(r => r.IsUnitRoom).ToList();
            var annexes = group.Where(r => r.IsAnnex).ToList();
            var balconies = group.Where(r => r.IsBalcony).ToList();
            var keys = group.Select(r => r.Room.Key).ToList();

            // The unit lives where its rooms are; annexes may sit elsewhere.
            var anchor = members.FirstOrDefault() ?? group.First();
            var block = anchor.Block;
            var entrance = anchor.Entrance;
            var unitNo = group.Key.UnitNo;
            var label = UnitRow.LabelOf(block, entrance, unitNo);

            if (members.Count == 0)
            {
                findings.Add(new Finding(
                    FindingSeverity.Warning,
                    "bb-odasiz",
                    new LocalizedText(
                        $"{label} nolu bağımsız bölümün kendi odası yok; yalnız eklenti/balkon bağlanmış.",
                        $"Unit {label} has no rooms of its own; only annexes/balconies are assigned."),
                    "Bağımsız bölüm listesi", keys));
            }

            // The first non-blank kind in group order wins; conflicting kinds among the unit's
            // rooms are not reported.
            var kindText = group.Select(r => r.Room.UnitKind).FirstOrDefault(k => !string.IsNullOrWhiteSpace(k));
            if (kindText is null)
            {
                findings.Add(new Finding(
                    FindingSeverity.Warning,
                    "bb-nitelik-yok",
                    new LocalizedText(
                        $"{label} nolu bağımsız bölümün niteliği (mesken/dükkan) boş; konut sayıldı.",
                        $"Unit {label} has no kind (residential/commercial); treated as residential."),
                    "Bağımsız bölüm listesi", keys));
            }
            // A missing kind counts as residential, which matters for parking and shelter tiers.
            var residential = kindText is null || profile.IsResidential(kindText);

            if (hasBlocks && block.Length == 0)
            {
                findings.Add(new Finding(
                    FindingSeverity.Warning,
                    "bb-blok-yok",
                    new LocalizedText(
                        $"{label} nolu bağımsız bölümün bloğu boş; yalnız parsel ortak alanından pay aldı.",
                        $"Unit {label} has no block; it only shares the parcel-level common area."),
                    "Bağımsız bölüm listesi", keys));
            }
            if (anyEntrance && entrance.Length == 0)
            {
                findings.Add(new Finding(
                    FindingSeverity.Warning,
                    "bb-giris-yok",
                    new LocalizedText(
                        $"{label} nolu bağımsız bölümün girişi boş " +
                        $"({string.Join(", ", group.Select(r => r.Room.Name))}); aynı numaralı A/B dairelerinden ayrı sayıldı. " +
                        $"BB Ata ile girişini yazın.",
                        $"Unit {label} has no entrance " +
                        $"({string.Join(", ", group.Select(r => r.Room.Name))}); it was counted apart from the A/B units with " +
                        $"the same number. Set its entrance with Assign Unit."),
                    "Bağımsız bölüm listesi", keys));
            }

            // The first non-null override in the group replaces the name-based bedroom count.
            var bedroomOverride = group.Select(r => r.Room.BedroomOverride).FirstOrDefault(b => b is not null);
            var unnamedRooms = members.Where(r => RoomClassifier.IsUnnamed(r.Room.Name, profile)).ToList();
            // The count is the number of unit rooms whose names the classifier takes as bedrooms;
            // annexes and balconies are never counted.
            var bedrooms = bedroomOverride ?? members
                .Where(r => RoomClassifier.IsBedroom(r.Room.Name, profile))
                .Select(r => r.Room.Name)
                .ToList()
                .Count;
            // Unnamed rooms are reported only when the count comes from names, since an override
            // makes their names irrelevant.
            if (unnamedRooms.Count > 0 && bedroomOverride is null)
            {
                findings.Add(new Finding(
                    FindingSeverity.Warning,
                    "mahal-adsiz",
                    new LocalizedText(
                        $"{label} nolu bağımsız bölümde {unnamedRooms.Count} mahalin adı girilmemiş " +
                        $"(\"{unnamedRooms[0].Room.Name}\"); oda sayısına katılmadılar.",
                        $"Unit {label} has {unnamedRooms.Count} unnamed rooms " +
                        $"(\"{unnamedRooms[0].Room.Name}\"); they were left out of the room count."),
                    "Oda sayısı mahal adlarından",
                    unnamedRooms.Select(r => r.Room.Key).ToList()));
            }

            // Net and gross come from plain unit rooms only. The total adds annex gross, and
            // balconies enter only their own sum, not the total.
            var net = members.Sum(r => r.Room.NetAreaM2);
            var gross = members.Sum(r => r.GrossM2);
            var annexNet = annexes.Sum(r => r.Room.NetAreaM2);
            var annexGross = annexes.Sum(r => r.GrossM2);
            var total = gross + annexGross;

            // Units whose anchor level is unknown sort after all known levels through
            // int.MaxValue. The zero common share and the repeated total are replaced by
            // ShareCommonArea.
            drawn.Add((
                levelOrder.GetValueOrDefault(anchor.Room.LevelKey, int.MaxValue),
                new UnitRow(
                    unitNo,
                    block,
                    entrance,
                    levelName.GetValueOrDefault(anchor.Room.LevelKey, anchor.Room.LevelKey),
                    kindText,
                    residential,
                    bedrooms,
                    RoomClassifier.RoomLabel(bedrooms),
                    net,
                    gross,
                    annexNet,
                    annexGross,
                    total,
                    0,
                    total,
                    balconies.Sum(r => r.Room.NetAreaM2),
                    keys,
                    bedroomOverride is null
                        ? members.Where(r => RoomClassifier.IsBedroom(r.Room.Name, profile))
                            .Select(r => r.Room.Name).ToList()
                        : new List<string>())));
        }

        // Stable order for the table and for sharing: numeric unit numbers before the rest.
        var raw = drawn
            .OrderBy(u => u.Row.Block, TurkishComparer)
            .ThenBy(u => u.Row.Entrance, TurkishComparer)
            .ThenBy(u => u.Order)
            .ThenBy(u => int.TryParse(u.Row.UnitNo, out var n) ? n : int.MaxValue)
            .ThenBy(u => u.Row.UnitNo, TurkishComparer)
            .Select(u => u.Row)
            .ToList();

        return ShareCommonArea(raw, rooms, levelRows, hasBlocks, profile);
    }

    /// <summary>
    /// Splits the common area between the units: the parcel-level common area (and that of
    /// blocks without units) equally over all units, a block's own common area over that
    /// block's units and, under tiered sharing, the common rooms of an entrance over the
    /// units of that entrance.
    /// </summary>
    private static List<UnitRow> ShareCommonArea(
        List<UnitRow> units,
        List<ResolvedRoom> rooms,
        List<LevelRow> levelRows,
        bool hasBlocks,
        RegulationProfile profile)
    {
        // With no units there is nothing to divide by, so the list comes back unchanged.
        if (units.Count == 0) return units;

        var tiered = profile.CommonAreaSharing == CommonAreaSharing.Tiered;

        // Rows of the blockless scope feed the pool that every unit shares.
        var parcelCommon = levelRows
            .Where(l => l.Block.Length == 0)
            .Sum(l => l.CommonAreaM2);
        var blockCommon = levelRows
            .Where(l => l.Block.Length > 0)
            .GroupBy(l => l.Block, TurkishComparer)
            .ToDictionary(g => g.Key, g => g.Sum(l => l.CommonAreaM2), TurkishComparer);

        // Common rooms of an entrance are taken out of their block's pool and shared
        // by that entrance's units only.
        var entranceCommon = new Dictionary<(string Block, string Entrance), double>();
        // Only common rooms with both a block and an entrance form entrance pools. The room's
        // block spelling finds its pool because the dictionary ignores case. With block A common
        // at 200 m² and entrance A/1 rooms at 60 m², the block keeps 140 m².
        if (tiered)
        {
            foreach (var g in rooms
                .Where(r => r.IsCommon && r.Block.Length > 0 && r.Entrance.Length > 0)
                .GroupBy(r => (r.Block.ToLower(Turkish), r.Entrance.ToLower(Turkish))))
            {
                var gross = g.Sum(r => r.GrossM2);
                entranceCommon[g.Key] = gross;
                var block = g.First().Block;
                blockCommon[block] = Math.Max(0, blockCommon.GetValueOrDefault(block) - gross);
            }
        }

        var unitsInBlock = units
            .Where(u => u.Block.Length > 0)
            .GroupBy(u => u.Block, TurkishComparer)
            .ToDictionary(g => g.Key, g => g.Count(), TurkishComparer);

        // Entrance keys are lower-cased the same way as in the pools above, so the lookups in the
        // loop below line up.
        var unitsInEntrance = units
            .Where(u => u.Block.Length > 0 && u.Entrance.Length > 0)
            .GroupBy(u => (u.Block.ToLower(Turkish), u.Entrance.ToLower(Turkish)))
            .ToDictionary(g => g.Key, g => g.Count());

        // A block without units passes its common area on to the whole parcel.
        foreach (var (block, area) in blockCommon.Where(kv => !unitsInBlock.ContainsKey(kv.Key)).ToList())
        {
            parcelCommon += area;
            blockCommon[block] = 0;
        }

        var result = new List<UnitRow>(units.Count);
        foreach (var unit in units)
        {
            // Shares add up by tier. A parcel pool of 120 m² over 12 units gives 10 m², a block
            // pool of 140 m² over 6 units adds 23.33 m², and an entrance pool of 60 m² over 3
            // units adds 20 m², for 53.33 m² in all.
            var share = parcelCommon / units.Count;
            if (hasBlocks
                && unit.Block.Length > 0
                && unitsInBlock.TryGetValue(unit.Block, out var inBlock)
                && inBlock > 0)
            {
                // A unit without a block, or any unit when no blocks exist, takes only the parcel
                // share.
                share += blockCommon.GetValueOrDefault(unit.Block) / inBlock;
            }

            var key = (unit.Block.ToLower(Turkish), unit.Entrance.ToLower(Turkish));
            if (tiered
                && unit.Entrance.Length > 0
                && unitsInEntrance.TryGetValue(key, out var n)
                && n > 0)
            {
                share += entranceCommon.GetValueOrDefault(key) / n;
            }

            // General gross is the unit's total gross plus its common share.
            result.Add(unit with
            {
                CommonShareM2 = share,
                GeneralGrossM2 = unit.TotalGrossM2 + share,
            });
        }
        return result;
    }

    private static ParkingResult ParkingOf(
        List<UnitRow> units, int? provided, RegulationProfile profile)
    {
        double residential = 0, commercial = 0;
        foreach (var unit in units)
        {
            if (unit.IsResidential)
            {
                // Tiers are scanned in the profile's order. The first whose maximum is open or at
                // least the unit's total gross wins, else the last tier applies. Each residential
                // unit adds 1 divided by that tier's UnitsPerSpace.
                var tier = profile.Parking.Residential
                    .FirstOrDefault(t => t.MaxGrossM2 is not { } max || unit.TotalGrossM2 <= max + 1e-9)
                    ?? profile.Parking.Residential.LastOrDefault();
                if (tier?.UnitsPerSpace is > 0) residential += 1 / tier.UnitsPerSpace;
            }
            else if (profile.Parking.CommercialM2PerSpace > 0)
            {
                // Commercial units need space by area: 250 m² at 50 m² per space adds 5.
                commercial += unit.TotalGrossM2 / profile.Parking.CommercialM2PerSpace;
            }
        }

        var required = residential + commercial;
        // A requirement of 6.2 gives 7 when rounding up and 6 otherwise. Math.Round rounds halves
        // to even, so 2.5 gives 2.
        var spaces = profile.Parking.RoundUpTotal
            ? (int)Math.Ceiling(required - 1e-9)
            : (int)Math.Round(required);
        return new ParkingResult(residential, commercial, spaces, provided);
    }

    private static ShelterResult ShelterOf(
        List<UnitRow> units, List<ResolvedRoom> rooms, RegulationProfile profile)
    {
        double residential = 0, commercial = 0;
        // Sorting by bedroom count makes the first match below the smallest tier that covers the
        // unit. With tiers for 1, 2 and 3 bedrooms, a 2-bedroom unit takes tier 2 and a 5-bedroom
        // unit falls back to tier 3.
        var tiers = profile.Shelter.Residential.OrderBy(t => t.Bedrooms).ToList();
        foreach (var unit in units)
        {
            if (unit.IsResidential)
            {
                var tier = tiers.FirstOrDefault(t => t.Bedrooms >= unit.Bedrooms)
                    ?? tiers.LastOrDefault();
                residential += tier?.M2PerUnit ?? 0;
            }
            else if (profile.Shelter.CommercialM2Divisor > 0)
            {
                commercial += unit.TotalGrossM2 / profile.Shelter.CommercialM2Divisor;
            }
        }
        // Provided shelter is the net area of every room classified as a shelter, whether unit or
        // common.
        var provided = rooms.Where(r => r.Kind?.IsShelter == true).Sum(r => r.Room.NetAreaM2);
        return new ShelterResult(residential, commercial, residential + commercial, provided);
    }

    /// <summary>
    /// Passes is null without a limit. Otherwise a 1e-6 tolerance applies in the direction atLeast
    /// chooses.
    /// </summary>
    private static LimitCheck Check(
        string code, LocalizedText title, double? allowed, double actual,
        string unit = "m²", bool atLeast = false) =>
        new(code, title, allowed, actual,
            allowed is null ? null : atLeast
                ? allowed.Value + 1e-6 >= actual
                : actual <= allowed.Value + 1e-6,
            atLeast, unit);

    /// <summary>
    /// In Turkish format, 1234.5 appears as "1.234,50".
    /// </summary>
    private static string Number(double value) => value.ToString("N2", Turkish);
}
