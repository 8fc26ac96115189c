/*
 * Edits the area-plan view settings held in the WF_ view templates of the active document.
 * PrepareSettings fills the settings object from CalculationViewTemplates.Read. Execute passes the
 * edited object to CalculationViewTemplates.Write, logs how many items changed and how many notes
 * came back, and returns both with the result.
 */
using Autodesk.Revit.Attributes;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Core.Regulation;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Revit.Adapter.Commands;

[Transaction(TransactionMode.Manual)]
public sealed class CalculationViewsCommand : GalveTecExternalCommand
{
    public override string Id => "galvetec.calculation-views";
    public override LocalizedText DisplayName => new(
        "Hesap Görünüm Ayarları", "Calculation View Settings");
    public override LocalizedText Description => new(
        "Emsal, %30 ve bağımsız bölüm alan planlarında görünecek kategorileri, ölçeği ve detay seviyesini WF_ görünüm şablonlarına yazar.",
        "Writes visible categories, scale and detail level of the FAR, 30% and unit area plans to the WF_ view templates.");
    public override string TabKey => "galvetec.mimari";
    public override string PanelKey => "mimari.hesaplar";
    public override string IconKey => "settings";

    public override Type SettingsType => typeof(CalculationViewSettings);
    public override string EditorKey => "calculation-views";

    public override void PrepareSettings(ICommandContext context, object? settings)
    {
        var document = ((IRevitCommandContext)context).Document!;
        var current = CalculationViewTemplates.Read(document);
        // settings must be a CalculationViewSettings: another type throws InvalidCastException,
        // and null fails at the first assignment below.
        var ours = (CalculationViewSettings)settings!;
        ours.Emsal = current.Emsal;
        ours.ThirtyPercent = current.ThirtyPercent;
        ours.Units = current.Units;
    }

    public override ExecutionResult Execute(ICommandContext context, object? settings)
    {
        var document = ((IRevitCommandContext)context).Document!;
        var chosen = (CalculationViewSettings)settings!;
        var (changed, notes) = CalculationViewTemplates.Write(document, chosen);
        context.LogInfo($"{Id}: değişen={changed.Count} not={notes.Count}");
        // The changed items travel with the result. Notes become Errors only when there is at
        // least one, so an empty list is never reported as errors.
        return ExecutionResult.Ok(new(
            "Hesap görünüm ayarları şablonlara yazıldı ve hesap planlarına uygulandı.",
            "Calculation view settings were written to the templates and applied to the calculation plans."), changed)
            with { Errors = notes.Count > 0 ? notes : null };
    }
}
