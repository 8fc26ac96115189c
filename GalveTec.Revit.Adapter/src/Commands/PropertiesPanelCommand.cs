using System;
using Autodesk.Revit.Attributes;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Revit.Adapter.Framework;

namespace GalveTec.Revit.Adapter.Commands;

/// <summary>
/// Opens the Properties pane, which shows the properties of the selection or the active view and
/// switches their type from its type list.
/// </summary>
[Transaction(TransactionMode.Manual)]
public sealed class PropertiesPanelCommand : GalveTecExternalCommand
{
    public override string Id => "galvetec.properties-panel";

    public override LocalizedText DisplayName => new("Özellikler", "Properties");

    public override LocalizedText Description => new(
        "Seçili öğelerin ya da etkin görünümün özelliklerini gösteren paneli açar; tip listesinden tip değiştirilir.",
        "Opens the panel showing the properties of the selection or the active view; its type list changes their type.");

    public override string TabKey => "galvetec.mimari";

    public override string PanelKey => "mimari.proje";

    public override string IconKey => "properties";

    /// <summary>
    /// As with the Library pane, no open document is required to show the pane.
    /// </summary>
    public override CommandAvailability Availability => new(RequiresActiveDocument: false, ModifiesDocument: false);

    public override ExecutionResult Execute(ICommandContext context, object? settings)
    {
        try
        {
            // The pane is looked up by its registered id; an unregistered pane throws.
            ((IRevitCommandContext)context).UiApplication.GetDockablePane(GalveTecPanes.Properties).Show();
        }
        catch (Exception ex)
        {
            context.LogError("Özellikler paneli açılamadı.", ex);
            return ExecutionResult.Fail(new LocalizedText(
                "Özellikler paneli açılamadı. Revit'i yeniden başlatmayı deneyin.",
                "The properties panel could not be opened. Try restarting Revit."));
        }

        return ExecutionResult.Ok(new LocalizedText("Özellikler paneli açıldı.", "Properties panel opened."));
    }
}
