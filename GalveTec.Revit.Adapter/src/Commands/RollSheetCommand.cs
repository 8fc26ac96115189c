/*
 * Plans and builds roll sheets, each made of a cover page and title-blocked drawing pages. Preview
 * runs BuildPlan, which fills the shared fields (plan, views by key, view infos, effective
 * settings, layout flag, template problems), and turns the plan into rows and warnings. Execute
 * takes the plan cached by Preview, or plans again if there is none, and then clears the cache. It
 * writes one roll family file per roll before opening a transaction. Inside one transaction it
 * deletes surplus roll sheets, clears the reused ones, loads each family, places viewports and
 * removes roll families no longer in use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Geometry;
using GalveTec.Contracts.Localization;
using GalveTec.Core.RollSheet;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Revit.Adapter.Commands;

/// <summary>Mimari → Paftalama: lays views out on roll sheets as a cover plus
/// title-blocked pages, built from generated roll families.</summary>
[Transaction(TransactionMode.Manual)]
public sealed class RollSheetCommand : GalveTecExternalCommand
{
    /// <summary>
    /// Set by Preview and taken by the next Execute, which resets it to null so that any later
    /// Execute plans again from fresh settings.
    /// </summary>
    private RollSheetPlan? _plan;
    /// <summary>
    /// Filled only by BuildPlan; Preview and Execute dereference it with ! and rely on every
    /// planned drawing key and oversized key being present.
    /// </summary>
    private IReadOnlyDictionary<string, View>? _viewsByKey;
    /// <summary>
    /// Holds null until BuildPlan runs; BuildPlan may change OrderMode on it, and Execute reads
    /// IncludeCover from it.
    /// </summary>
    private RollSheetSettings _effectiveSettings = null!;
    /// <summary>
    /// True when the stored sheet layout reconciles to at least one catalogued view; it decides
    /// whether existing roll sheets are reused and whether order is forced to manual.
    /// </summary>
    private bool _usesLayout;
    /// <summary>
    /// View infos keyed by view key; BuildPlan rebuilds this dictionary on every call.
    /// </summary>
    private Dictionary<string, RollViewInfo> _infos = new();
    /// <summary>
    /// Cleared and refilled by each BuildPlan; Preview lists these problems above all other
    /// warnings.
    /// </summary>
    private readonly List<string> _templateProblems = new();

    public override string Id => "galvetec.roll-sheet";

    public override LocalizedText DisplayName => new("Otomatik Paftala", "Auto Sheet");

    public override LocalizedText Description => new(
        "Görünümleri kapak ve antetli sayfalar halinde tek rulo paftaya dizer.",
        "Lays views out on a single roll sheet as a cover plus title-blocked pages.");

    public override string TabKey => "galvetec.mimari";

    public override string PanelKey => "mimari.paftalama";

    public override string IconKey => "auto_sheet";

    public override Type SettingsType => typeof(RollSheetSettings);

    public override CommandAvailability Availability => new(RequiresActiveDocument: true, ModifiesDocument: false);

    public override PreviewResult Preview(ICommandContext context, object settings)
    {
        var revit = (IRevitCommandContext)context;
        var warnings = new List<string>();
        _plan = BuildPlan(revit, (RollSheetSettings)settings, warnings);

        var rows = new List<PreviewRow>();
        // An invalid plan gives no rows and only a single error warning.
        if (_plan.IsValid)
        {
            foreach (var roll in _plan.Rolls)
            {
                foreach (var page in roll.Pages)
                {
                    // The cover is labelled by kind; drawing pages are labelled by their page
                    // number.
                    var page_name = page.Kind == RollPageKind.Cover
                        ? Tr(context, "Kapak", "Cover")
                        : Tr(context, $"Sayfa {page.Number}", $"Page {page.Number}");
                    var drawings = string.Join(", ", page.Drawings.Select(d => _viewsByKey![d.Key].Name));
                    // The location column shows the page's left edge in metres and its width in
                    // millimetres, so Bounds.X = 12500 gives "x = 12.50 m". The roll column is
                    // null when there is only one roll.
                    rows.Add(new PreviewRow(
                        page_name,
                        drawings,
                        $"x = {page.Bounds.X / 1000.0:0.00} m, {page.Bounds.Width:0} mm",
                        _plan.Rolls.Count > 1 ? Tr(context, $"rulo {roll.Number}", $"roll {roll.Number}") : null));
                }
            }

            // Widths are stored in millimetres and divided by 10 for centimetres; lengths are
            // divided by 1000.0 for metres.
            warnings.Add(Tr(context,
                $"Rulo eni {_plan.RollWidthMm / 10} cm, toplam boy {_plan.TotalLength / 1000.0:0.00} m ({_plan.Rolls.Count} rulo).",
                $"Roll width {_plan.RollWidthMm / 10} cm, total length {_plan.TotalLength / 1000.0:0.00} m ({_plan.Rolls.Count} roll(s))."));
            // Only width options that produce at least one roll are listed; options that leave
            // some drawing out get a marker.
            warnings.Add(Tr(context, "Diğer enler: ", "Other widths: ") +
                         string.Join("  |  ", _plan.WidthOptions
                             .Where(o => o.RollCount > 0)
                             .Select(o => $"{o.RollWidthMm / 10} cm → {o.TotalLength / 1000.0:0.0} m" +
                                          (o.FitsAll ? string.Empty : Tr(context, " (sığmayan var)", " (some do not fit)")))));
            if (_plan.OversizedKeys.Count > 0)
            {
                // The usable height is recomputed from the effective settings so the message shows
                // the limit the oversized views went over.
                var usable = RollSheetPlanner.UsableHeight(_effectiveSettings, _plan.RollWidthMm);
                warnings.Add(Tr(context, $"Bu ene sığmadığı için atlanacak (kullanılabilir yükseklik {usable / 10.0:0} cm): ",
                                $"Skipped, too tall for this roll (usable height {usable / 10.0:0} cm): ") +
                             string.Join(", ", _plan.OversizedKeys.Select(Describe)));
                // Views with the crop region off usually explain the oversizing, so they get an
                // extra hint.
                var uncropped = _plan.OversizedKeys.Count(k => !_infos[k].Cropped);
                if (uncropped > 0)
                {
                    warnings.Add(Tr(context,
                        $"Bunların {uncropped} tanesinde kırpma bölgesi kapalı: görünüm tüm modeli kapsıyor, bu yüzden kağıtta çok büyük çıkıyor. " +
                        $"Görünümün özelliklerinden Kırpma Görünümü seçeneğini açıp çizimi çerçeveleyin.",
                        $"{uncropped} of these have the crop region off: the view covers the whole model and comes out huge on paper. " +
                        $"Turn on Crop View in the view properties and frame the drawing."));
                }
            }

            // This uses the same Take/Skip split as Execute. With 3 existing roll sheets and 2
            // planned rolls, the first two are rebuilt with their numbers and the third is
            // deleted.
            if (_usesLayout)
            {
                var sheets = RollViewCatalog.RollSheets(revit.Document);
                var reused = sheets.Take(_plan.Rolls.Count).Select(s => s.SheetNumber).ToList();
                var extra = sheets.Skip(_plan.Rolls.Count).Select(s => s.SheetNumber).ToList();
                if (reused.Count > 0)
                {
                    warnings.Add(Tr(context, "Mevcut rulo paftası yeniden kurulacak, numarası korunur: " + string.Join(", ", reused),
                                    "The existing roll sheet will be rebuilt, keeping its number: " + string.Join(", ", reused)));
                }

                if (extra.Count > 0)
                {
                    warnings.Add(Tr(context, "Önceki denemelerden kalan fazla rulo paftaları silinecek: " + string.Join(", ", extra),
                                    "Leftover roll sheets from earlier runs will be deleted: " + string.Join(", ", extra)));
                }
            }
        }
        else
        {
            warnings.Add(ErrorMessage(_plan.Error).Get(context.Language));
        }

        // Each problem is inserted at index 0, so the problems end up above every other warning,
        // in reverse order.
        foreach (var problem in _templateProblems)
            warnings.Insert(0, Tr(context, "Şablon sorunu — kapak/antet boş çerçeve çizilecek: ", "Template problem — cover/title block will be a blank frame: ") + problem);

        return new PreviewResult(DisplayName, rows, warnings);
    }

    public override Contracts.Commands.ExecutionResult Execute(ICommandContext context, object settings)
    {
        var revit = (IRevitCommandContext)context;
        // Without a cached plan, planning runs again here and its warnings are discarded.
        var plan = _plan ?? BuildPlan(revit, (RollSheetSettings)settings, new List<string>());
        // The cache is cleared before validation so that a failed plan is not reused either.
        _plan = null;
        if (!plan.IsValid)
            return Contracts.Commands.ExecutionResult.Fail(ErrorMessage(plan.Error));

        var document = revit.Document;
        var application = revit.UiApplication.Application;
        var views = _viewsByKey!;
        // A null cover template is passed on when the effective settings exclude the cover.
        var cover_template = _effectiveSettings.IncludeCover ? RollSheetFamilyBuilder.LoadTemplate("cover.json") : null;
        var title_template = RollSheetFamilyBuilder.LoadTemplate("titleblock.json");
        // Local time to the second; two runs within the same second would produce the same family
        // names.
        var stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");
        var built_sheets = new List<string>();
        ViewSheet? first_sheet = null;

        // Project fields are gathered once and shared by every roll's family.
        var fields = RollSheetFields.Gather(context, document);
        var family_names = new List<string>();
        var family_paths = new List<string>();
        foreach (var roll in plan.Rolls)
        {
            // Title block data for each drawing page, keyed by page number.
            var pages = roll.Pages
                .Where(p => p.Kind == RollPageKind.Drawings)
                .ToDictionary(p => p.Number, page => RollSheetFields.PageFields(
                    page, key => { return views.TryGetValue(key, out var view) ? view : null; }, fields.PageBase));
            // The timestamp makes each run's family names unique, so loading them never collides
            // with families from earlier runs; the "GalveTec Rulo " prefix is what
            // DeleteOrphanRollFamilies matches on later.
            var name = $"GalveTec Rulo {stamp}-{roll.Number}";
            family_names.Add(name);
            // Family files are built outside the transaction; family_paths and family_names stay
            // index-aligned with plan.Rolls, which the loop below depends on.
            family_paths.Add(RollSheetFamilyBuilder.Build(application, name, roll, plan.RollWidthMm,
                cover_template, title_template, pages, fields.Cover, fields.LogoPath, fields.FloorRows));
        }

        // Existing roll sheets are fetched again here; only Rolls.Count of them are reused, and
        // with no layout every roll gets a new sheet.
        var layout_sheets = _usesLayout ? RollViewCatalog.RollSheets(document) : new List<ViewSheet>();
        // All sheet changes share one transaction, so a failure at any step leaves the document
        // unchanged.
        using var transaction = new Transaction(document, DisplayName.Get(context.Language));
        Family? family = null;
        try
        {
            transaction.Start();

            // Roll sheets beyond the number of rolls in this plan are deleted.
            var extra = layout_sheets.Skip(plan.Rolls.Count).Select(s => s.Id).ToList();
            if (extra.Count > 0)
                document.Delete(extra);

            // Every reused sheet is cleared before any viewport is placed, so a view can move from
            // one roll sheet to another.
            foreach (var reused in layout_sheets.Take(plan.Rolls.Count))
                ClearSheet(document, reused);

            for (var index = 0; index < plan.Rolls.Count; index++)
            {
                var roll = plan.Rolls[index];
                // Load fresh for every roll: each roll has its own family.
                if (!document.LoadFamily(family_paths[index], out family))
                    throw new InvalidOperationException($"Rulo ailesi yüklenemedi: {family_paths[index]}");

                // The first type of the loaded family is used as the title block type.
                var symbol = (FamilySymbol)document.GetElement(family.GetFamilySymbolIds().First());
                ViewSheet sheet;
                // A reused sheet keeps its number; it was cleared above, and the new roll family is
                // placed at the origin, like the sheet a ViewSheet.Create call would produce.
                if (index < layout_sheets.Count)
                {
                    sheet = layout_sheets[index];
                    // A type must be active before an instance of it is placed.
                    if (!symbol.IsActive)
                        symbol.Activate();
                    document.Create.NewFamilyInstance(XYZ.Zero, symbol, sheet);
                    document.Regenerate();
                }
                else
                {
                    sheet = ViewSheet.Create(document, symbol.Id);
                    // Only new sheets are renamed; a number suffix is added when the plan has more
                    // than one roll.
                    sheet.Name = plan.Rolls.Count > 1 ? $"RULO PAFTA {roll.Number}" : "RULO PAFTA";
                }

                // The first built sheet is kept for activation and for the result message.
                first_sheet ??= sheet;
                // Stores the family name and roll data on the sheet.
                RollSheetStorage.Save(sheet, family_names[index], roll, plan.RollWidthMm);

                // Each viewport is centred on its planned drawing bounds.
                foreach (var placement in roll.Pages.SelectMany(p => p.Drawings))
                {
                    var center = placement.Bounds.Center;
                    // Planned bounds are in millimetres and Revit's internal units are feet, so a
                    // centre X of 1524 mm becomes 5 ft.
                    Viewport.Create(document, sheet.Id, views[placement.Key].Id,
                        new XYZ(UnitConversion.MmToFeet(center.X), UnitConversion.MmToFeet(center.Y), 0));
                }

                // One summary line per roll, listing its length, drawing-page count and view
                // count.
                built_sheets.Add(
                    $"{sheet.SheetNumber} {sheet.Name}: {roll.Length / 1000.0:0.00} m, " +
                    $"{roll.Pages.Count(p => p.Kind == RollPageKind.Drawings)} sayfa, " +
                    $"{roll.Pages.Sum(p => p.Drawings.Count)} görünüm");
            }

            // This runs after all new title blocks are placed, so the current run's families count
            // as in use and survive.
            DeleteOrphanRollFamilies(document, context);
            // An error that Revit cannot resolve rolls the commit back without an exception.
            if (transaction.Commit() != TransactionStatus.Committed)
                throw new InvalidOperationException("Revit işlemi geri aldı.");
        }
        catch (Exception ex)
        {
            // A failed Commit has already ended the transaction, so rollback is only attempted
            // while it is still open.
            if (transaction.HasStarted() && !transaction.HasEnded())
                transaction.RollBack();
            context.LogError("Rulo pafta kurulamadı.", ex);
            return Contracts.Commands.ExecutionResult.Fail(new LocalizedText(
                $"Rulo pafta kurulamadı: {ex.Message} Hiçbir değişiklik yapılmadı.",
                $"Roll sheet could not be built: {ex.Message} No changes were made."));
        }

        // Best-effort: activating the sheet is cosmetic; the sheet is already created either way.
        if (first_sheet != null)
        {
            try
            {
                revit.UiDocument.ActiveView = first_sheet;
            }
            catch (Exception ex)
            {
                context.LogError("Rulo pafta açılamadı, Proje Tarayıcısı'ndan açılabilir.", ex);
            }
        }
        // Oversized keys are resolved to view names for both the message and the skipped list.
        var skipped = plan.OversizedKeys.Select(k => _viewsByKey![k].Name).ToList();
        var sheet_info = first_sheet == null ? string.Empty : $" Pafta: {first_sheet.SheetNumber} — {first_sheet.Name} (Proje Tarayıcısı → Paftalar).";
        var sheet_info_en = first_sheet == null ? string.Empty : $" Sheet: {first_sheet.SheetNumber} — {first_sheet.Name} (Project Browser → Sheets).";
        var note_tr = skipped.Count == 0 ? string.Empty :
            $" {skipped.Count} görünüm bu rulo enine sığmadığı için alınmadı.";
        var note_en = skipped.Count == 0 ? string.Empty :
            $" {skipped.Count} view(s) did not fit this roll width and were left out.";
        // Field notes are added unchanged to both language versions.
        var fields_tail = fields.Notes.Count > 0 ? "\n\n" + string.Join("\n", fields.Notes) : string.Empty;
        return Contracts.Commands.ExecutionResult.Ok(
            new LocalizedText(
                $"{built_sheets.Count} rulo pafta kuruldu (en {plan.RollWidthMm / 10} cm, toplam {plan.TotalLength / 1000.0:0.00} m).{sheet_info}{note_tr}{fields_tail}",
                $"{built_sheets.Count} roll sheet(s) built (width {plan.RollWidthMm / 10} cm, total {plan.TotalLength / 1000.0:0.00} m).{sheet_info_en}{note_en}{fields_tail}"),
            built_sheets,
            skipped);
    }

    /// <summary>Removes the viewports and title block instances from a sheet that is
    /// being rebuilt, then regenerates.</summary>
    private static void ClearSheet(Document document, ViewSheet sheet)
    {
        // Viewports and title block instances owned by the sheet are gathered into one list and
        // deleted in a single call; the regenerate runs even when nothing was deleted.
        var ids = sheet.GetAllViewports().ToList();
        ids.AddRange(new FilteredElementCollector(document, sheet.Id)
            .OfCategory(BuiltInCategory.OST_TitleBlocks)
            .WhereElementIsNotElementType()
            .ToElementIds());
        if (ids.Count > 0)
            document.Delete(ids);
        document.Regenerate();
    }

    /// <summary>
    /// Names an oversized view with its size on paper, noting when its crop region is off.
    /// </summary>
    private string Describe(string key)
    {
        // Sizes are in millimetres and shown in whole centimetres, so 8400 × 2950 mm reads "840 ×
        // 295 cm".
        var info = _infos[key];
        return $"{info.Name} ({info.WidthMm / 10.0:0} × {info.HeightMm / 10.0:0} cm" +
               $"{(info.Cropped ? string.Empty : ", kırpma kapalı")})";
    }

    /// <summary>Deletes roll families that no placed title block instance uses any more,
    /// so repeated runs do not pile up roll families in the project.</summary>
    internal static void DeleteOrphanRollFamilies(Document document, ICommandContext context)
    {
        // Collects the families of all placed title block instances anywhere in the document, not
        // just on roll sheets.
        var in_use = new FilteredElementCollector(document)
            .OfCategory(BuiltInCategory.OST_TitleBlocks)
            .WhereElementIsNotElementType()
            .Cast<FamilyInstance>()
            .Select(i => i.Symbol.Family.Id)
            .ToHashSet();

        // Only families whose names carry the exact, case-sensitive roll prefix are candidates; a
        // matching family that is still placed somewhere is kept.
        var orphans = new FilteredElementCollector(document)
            .OfClass(typeof(Family))
            .Cast<Family>()
            .Where(f => f.Name.StartsWith("GalveTec Rulo ", StringComparison.Ordinal) && !in_use.Contains(f.Id))
            .Select(f => f.Id)
            .ToList();
        if (orphans.Count > 0)
        {
            document.Delete(orphans);
            context.LogInfo($"rulo: kullanılmayan {orphans.Count} eski rulo ailesi silindi");
        }
    }

    /// <summary>
    /// Refreshes the shared fields, picks the view keys to place and returns the planner's result.
    /// Warnings are appended to the given list, which Execute throws away.
    /// </summary>
    private RollSheetPlan BuildPlan(IRevitCommandContext context, RollSheetSettings settings, List<string> warnings)
    {
        var document = context.Document;
        var catalog = RollViewCatalog.Collect(document, context);
        _viewsByKey = catalog.ViewsByKey;
        // ToDictionary throws if the catalog holds two views with the same key.
        _infos = catalog.Views.ToDictionary(v => v.Key);
        _templateProblems.Clear();
        // Effective may fall back to other template values and records each problem it finds;
        // every problem is also logged.
        _effectiveSettings = RollSheetSetup.Effective(settings, _templateProblems, context);
        foreach (var problem in _templateProblems)
            context.LogError("rulo şablonu: " + problem);

        // When Paftalama → Pafta Düzeni holds a roll layout, preview and build both use it,
        // order included.
        var reconciled = RollLayout.Reconcile(RollLayoutStorage.Load(document), catalog.Views);
        _usesLayout = reconciled.Count > 0;

        IReadOnlyList<string> chosen;
        if (_usesLayout)
        {
            // A view that the layout lists but that is already placed on another sheet is reported
            // by name and sheet, then excluded.
            var elsewhere = reconciled.Where(k => _infos[k].IsOnOtherSheet).ToList();
            if (elsewhere.Count > 0)
            {
                warnings.Add(Tr(context, "Başka bir paftada olduğu için atlandı (Revit bir görünümü iki paftaya koymaz): ",
                                "Skipped, already on another sheet (Revit cannot place a view on two sheets): ") +
                             string.Join(", ", elsewhere.Select(k => _infos[k].Name + " (" + _infos[k].PlacedOnSheet + ")")));
            }

            chosen = reconciled.Where(k => !_infos[k].IsOnOtherSheet).ToList();
            // The list is the architect's deliberate order, not an arrangement suggestion.
            _effectiveSettings.OrderMode = RollOrderMode.Manual;
            warnings.Insert(0, Tr(context, $"Pafta Düzeni'ndeki sıra kullanılıyor: {chosen.Count} görünüm.",
                                   $"Using the order from Sheet Layout: {chosen.Count} view(s)."));
        }
        else
        {
            // No layout: one-off roll from the current selection or all unplaced views.
            var selected = context.UiDocument.Selection.GetElementIds().Select(id => id.Value.ToString()).ToHashSet();
            var scope = catalog.Views.Where(v => selected.Count == 0 || selected.Contains(v.Key)).ToList();

            var already_placed = scope.Where(v => v.PlacedOnSheet.Length > 0).ToList();
            // Placed views are reported only for an explicit selection; with no selection they are
            // silently left out.
            if (selected.Count > 0 && already_placed.Count > 0)
            {
                warnings.Add(Tr(context, "Zaten bir paftada olduğu için atlandı: " + string.Join(", ", already_placed.Select(v => v.Name)),
                                "Skipped, already on a sheet: " + string.Join(", ", already_placed.Select(v => v.Name))));
            }

            chosen = scope.Where(v => v.PlacedOnSheet.Length == 0).Select(v => v.Key).ToList();
            warnings.Add(Tr(context, "İpucu: ruloya hangi çizimlerin hangi sırayla gireceğini Paftalama → Pafta Düzeni'nden belirleyebilirsiniz.",
                            "Tip: choose which drawings go on the roll, and in what order, in Sheets → Sheet Layout."));
        }

        context.LogInfo($"rulo şablon: kapak eni {_effectiveSettings.CoverWidthMm:0} mm, antet şeridi {_effectiveSettings.TitleBlockSizeMm:0} mm, " +
                        $"kaynak {(_usesLayout ? "Pafta Düzeni" : "seçim/yerleşmemiş")}, {chosen.Count} görünüm");
        // The chosen keys are turned into planner items in their listed order, which the planner
        // follows in manual mode.
        return RollSheetPlanner.Plan(RollLayout.ToItems(chosen, catalog.Views), _effectiveSettings);
    }

    /// <summary>
    /// Each known error gets a bilingual message; any other value maps to a generic one.
    /// </summary>
    private static LocalizedText ErrorMessage(RollSheetError error) => error switch
    {
        RollSheetError.NoItems => new LocalizedText(
            "Dizilecek görünüm bulunamadı. Paftalama → Pafta Düzeni'nden ruloya girecek çizimleri seçin " +
            "ya da Proje Tarayıcısı'ndan görünüm seçip yeniden deneyin.",
            "No views to lay out. Choose the drawings for the roll in Sheets → Sheet Layout, " +
            "or select views in the Project Browser and try again."),
        RollSheetError.InvalidSettings => new LocalizedText(
            "Ayarlar geçersiz: boşluklar negatif olamaz ve seçilen rulo eninde çizime yer kalmalı.",
            "Invalid settings: gaps cannot be negative and the chosen roll width must leave room for drawings."),
        _ => new LocalizedText("Bilinmeyen hata.", "Unknown error.")
    };

    /// <summary>
    /// Any language other than Turkish gets the English text.
    /// </summary>
    private static string Tr(ICommandContext context, string tr, string en) =>
        context.Language == AppLanguage.Turkish ? tr : en;
}
