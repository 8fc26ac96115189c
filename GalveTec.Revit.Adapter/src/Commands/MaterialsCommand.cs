using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Contracts.Materials;
using GalveTec.Core.Materials;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Revit.Adapter.Commands;

/// <summary>
/// <c>Malzemeler</c> ribbon button: opens the material library, adds the selected Turkish
/// materials to the project and stops — "Aktar" only adds, it never applies a material to the
/// selected elements (that is what "Malzeme Uygula" is for).
///
/// Materials are only added to an editable project document; family documents and
/// read-only documents are refused.
/// </summary>
[Transaction(TransactionMode.Manual)]
public sealed class MaterialsCommand : GalveTecExternalCommand
{
    /// <inheritdoc />
    public override string Id => "galvetec.materials";

    /// <inheritdoc />
    public override LocalizedText DisplayName => new("Malzemeler", "Materials");

    /// <inheritdoc />
    public override LocalizedText Description => new(
        "Türk standartlarına göre ön tanımlı malzeme kütüphanesini açar; seçilen malzemeler " +
        "fiziksel ve ısıl değerleriyle projeye aktarılır.",
        "Opens the library of materials predefined to Turkish standards; selected materials are " +
        "added with their physical and thermal values.");

    /// <inheritdoc />
    public override string TabKey => "galvetec.mimari";

    /// <inheritdoc />
    public override string PanelKey => "mimari.kutuphane-cikti";

    /// <inheritdoc />
    public override string IconKey => "materials";

    /// <inheritdoc />
    public override CommandAvailability Availability => new(ModifiesDocument: false);

    /// <inheritdoc />
    public override ExecutionResult Execute(ICommandContext context, object settings)
    {
        // Availability leaves the writable check to this command (it opens its own transaction), so
        // the explicit family and read-only check below guards every invocation.
        var revit = (IRevitCommandContext)context;
        Document document = revit.Document;
        AppLanguage language = context.Language;

        // Only an editable project document is a valid target.
        if (document.IsFamilyDocument || document.IsReadOnly)
        {
            return ExecutionResult.Fail(new LocalizedText(
                "Malzemeler yalnızca düzenlenebilir bir proje dosyasına aktarılır.",
                "Materials can only be added to an editable project file."));
        }

        // Like the license service, the dialog may have failed to start; the button stays and
        // reports the failure.
        IMaterialLibraryDialog? dialog = GalveTecRuntime.MaterialLibrary;
        if (dialog is null)
        {
            return ExecutionResult.Fail(new LocalizedText(
                "Malzeme Kütüphanesi penceresi başlatılamadı.",
                "The Material Library window could not be started."));
        }

        // Read the names already in the document so the dialog can mark rows that would be
        // updated instead of added.
        List<string> existing = new FilteredElementCollector(document)
            .OfClass(typeof(Material))
            .Select(m => m.Name)
            .ToList();

        // The title is resolved to the current language here because the model carries plain
        // strings, not localized text.
        MaterialLibraryModel model = MaterialLibrary.Build(
            new LocalizedText("Malzeme Kütüphanesi", "Material Library").Get(language),
            existing);

        IReadOnlyList<MaterialLibrarySelection>? selections = dialog.ShowFor(
            model,
            revit.UiApplication.MainWindowHandle);

        // A closed dialog (null) and an empty selection are both treated as a user cancel, so no
        // empty transaction is opened.
        if (selections is null || selections.Count == 0)
        {
            return ExecutionResult.Cancelled;
        }

        // Only the selected keys go to Resolve; the dialog rows themselves are not trusted as
        // definitions.
        IReadOnlyList<MaterialDefinition> definitions =
            MaterialLibrary.Resolve(selections.Select(s => s.Key));

        // All materials are installed in one transaction named after the button, so a single undo
        // removes the whole import.
        return TransactionRunner.RunSingle(
            document,
            DisplayName.Get(language),
            delegate
            {
                MaterialInstaller.Result result =
                    MaterialInstaller.Install(document, revit.UiApplication.Application, definitions, true, language);

                // Returning Fail from inside the runner is expected to roll the transaction back,
                // so nothing partial stays when every material failed.
                if (result.Materials.Count == 0)
                {
                    return ExecutionResult.Fail(
                        new LocalizedText("Hiçbir malzeme aktarılamadı.", "No materials could be added."),
                        result.Errors.ToArray());
                }

                // The installed material names become the command outputs for whatever reports or
                // chains on them.
                var outputs = new List<string>();
                outputs.AddRange(result.Materials.Keys);

                // The message omits the updated and issues parts when their counts are zero, e.g.
                // "3 materials added." versus "3 materials added, 1 updated, 2 issues."
                return ExecutionResult.Ok(new LocalizedText(
                        $"{result.Created} malzeme eklendi" +
                            (result.Updated > 0 ? $", {result.Updated} malzeme güncellendi" : "") +
                            (result.Errors.Count > 0 ? $", {result.Errors.Count} sorun var." : "."),
                        $"{result.Created} materials added" +
                            (result.Updated > 0 ? $", {result.Updated} updated" : "") +
                            (result.Errors.Count > 0 ? $", {result.Errors.Count} issues." : ".")),
                    outputs)
                    with
                    { Errors = result.Errors.Count > 0 ? result.Errors.ToArray() : null };
            });
    }
}
