/*
 * Lets the user pick column sizes from a library dialog and creates or updates them as types of
 * one rectangular column family, each with its chosen structural concrete. Execute first checks
 * that the document is an editable project and that a library dialog exists. It then finds the
 * family in the project, or else a family file on disk. After the user confirms, one transaction
 * loads the family if needed, installs the chosen concretes and writes each size into a family
 * type. Any failure is collected per type rather than aborting the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Contracts.Materials;
using GalveTec.Core.Families;
using GalveTec.Core.Materials;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Revit.Adapter.Commands;

/// <summary>
/// <c>Kolon Tipleri</c>: opens the column size library and creates the chosen sizes as types of
/// the WF_Kolon Dikdörtgen family, each with its chosen concrete.
/// </summary>
[Transaction(TransactionMode.Manual)]
public sealed class ColumnTypesCommand : GalveTecExternalCommand
{
    public override string Id => "galvetec.column-types";

    public override LocalizedText DisplayName => new("Kolon Tipleri", "Column Types");

    public override LocalizedText Description => new(
        "Kare ve dikdörtgen betonarme kolon boyutlarını, seçilen betonla, WF_Kolon Dikdörtgen ailesinin tipleri olarak projeye kurar.",
        "Creates square and rectangular concrete column sizes, with the chosen concrete, as types of the WF_Kolon Dikdörtgen family.");

    public override string TabKey => "galvetec.mimari";

    public override string PanelKey => "mimari.kutuphane-cikti";

    public override string IconKey => "column_types";

    public override CommandAvailability Availability => new(RequiresActiveDocument: true, ModifiesDocument: false);

    public override ExecutionResult Execute(ICommandContext context, object? settings)
    {
        var revit = (IRevitCommandContext)context;
        var document = revit.Document!;
        var language = context.Language;
        if (document.IsFamilyDocument || document.IsReadOnly)
            return ExecutionResult.Fail(new LocalizedText(
                "Kolon tipleri yalnızca düzenlenebilir bir proje dosyasına kurulur.",
                "Column types can only be created in an editable project file."));
        var library = GalveTecRuntime.MaterialLibrary;
        if (library is null)
            return ExecutionResult.Fail(new LocalizedText("Kütüphane penceresi başlatılamadı.",
                "The library window could not be started."));

        // The family is taken from the project, or else loaded from the GalveTec library folders.
        var family = new FilteredElementCollector(document).OfClass(typeof(Family)).Cast<Family>()
            .FirstOrDefault(f => f.Name == ColumnTypes.FamilyName);
        // The file search runs only when the project lacks the family, so path is non-null exactly
        // when the family must still be loaded inside the transaction.
        var path = family is null ? FindFamilyFile() : null;
        if (family is null && path is null)
            return ExecutionResult.Fail(new LocalizedText(
                $"{ColumnTypes.FamilyFileName} projede yok ve kütüphane klasöründe bulunamadı.",
                $"{ColumnTypes.FamilyFileName} is not in the project and was not found in the library folder."));

        // Existing type names come from the project's family; when the family is not yet loaded,
        // the dialog gets an empty list.
        var model = ColumnTypes.BuildLibrary(DisplayName.Get(language),
            family is null ? Array.Empty<string>() : Symbols(family).Select(s => s.Name).ToList());
        var chosen = library.ShowFor(model, revit.UiApplication.MainWindowHandle);
        // A closed dialog and an empty selection both end as a cancel, before any transaction
        // starts.
        if (chosen is null || chosen.Count == 0)
            return ExecutionResult.Cancelled;
        // A row without a concrete of its own takes the dialog's default concrete.
        string ConcreteOf(MaterialLibrarySelection s) => s.Choice ?? model.DefaultChoice!;

        return TransactionRunner.RunSingle(document, DisplayName.Get(language), () =>
        {
            // Loading happens inside the transaction, so a family loaded here is undone along with
            // everything else if no type is created.
            if (family is null && (!document.LoadFamily(path!, out family) || family is null))
                return ExecutionResult.Fail(new LocalizedText($"{path} yüklenemedi.", $"{path} could not be loaded."));
            // Only catalog concretes named by at least one selection, directly or through the
            // default, are installed.
            var concretes = MaterialCatalog.Concretes.Where(c => chosen.Any(s => ConcreteOf(s) == c.Name));
            var installed = MaterialInstaller.Install(document, revit.UiApplication.Application, concretes, false, language);
            var created = new List<string>();
            var updated = new List<string>();
            var errors = new List<string>(installed.Errors);
            foreach (var selection in chosen)
            {
                // Keys that do not parse as a size are skipped silently; they are neither created
                // nor reported as errors.
                if (ColumnSize.Parse(selection.Key) is not { } size)
                    continue;
                try
                {
                    // The symbol list is re-read on each pass so that a type duplicated for an
                    // earlier selection is found by name. A repeated key therefore updates that
                    // type instead of duplicating it again.
                    var symbols = Symbols(family);
                    var existing = symbols.FirstOrDefault(s => s.Name == size.TypeName);
                    // A new type is copied from the first type in ordinal name order, so it
                    // inherits that type's other parameter values.
                    var symbol = existing ?? (FamilySymbol)symbols.First().Duplicate(size.TypeName);
                    SetCm(symbol, ColumnTypes.WidthParameter, size.B);
                    SetCm(symbol, ColumnTypes.DepthParameter, size.H);
                    // If the concrete was not installed, the material parameter is left as it was,
                    // and the type still counts as created or updated.
                    if (installed.Materials.TryGetValue(ConcreteOf(selection), out var concrete))
                        symbol.get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM)?.Set(concrete.Id);
                    (existing is null ? created : updated).Add($"{size.TypeName}: {ConcreteOf(selection)}");
                }
                catch (Exception ex) when (ex is Autodesk.Revit.Exceptions.ApplicationException or ArgumentException)
                {
                    // A failure, such as a missing size parameter, is recorded for that type
                    // alone; the loop continues with the next selection.
                    errors.Add($"{size.TypeName}: {ex.Message}");
                }
            }

            // Nothing created rolls the whole transaction back, the family load included.
            if (created.Count == 0 && updated.Count == 0)
                return ExecutionResult.Fail(new LocalizedText("Hiçbir kolon tipi kurulamadı.", "No column types could be created."), errors);
            // The result lists created names before updated ones, and Errors stays null when there
            // were none.
            return ExecutionResult.Ok(new LocalizedText(
                    $"{created.Count} kolon tipi kuruldu" + (updated.Count > 0 ? $", {updated.Count} tip güncellendi" : "") +
                    (errors.Count > 0 ? $", {errors.Count} sorun var." : "."),
                    $"{created.Count} column types created" + (updated.Count > 0 ? $", {updated.Count} updated" : "") +
                    (errors.Count > 0 ? $", {errors.Count} issues." : ".")),
                [.. created, .. updated]) with { Errors = errors.Count > 0 ? errors : null };
        });
    }

    /// <summary>
    /// Ordinal sorting makes the choice of template type for duplication independent of collector
    /// order.
    /// </summary>
    private static List<FamilySymbol> Symbols(Family family) =>
        family.GetFamilySymbolIds().Select(family.Document.GetElement).OfType<FamilySymbol>()
            .OrderBy(s => s.Name, StringComparer.Ordinal).ToList();

    /// <summary>
    /// The size parameters must exist in the family; a missing one fails that type.
    /// </summary>
    private static void SetCm(FamilySymbol symbol, string name, int cm) =>
        (symbol.LookupParameter(name) ?? throw new ArgumentException($"{ColumnTypes.FamilyName}: '{name}' parametresi yok."))
            .Set(UnitConversion.MmToFeet(cm * 10));

    /// <summary>
    /// The family file in the same library folders as the standards project: the user's, then the
    /// machine-wide one, then the add-in's content folder.
    /// </summary>
    private static string? FindFamilyFile() => new[]
        {
            Path.GetDirectoryName(ProjectStandards.UserLibraryPath) ?? string.Empty,
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GalveTec", "Library"),
            Path.Combine(Path.GetDirectoryName(typeof(ColumnTypesCommand).Assembly.Location) ?? string.Empty, "Content"),
        }
        .Select(folder => Path.Combine(folder, ColumnTypes.FamilyFileName))
        .FirstOrDefault(File.Exists);
}
