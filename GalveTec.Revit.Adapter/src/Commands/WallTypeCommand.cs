/*
 * Adds GalveTec wall types to an editable project. The user picks entries in the material library
 * window, and each picked key is resolved to a wall definition. One transaction then installs the
 * layer materials, creates or reuses a basic wall type for each definition, and rebuilds its
 * compound structure from the definition's layers. A failure in one definition is recorded and the
 * loop moves on. The transaction fails only when no type could be created or rebuilt, and
 * otherwise reports counts and issues in both languages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Core.WallTypes;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Revit.Adapter.Commands;

[Transaction(TransactionMode.Manual)]
public sealed class WallTypeCommand : GalveTecExternalCommand
{
    /// <summary>
    /// Written to the wrapping-at-inserts parameter, but only for non-structural definitions.
    /// </summary>
    private const int WrapBoth = 3;

    public override string Id => "galvetec.wall-types";
    public override LocalizedText DisplayName => new("Duvar Tipleri", "Wall Types");
    public override LocalizedText Description => new(
        "Tuğla, gazbeton, bims, mantolamalı dış duvar ve perde tiplerini GalveTec malzemeleriyle projeye kurar.",
        "Creates brick, aerated concrete, pumice, insulated exterior and shear wall types with GalveTec materials.");
    public override string TabKey => "galvetec.mimari";
    public override string PanelKey => "mimari.kutuphane-cikti";
    public override string IconKey => "wall_types";
    public override CommandAvailability Availability =>
        new(RequiresActiveDocument: true, ModifiesDocument: false);

    public override ExecutionResult Execute(ICommandContext context, object? settings)
    {
        var revit = (IRevitCommandContext)context;
        var document = revit.Document;
        var language = context.Language;
        if (document.IsFamilyDocument || document.IsReadOnly)
            return ExecutionResult.Fail(new LocalizedText(
                "Duvar tipleri yalnızca düzenlenebilir bir proje dosyasına kurulur.",
                "Wall types can only be created in an editable project file."));
        var library = GalveTecRuntime.MaterialLibrary;
        if (library is null)
            return ExecutionResult.Fail(new LocalizedText("Kütüphane penceresi başlatılamadı.",
                "The library window could not be started."));
        var title = DisplayName.Get(language);
        // Names of the basic wall types already in the project are handed to the catalog model
        // before the window opens.
        var typeNames = BasicWallTypes(document).Select(t => t.Name).ToList();
        var model = WallCatalog.BuildLibrary(title, typeNames);
        var chosen = library.ShowFor(model, revit.UiApplication.MainWindowHandle);
        // A null selection, such as a closed window, is treated as empty. Keys that
        // `WallCatalog.Find` does not resolve to a `WallTypeDefinition` are dropped by `OfType`,
        // so an all-unknown selection ends as Cancelled.
        var definitions = (chosen ?? Array.Empty<GalveTec.Contracts.Materials.MaterialLibrarySelection>())
            .Select(s => WallCatalog.Find(s.Key))
            .OfType<WallTypeDefinition>()
            .ToList();
        if (definitions.Count == 0)
            return ExecutionResult.Cancelled;
        return TransactionRunner.RunSingle(document, DisplayName.Get(language), () =>
        {
            // Duplicating needs an existing basic type as its source. Ordinal name ordering makes
            // the choice independent of collector order, and the source's layers are replaced
            // later anyway.
            var templateType = BasicWallTypes(document).OrderBy(t => t.Name, StringComparer.Ordinal).FirstOrDefault();
            if (templateType is null)
                return ExecutionResult.Fail(new LocalizedText(
                    "Projede şablon olarak kullanılabilecek temel duvar tipi bulunamadı.",
                    "No basic wall type is available in this project to use as a template."));
            // Materials for every layer of every selected definition are installed in one call,
            // repeats included. `BuildStructure` later looks them up by material name, and a
            // missing name throws `KeyNotFoundException`, which the loop catches.
            var layerMaterials = definitions.SelectMany(d => d.Layers).Select(l => l.Material);
            var materialInstall = MaterialInstaller.Install(document, revit.UiApplication.Application, layerMaterials, false, language);
            var created = new List<string>();
            var rebuilt = new List<string>();
            var errors = new List<string>(materialInstall.Errors);
            foreach (var definition in definitions)
            {
                try
                {
                    // The project is queried again on each pass. If two selected definitions share
                    // a name (ignoring case), the second finds the type the first one duplicated
                    // and counts as rebuilt.
                    var existing = BasicWallTypes(document).FirstOrDefault(t =>
                        string.Equals(t.Name, definition.Name, StringComparison.OrdinalIgnoreCase));
                    var type = existing ?? (WallType)templateType.Duplicate(definition.Name);
                    type.SetCompoundStructure(BuildStructure(definition, materialInstall.Materials));
                    // `?.` skips parameters this type does not expose instead of throwing.
                    type.get_Parameter(BuiltInParameter.FUNCTION_PARAM)?.Set((int)ToRevit(definition.Use));
                    if (!definition.Structural)
                        type.get_Parameter(BuiltInParameter.WRAPPING_AT_INSERTS_PARAM)?.Set(WrapBoth);
                    if (definition.Construction is {} construction)
                        type.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS)?.Set(construction);
                    (existing is null ? created : rebuilt).Add($"{definition.Name}: {definition.LayerSummary}");
                }
                catch (Exception ex) when (ex is Autodesk.Revit.Exceptions.ApplicationException
                    or System.ArgumentException or KeyNotFoundException)
                {
                    errors.Add($"{definition.Name}: {ex.Message}");
                }
            }
            // A failure here rolls the whole transaction back, materials installed above
            // included.
            if (created.Count == 0 && rebuilt.Count == 0)
                return ExecutionResult.Fail(new LocalizedText("Hiçbir duvar tipi kurulamadı.",
                    "No wall types could be created."), errors);
            // Checked over all selected definitions, not only the ones that succeeded, to decide
            // whether the shear-wall hint is appended.
            var hasStructural = definitions.Any(d => d.Structural);
            // Created names come before rebuilt ones in the item list. `Errors` stays null when
            // nothing failed, and material-install errors are counted as issues too.
            return ExecutionResult.Ok(new LocalizedText(
                $"{created.Count} duvar tipi kuruldu" + (rebuilt.Count > 0 ? $", {rebuilt.Count} tipin katmanları yenilendi" : "")
                + (materialInstall.Created > 0 ? $", {materialInstall.Created} malzeme eklendi" : "")
                + (errors.Count > 0 ? $", {errors.Count} sorun var." : ".")
                + (hasStructural ? " Perdeleri çizdikten sonra örnekte Taşıyıcı'yı işaretleyip Structural Usage = Shear seçin." : ""),
                $"{created.Count} wall types created" + (rebuilt.Count > 0 ? $", {rebuilt.Count} rebuilt" : "")
                + (materialInstall.Created > 0 ? $", {materialInstall.Created} materials added" : "")
                + (errors.Count > 0 ? $", {errors.Count} issues." : ".")
                + (hasStructural ? " After drawing shear walls, tick Structural and set Structural Usage = Shear." : "")),
                [.. created, .. rebuilt]) with { Errors = errors.Count > 0 ? errors : null };
        });
    }

    /// <summary>
    /// Turns the definition's layers, in list order, into a compound structure. Index 0 is the
    /// exterior side, since the exterior shell count equals the number of layers before the first
    /// core layer. `core`/`coreEnd` hold the first and last core indices. Example: [plaster,
    /// brick(core), plaster] gives Finish1, Structure, Finish2. Exterior and interior shells are 1
    /// and 3-1-1=1, the structural index is 1, and layers 0 and 2 wrap.
    /// </summary>
    private static CompoundStructure BuildStructure(WallTypeDefinition definition, IReadOnlyDictionary<string, Material> materials)
    {
        var layers = new List<CompoundStructureLayer>();
        var core = -1;
        var coreEnd = -1;
        for (var i = 0; i < definition.Layers.Count; i++)
        {
            var layer = definition.Layers[i];
            var isCore = layer.Role == WallLayerRole.Core;
            if (isCore)
            {
                if (core < 0) core = i;
                coreEnd = i;
            }
            // Core layers from the insulation group become Insulation, and other core layers
            // become Structure. A non-core layer before any core layer is Finish1. Any later
            // non-core layer, including one sitting between two core layers, is Finish2.
            var function = isCore
                ? layer.Material.Group == GalveTec.Core.Materials.MaterialCatalog.Groups.Insulation
                    ? MaterialFunctionAssignment.Insulation : MaterialFunctionAssignment.Structure
                : core < 0 ? MaterialFunctionAssignment.Finish1 : MaterialFunctionAssignment.Finish2;
            layers.Add(new CompoundStructureLayer(
                UnitConversion.MmToFeet(layer.ThicknessMm), function, materials[layer.Material.Name].Id));
        }
        var structure = CompoundStructure.CreateSimpleCompoundStructure(layers);
        // With no core layer, the simple structure is returned without shells, a structural index
        // or wrapping flags.
        if (core >= 0)
        {
            structure.SetNumberOfShellLayers(ShellLayerType.Exterior, core);
            structure.SetNumberOfShellLayers(ShellLayerType.Interior, layers.Count - 1 - coreEnd);
            // Scans the core range from its interior end, so the structural index lands on the
            // last Structure layer. An all-insulation core leaves it unset.
            for (var i = coreEnd; i >= core; i--)
            {
                if (layers[i].Function == MaterialFunctionAssignment.Structure)
                {
                    structure.StructuralMaterialIndex = i;
                    break;
                }
            }
            for (var i = 0; i < layers.Count; i++)
                structure.SetParticipatesInWrapping(i, i < core || i > coreEnd);
        }
        return structure;
    }

    /// <summary>
    /// Every use other than exterior and basement-retaining maps to Interior.
    /// </summary>
    private static WallFunction ToRevit(WallUse use) => use switch
    {
        WallUse.Exterior => WallFunction.Exterior,
        WallUse.BasementRetaining => WallFunction.Retaining,
        _ => WallFunction.Interior,
    };

    /// <summary>
    /// Only Basic kind wall types are kept, which excludes curtain and stacked types. The list is
    /// materialized so each call sees the project's current state.
    /// </summary>
    private static List<WallType> BasicWallTypes(Document document) =>
        new FilteredElementCollector(document).OfClass(typeof(WallType))
            .Cast<WallType>().Where(t => t.Kind == WallKind.Basic).ToList();
}
