/*
 * Runs in two phases that share state through instance fields. Preview loads the regulation
 * profile, collects room data from the Revit document, runs the regulation engine and caches the
 * report, the collected data and the profile. It then turns the report into rows for levels,
 * blocks, units, optional rooms, checks and totals, plus findings. Execute takes that cached state
 * and returns Cancelled if Preview has not filled it. It can write results to rooms and ensure a
 * unit schedule, draw area plans, and draw calculation boxes and level tables, with each drawing
 * step catching its own failures. It ends with a status line and a warning list, so Preview must
 * run on the same instance before Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Core.Regulation;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Revit.Adapter.Commands;

/// <summary>
/// Regulation calculations derived from the model's rooms: coverage ratio, floor-area ratio, the 30% rule,
/// car parking, the shelter and the list of independent units. The results can be written to the rooms,
/// and area plans, calculation boxes and level tables can be drawn. A check whose value could not be
/// derived is reported, not passed.
/// </summary>
[Transaction(TransactionMode.Manual)]
public sealed class ProjectCalculationsCommand : GalveTecExternalCommand
{
    /// <summary>
    /// Report from the last Preview; Execute reads it and then clears it, so a second Execute
    /// without a new Preview returns Cancelled.
    /// </summary>
    private RegulationReport? _report;
    /// <summary>
    /// Collected input from the last Preview, including RoomsByKey, which Execute uses to write
    /// results and draw area plans; cleared together with the report.
    /// </summary>
    private RegulationCollector.Collected? _collected;
    private RegulationProfile? _profile;
    /// <summary>
    /// Collector notes from the last Preview; they are appended to the preview findings and again
    /// to the Execute warnings, and start empty.
    /// </summary>
    private IReadOnlyList<string> _notes = Array.Empty<string>();

    public override string Id => "galvetec.project-calculations";

    public override LocalizedText DisplayName => new("Proje Hesapları", "Project Calculations");

    public override LocalizedText Description => new(
        "Mahallerden TAKS, emsal, %30, otopark, sığınak hesaplarını ve bağımsız bölüm listesini çıkarır.",
        "Derives coverage, FAR, 30% rule, parking, shelter checks and the unit list from the rooms.");

    public override string TabKey => "galvetec.mimari";

    public override string PanelKey => "mimari.hesaplar";

    public override string IconKey => "project_calculations";

    public override Type? SettingsType => typeof(ProjectCalculationsSettings);

    public override CommandAvailability Availability => new(true, false, ViewKind.Any, true, true);

    public override PreviewResult Preview(ICommandContext context, object settings)
    {
        var calculationSettings = (ProjectCalculationsSettings)settings;
        var document = ((IRevitCommandContext)context).Document;
        // Turkish formats numbers with tr-TR and every other language with the invariant culture,
        // so N2 gives "1.234,50" in Turkish and "1,234.50" otherwise.
        var culture = context.Language == AppLanguage.Turkish ? System.Globalization.CultureInfo.GetCultureInfo("tr-TR") : System.Globalization.CultureInfo.InvariantCulture;

        var profile = RegulationProfiles.Load(context);
        // The LevelGross setting is passed straight to the collector.
        var collected = RegulationCollector.Collect(document, profile, calculationSettings.LevelGross);
        _notes = collected.Notes;
        _collected = collected;
        _profile = profile;
        var report = RegulationEngine.Calculate(collected.Input, profile);
        _report = report;

        var rows = new List<PreviewRow>();
        // Local formatter used for every area in the preview; 1234.5 becomes "1,234.50 m²" under
        // the invariant culture.
        string SquareMetres(double v) => v.ToString("N2", culture) + " m²";

        foreach (var level in report.Levels)
        {
            var deducted = string.Join("; ", level.Deductions.Select(d => d.KindLabel + " " + SquareMetres(d.AreaM2)));
            // The footprint part is added only when the level has a FootprintM2 value; a level
            // without one shows only the FAR and 30% figures.
            var far = L(context, "emsal " + SquareMetres(level.EmsalIncludedM2) + " · %30 " + SquareMetres(level.ThirtyPercentM2) + (level.FootprintM2 is double t ? " · TAKS " + SquareMetres(t) : ""),
                "FAR " + SquareMetres(level.EmsalIncludedM2) + " · 30% " + SquareMetres(level.ThirtyPercentM2) + (level.FootprintM2 is double f ? " · footprint " + SquareMetres(f) : ""));
            // A level with a block name gets a block label; a level without one is labelled shared
            // only when the report has more than one block; otherwise the bare level name is used.
            var levelBlock = level.Block.Length > 0 ? L(context, level.Block + " blok · " + level.LevelName, "Block " + level.Block + " · " + level.LevelName)
                : report.Blocks.Count > 1 ? L(context, "ortak · " + level.LevelName, "shared · " + level.LevelName)
                : level.LevelName;
            // Joining no deductions yields "", so the last column becomes null rather than an
            // empty string.
            rows.Add(new PreviewRow(levelBlock, L(context, "brüt ", "gross ") + SquareMetres(level.GrossM2), far, deducted.Length > 0 ? deducted : null));
        }

        // Block totals are listed only when the report has more than one block entry; an entry
        // with an empty block name holds the areas shared between blocks.
        if (report.Blocks.Count > 1)
        {
            foreach (var b in report.Blocks)
            {
                var blockRow = b.Block.Length > 0 ? L(context, b.Block + " blok toplamı", "Block " + b.Block + " total")
                    : L(context, "Blokların ortak alanları", "Shared between blocks");
                rows.Add(new PreviewRow(blockRow, L(context, $"{b.UnitCount} BB · inşaat {SquareMetres(b.ConstructionM2)}", $"{b.UnitCount} units · construction {SquareMetres(b.ConstructionM2)}"),
                    L(context, "emsal " + SquareMetres(b.EmsalIncludedM2) + " · %30 " + SquareMetres(b.ThirtyPercentM2) + " · ortak " + SquareMetres(b.CommonM2), "FAR " + SquareMetres(b.EmsalIncludedM2) + " · 30% " + SquareMetres(b.ThirtyPercentM2) + " · common " + SquareMetres(b.CommonM2)), null));
            }
        }

        foreach (var unit in report.Units)
        {
            // Empty parts are filtered out before joining, so a unit with no kind, no balcony and
            // no annex that is not residential gets an empty detail. Bedroom names appear in
            // parentheses only for residential units that have them.
            var detail = string.Join(" · ", new[] {
                unit.UnitKind is null ? "" : UnitKinds.LabelOf(unit.UnitKind),
                unit.IsResidential ? unit.RoomLabel + (unit.BedroomRooms.Count > 0 ? " (" + string.Join(", ", unit.BedroomRooms) + ")" : "") : "",
                unit.BalconyM2 > 0 ? L(context, "balkon ", "balcony ") + SquareMetres(unit.BalconyM2) : "",
                unit.AnnexNetM2 > 0 ? L(context, "eklenti ", "annex ") + SquareMetres(unit.AnnexNetM2) : "",
            }.Where(s => s.Length > 0));
            // Only non-empty parts are kept: block "A", no entrance and level "L1" give "block A
            // L1" in English.
            var place = string.Join(" ", new[] {
                unit.Block.Length > 0 ? L(context, unit.Block + " blok", "block " + unit.Block) : "",
                unit.Entrance.Length > 0 ? L(context, unit.Entrance + " giriş", "entrance " + unit.Entrance) : "",
                unit.LevelName,
            }.Where(s => s.Length > 0));
            rows.Add(new PreviewRow(L(context, "BB " + unit.UnitNo + " (" + place + ")", "Unit " + unit.UnitNo + " (" + place + ")"),
                L(context, "net ", "net ") + SquareMetres(unit.NetM2),
                L(context, "brüt " + SquareMetres(unit.GrossM2) + " · ortak payı " + SquareMetres(unit.CommonShareM2) + " · genel brüt " + SquareMetres(unit.GeneralGrossM2), "gross " + SquareMetres(unit.GrossM2) + " · common share " + SquareMetres(unit.CommonShareM2) + " · overall gross " + SquareMetres(unit.GeneralGrossM2)),
                detail));
        }

        if (calculationSettings.ListRooms)
        {
            // Every room by level with its unit, its net and gross area, and the wall share (gross − net).
            foreach (var room in report.Rooms)
            {
                // The label prefers the unit number, then the room's kind label, then the word for
                // common.
                var where = room.UnitNo.Length > 0 ? L(context, "BB " + room.UnitNo, "unit " + room.UnitNo)
                    : room.KindLabel.Length > 0 ? room.KindLabel
                    : L(context, "ortak", "common");
                // The wall share is gross minus net: a gross of 25.40 and a net of 22.10 give
                // 3.30.
                var wallShare = room.GrossM2 - room.NetM2;
                // A room without readable geometry shows a no-boundary marker instead of the wall
                // share.
                rows.Add(new PreviewRow(room.LevelName + " · " + room.RoomName,
                    L(context, "net ", "net ") + SquareMetres(room.NetM2),
                    L(context, "brüt ", "gross ") + SquareMetres(room.GrossM2),
                    room.HasGeometry
                        ? L(context, $"{where} · duvar payı {SquareMetres(wallShare)}", $"{where} · wall share {SquareMetres(wallShare)}")
                        : L(context, $"{where} · SINIR OKUNAMADI", $"{where} · NO BOUNDARY")));
            }
        }

        foreach (var check in report.Checks)
        {
            // Values in m² use two decimals and every other unit uses whole numbers (N0). The unit
            // is appended after a space.
            var unit = check.Unit == "m²" ? " m²" : " " + check.Unit;
            // The two value fields swap roles with AtLeast. For a minimum, ActualValue is shown as
            // required and AllowedValue as provided. For a maximum, AllowedValue is shown as
            // allowed and ActualValue follows. A missing AllowedValue prints a dash.
            var value = check.AtLeast
                ? L(context, "gereken ", "required ") + (check.Unit == "m²" ? check.ActualValue.ToString("N2", culture) : check.ActualValue.ToString("N0", culture)) + unit
                : L(context, "izin ", "allowed ") + (check.AllowedValue is double allowedValue
                    ? (check.Unit == "m²" ? allowedValue.ToString("N2", culture) : allowedValue.ToString("N0", culture)) + unit : "—");
            var label = check.AtLeast
                ? L(context, "sağlanan ", "provided ") + (check.AllowedValue is double providedValue
                    ? (check.Unit == "m²" ? providedValue.ToString("N2", culture) : providedValue.ToString("N0", culture)) + unit : "—")
                : (check.Unit == "m²" ? check.ActualValue.ToString("N2", culture) : check.ActualValue.ToString("N0", culture)) + unit;
            // A check whose Passes is null is shown as not checked rather than passed.
            var result = check.Passes is null ? L(context, "denetlenemedi", "not checked")
                : check.Passes.Value ? L(context, "UYGUNDUR", "OK")
                : L(context, "UYGUN DEĞİL", "NOT OK");
            rows.Add(new PreviewRow(check.Title.Get(context.Language), value, label, result));
        }

        // Summary rows follow the checks: total construction area, common area with its average
        // per unit, water tank volume and required trees.
        rows.Add(new PreviewRow(L(context, "Toplam inşaat alanı", "Total construction area"), "", SquareMetres(report.TotalConstructionM2), null));
        rows.Add(new PreviewRow(L(context, "Ortak alan", "Common area"), SquareMetres(report.TotalCommonM2),
            L(context, "BB başına ortalama " + SquareMetres(report.CommonSharePerUnitM2), "average per unit " + SquareMetres(report.CommonSharePerUnitM2)), null));
        rows.Add(new PreviewRow(L(context, "Su deposu", "Water tank"), $"{report.WaterTank.UnitCount} BB", report.WaterTank.RequiredM3.ToString("N2", culture) + " m³", null));
        rows.Add(new PreviewRow(L(context, "Ağaç", "Trees"), SquareMetres(report.Trees.FreeAreaM2), L(context, $"{report.Trees.RequiredTrees} ağaç", $"{report.Trees.RequiredTrees} trees"), null));

        // The preview leaves out Info findings and shows each finding's Basis in brackets, whereas
        // Execute keeps every severity without the basis.
        var findings = report.Findings.Where(f => f.Severity != FindingSeverity.Info)
            .Select(f => Severity(context, f.Severity) + " " + f.Message.Get(context.Language) + " [" + f.Basis + "]")
            .Concat(_notes).ToList();
        // Findings are passed as null when there are none.
        return new PreviewResult(DisplayName, rows, findings.Count > 0 ? findings : null);
    }

    public override ExecutionResult Execute(ICommandContext context, object settings)
    {
        var calculationSettings = (ProjectCalculationsSettings)settings;
        var revit = (IRevitCommandContext)context;
        // Local copies are taken before the fields are cleared, so this run uses Preview's state
        // while a repeated Execute finds nothing. _profile is not cleared, but the report check
        // still cancels.
        var report = _report;
        var collected = _collected;
        var profile = _profile;
        _report = null;
        _collected = null;

        // Cancelled when Preview has not run on this instance or its results were already used.
        if (report is null || collected is null || profile is null)
            return ExecutionResult.Cancelled;

        var notes = new List<string>();

        // Results first, the views second: a view that cannot be drawn does not void the numbers.
        if (calculationSettings.WriteResults && collected.RoomsByKey.Count > 0)
        {
            // First() would throw on an empty collection, which the Count > 0 condition rules out.
            // EnsureBound receives only this first room.
            var first = collected.RoomsByKey.Values.First();
            UnitParameters.EnsureBound(revit.Document, revit.UiApplication.Application, first);

            // WriteResults returns the number of rooms written, which is reported in the note
            // below.
            var written = UnitParameters.WriteResults(report, collected.RoomsByKey, profile);
            // Ensure returns the schedule and whether it was created now; the note marks a newly
            // created one.
            var (schedule, scheduleCreated) = UnitSchedule.Ensure(revit.Document, context.Language);
            notes.Add(L(context,
                $"{written} mahale sonuç yazıldı; liste: {schedule.Name}" + (scheduleCreated ? " (yeni kuruldu)" : ""),
                $"Results written to {written} rooms; schedule: {schedule.Name}" + (scheduleCreated ? " (created)" : "")));
        }

        // viewsFailure holds the single message from a failed box drawing, while areaNotes gathers
        // the area-plan notes and any area-plan failure. Both end up in the warnings.
        string? viewsFailure = null;
        var areaNotes = new List<string>();
        if (calculationSettings.DrawAreas)
        {
            try
            {
                // The area plans receive the calculation boxes along with the report and the
                // collected rooms.
                var boxes = CalculationBoxes.Build(report, collected.Input.Parcel, context.Language);
                var drawn = CalculationAreas.Draw(revit.Document, revit.UiApplication.Application, report, collected.RoomsByKey, boxes, context.Language);
                areaNotes.AddRange(drawn.Notes);
                notes.Add(L(context,
                    $"{drawn.Views} alan planı: {drawn.Areas} alan, {drawn.Lines} sınır çizgisi",
                    $"{drawn.Views} area plans: {drawn.Areas} areas, {drawn.Lines} boundary lines"));
            }
            catch (Exception exception) when (exception is Autodesk.Revit.Exceptions.ApplicationException or ArgumentException or InvalidOperationException)
            {
                // Results are already written; a view that cannot be generated is declared, not thrown.
                context.LogError(Id + ": alan planları üretilemedi", exception);
                // The failure message joins areaNotes. Only Revit application, argument and
                // invalid-operation exceptions are caught here; any other exception leaves
                // Execute.
                areaNotes.Add(L(context, "Alan planları üretilemedi: " + exception.Message + ".", "Area plans could not be generated: " + exception.Message + "."));
            }
        }

        if (calculationSettings.DrawViews)
        {
            try
            {
                // The boxes are built again here, so this step does not depend on the area step
                // having run.
                var boxes = CalculationBoxes.Build(report, collected.Input.Parcel, context.Language);
                var boxesView = CalculationViews.DrawBoxes(revit.Document, boxes, context.Language);
                var tables = CalculationBoxes.LevelTables(report, context.Language);
                var tablesView = CalculationViews.DrawTables(revit.Document, tables, context.Language);
                notes.Add(L(context,
                    $"{boxes.Count} hesap kutusu: {boxesView.Name}; {tables.Count} kat tablosu: {tablesView.Name}",
                    $"{boxes.Count} boxes: {boxesView.Name}; {tables.Count} tables: {tablesView.Name}"));
            }
            catch (Exception exception) when (exception is Autodesk.Revit.Exceptions.ApplicationException or ArgumentException)
            {
                // Results are already written; a view that cannot be drawn is declared, not thrown away.
                context.LogError(Id + ": hesap kutuları çizilemedi", exception);
                // This catch takes only Revit application and argument exceptions; unlike the area
                // step, an InvalidOperationException propagates.
                viewsFailure = L(context, "Hesap kutuları çizilemedi: " + exception.Message + ". Hesap sonuçları yazıldı.",
                    "Calculation boxes could not be drawn: " + exception.Message + ". The results were still written.");
            }
        }

        // Only Error findings count as errors, and only checks with Passes == false count as
        // failing, so checks that could not be evaluated affect neither.
        var errors = report.Findings.Count(f => f.Severity == FindingSeverity.Error);
        var failing = report.Checks.Where(c => c.Passes == false).Select(c => c.Title.Get(context.Language)).ToList();
        // Logs level, unit and error counts with each quantity set against its allowed value,
        // formatted to two decimals.
        context.LogInfo($"{Id}: kat={report.Levels.Count} bb={report.Units.Count} hata={errors} " +
                        $"emsal={report.EmsalIncludedM2:F2}/{report.AllowedTotalM2:F2} taks={report.FootprintM2:F2}/{report.AllowedFootprintM2:F2} " +
                        $"%30={report.ThirtyPercentM2:F2}/{report.AllowedThirtyPercentM2:F2}");

        // "All checks pass" requires no failing check and no Error finding; warnings and
        // unevaluated checks do not prevent it. For example, 3 levels, 8 units, 1 error and a
        // failing "Parking" check give "3 levels, 8 units: 1 errors — Parking."
        var status = failing.Count == 0 && errors == 0
            ? new LocalizedText($"{report.Levels.Count} kat, {report.Units.Count} bağımsız bölüm: bütün denetimler uygun.", $"{report.Levels.Count} levels, {report.Units.Count} units: all checks pass.")
            : new LocalizedText($"{report.Levels.Count} kat, {report.Units.Count} bağımsız bölüm: {errors} hata" + (failing.Count > 0 ? " — " + string.Join(", ", failing) + "." : "."),
                $"{report.Levels.Count} levels, {report.Units.Count} units: {errors} errors" + (failing.Count > 0 ? " — " + string.Join(", ", failing) + "." : "."));

        // Warnings are ordered as findings of every severity, then the collector notes, then the
        // box-drawing failure, then the area-plan notes.
        var warnings = report.Findings.Select(f => Severity(context, f.Severity) + " " + f.Message.Get(context.Language))
            .Concat(_notes)
            .Concat(viewsFailure is null ? Array.Empty<string>() : new[] { viewsFailure })
            .Concat(areaNotes)
            .ToList();
        // Success is reported as true even when checks fail or a drawing step failed; those
        // outcomes are carried in the status and the warnings.
        return new ExecutionResult(true, status, notes.Count > 0 ? notes : null, null, warnings.Count > 0 ? warnings : null);
    }

    /// <summary>
    /// Maps a severity to its localized prefix; Info and any other value fall through to the INFO
    /// prefix.
    /// </summary>
    private static string Severity(ICommandContext context, FindingSeverity severity) => severity switch
    {
        FindingSeverity.Error => L(context, "HATA:", "ERROR:"),
        FindingSeverity.Warning => L(context, "UYARI:", "WARNING:"),
        FindingSeverity.Manual => L(context, "ELLE:", "MANUAL:"),
        _ => L(context, "BİLGİ:", "INFO:"),
    };

    /// <summary>
    /// Picks the Turkish text only for Turkish; every other language gets the English text.
    /// </summary>
    private static string L(ICommandContext context, string tr, string en) => context.Language == AppLanguage.Turkish ? tr : en;
}
