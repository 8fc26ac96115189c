/*
 * Copies the prefixed types and view templates of a standards project file into the open, editable
 * project, and can also switch its existing levels, grids and sections to prefixed types. Execute
 * checks the target and finds the source file, then opens that file before any transaction. It
 * lists what to copy and runs the copying and conversion inside one TransactionRunner.RunSingle
 * call. The source document is closed without saving on every path out of the try block, including
 * when a step throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Core.Standards;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Revit.Adapter.Commands;

/// <summary>
/// Mimari → Proje: copies the pack's WF_ types and view templates from the standards project
/// (GalveTec-Standart.rvt) into the open project.
/// </summary>
[Transaction(TransactionMode.Manual)]
public sealed class ProjectStandardsCommand : GalveTecExternalCommand
{
    /// <summary>
    /// The runner uses this id as the key for saved settings and for the licence check.
    /// </summary>
    public override string Id => "galvetec.project-standards";

    public override LocalizedText DisplayName => new("Proje Standartları", "Project Standards");

    public override LocalizedText Description => new(
        "GalveTec standart projesindeki WF_ tiplerini ve görünüm şablonlarını projeye aktarır.",
        "Copies the WF_ types and view templates of the GalveTec standards project into this project.");

    public override string TabKey => "galvetec.mimari";

    public override string PanelKey => "mimari.proje";

    public override string IconKey => "project_standards";

    /// <summary>
    /// The runner loads or creates a settings object of this type and passes it to Execute, which
    /// relies on it being a ProjectStandardsSettings.
    /// </summary>
    public override Type SettingsType => typeof(ProjectStandardsSettings);

    /// <summary>
    /// The standards project is opened before the command's own transaction starts.
    /// </summary>
    public override CommandAvailability Availability => new(RequiresActiveDocument: true, ModifiesDocument: false);

    public override ExecutionResult Execute(ICommandContext context, object? settings)
    {
        var revit = (IRevitCommandContext)context;
        var document = revit.Document!;
        var options = (ProjectStandardsSettings)settings!;
        // The runner checks editability only for commands that modify the document, and this
        // command declares ModifiesDocument false, so it checks here itself.
        if (document.IsFamilyDocument || document.IsReadOnly)
            return ExecutionResult.Fail(new LocalizedText(
                "Standartlar yalnızca düzenlenebilir bir proje dosyasına aktarılır.",
                "Standards can only be copied into an editable project file."));

        var path = ProjectStandards.FindSourceFile();
        if (path is null)
            return ExecutionResult.Fail(new LocalizedText(
                $"{ProjectStandards.FileName} bulunamadı. Dosyayı {ProjectStandards.UserLibraryPath} konumuna koyun.",
                $"{ProjectStandards.FileName} was not found. Put the file at {ProjectStandards.UserLibraryPath}."));

        // The file is opened outside any transaction, which is possible because the runner does
        // not wrap this command in one.
        var source = revit.UiApplication.Application.OpenDocumentFile(path);
        try
        {
            // Types already in the project are left out unless the families are to be updated from
            // the source file; on a name clash the paste itself keeps the project's type
            // (ProjectStandards.Copy, KeepDestinationTypes).
            var types = ProjectStandards.CollectTypes(source, ProjectStandards.Prefix, false);
            // This is worked out from the full list before any filtering, so it can also fill the
            // unchanged report when existing types are skipped.
            var present = types.Where(t => ProjectStandards.FindExisting(document, t) is not null).ToList();
            // For example, with 10 source types of which 3 already exist and overwriting off, 7
            // types are pasted and the 3 others are reported as unchanged.
            if (!options.OverwriteFamilies)
                types = types.Except(present).ToList();
            var templates = ProjectStandards.CollectViewTemplates(source, ProjectStandards.Prefix);

            return TransactionRunner.RunSingle(document, DisplayName.Get(context.Language), () =>
            {
                var (copied, failed) = ProjectStandards.Copy(source, types, document);
                var (copiedTemplates, failedTemplates) = ProjectStandards.CopyViewTemplates(source, templates, document);
                // Converted elements count as changes and are listed together with the copied
                // types and templates.
                var converted = options.ConvertExisting ? ConvertExisting(document) : new List<string>();
                var changed = copied.Concat(copiedTemplates).Concat(converted).ToList();
                var errors = failed.Concat(failedTemplates).ToList();
                // The command fails only when nothing changed and there were errors; with no
                // changes and no errors it still returns Ok with zero counts.
                if (changed.Count == 0 && errors.Count > 0)
                    return ExecutionResult.Fail(new LocalizedText("Hiçbir standart aktarılamadı.", "No standards could be copied."), errors);
                // When overwriting, the present types were pasted too, so there is no unchanged
                // list.
                var unchanged = options.OverwriteFamilies ? null : present.Select(ProjectStandards.Label).ToList();
                // Errors stays null rather than empty, so the runner's result dialog lists nothing
                // for it.
                return ExecutionResult.Ok(new LocalizedText(
                        $"{copied.Count} tip, {copiedTemplates.Count} görünüm şablonu aktarıldı, {converted.Count} öğe GalveTec tipine çevrildi" +
                        (errors.Count > 0 ? $", {errors.Count} sorun var." : "."),
                        $"{copied.Count} types, {copiedTemplates.Count} view templates copied, {converted.Count} elements switched to GalveTec types" +
                        (errors.Count > 0 ? $", {errors.Count} issues." : ".")),
                    changed, unchanged) with { Errors = errors.Count > 0 ? errors : null };
            });
        }
        finally
        {
            // This runs after RunSingle has returned or thrown, so the source file stays open for
            // the whole copy.
            source.Close(false);
        }
    }

    /// <summary>
    /// Switches the project's levels, grids and sections whose type is not a WF_ type to the
    /// first WF_ type (by name) they may take.
    /// </summary>
    private static List<string> ConvertExisting(Document document)
    {
        var converted = new List<string>();
        // Only true section views that are not templates are taken from the ViewSection class;
        // levels and grids are taken whole.
        var elements = new FilteredElementCollector(document).OfClass(typeof(Level)).ToElements()
            .Concat(new FilteredElementCollector(document).OfClass(typeof(Grid)).ToElements())
            .Concat(new FilteredElementCollector(document).OfClass(typeof(ViewSection)).Cast<View>()
                .Where(v => !v.IsTemplate && v.ViewType == ViewType.Section));
        foreach (var element in elements)
        {
            // An element is skipped if its current type already carries the prefix; an element
            // whose type cannot be found as an ElementType is still considered.
            if (document.GetElement(element.GetTypeId()) is ElementType current
                && ProjectStandards.StartsWith(ProjectStandards.SafeName(current), ProjectStandards.Prefix))
                continue;
            // The candidates are the types the element may legally take; ordering them by ordinal
            // name makes the choice fixed, so of WF_B and WF_A the element gets WF_A.
            var standard = element.GetValidTypes().Select(document.GetElement).OfType<ElementType>()
                .Where(t => ProjectStandards.StartsWith(ProjectStandards.SafeName(t), ProjectStandards.Prefix))
                .OrderBy(t => t.Name, StringComparer.Ordinal)
                .FirstOrDefault();
            // An element with no prefixed candidate keeps its type and is not reported.
            if (standard is null)
                continue;
            element.ChangeTypeId(standard.Id);
            // Each entry reads as the element name followed by the new type name.
            converted.Add($"{element.Name} → {standard.Name}");
        }

        return converted;
    }
}
