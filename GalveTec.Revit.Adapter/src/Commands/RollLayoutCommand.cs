using System;
using System.Linq;
using Autodesk.Revit.Attributes;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Core.RollSheet;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Revit.Adapter.Commands;

/// <summary>
/// Paftalama → Pafta Düzeni: chooses which views go on the roll sheet and in what order. The
/// choice is stored in the project (RollLayoutStorage), where Otomatik Paftala reads it.
/// </summary>
[Transaction(TransactionMode.Manual)]
public sealed class RollLayoutCommand : GalveTecExternalCommand
{
    public override string Id => "galvetec.roll-layout";

    public override LocalizedText DisplayName => new("Pafta Düzeni", "Sheet Layout");

    public override LocalizedText Description => new(
        "Rulo paftaya girecek görünümleri ve sıralarını seçer; seçim projeye kaydedilir ve Otomatik Paftala bu sırayı kullanır.",
        "Chooses the views that go on the roll sheet and their order; the choice is saved in the project and Auto Sheet uses it.");

    public override string TabKey => "galvetec.mimari";

    public override string PanelKey => "mimari.paftalama";

    public override string IconKey => "sheet_layout";

    public override Type SettingsType => typeof(RollLayoutSettings);

    public override string EditorKey => "roll-layout";

    /// <summary>
    /// Writing the layout record needs the runner's transaction.
    /// </summary>
    public override CommandAvailability Availability => new(RequiresActiveDocument: true, ModifiesDocument: true);

    /// <summary>
    /// The editor gets the views the roll can take, the saved order that still names a view, and
    /// the user's saved roll settings (without the template widths).
    /// </summary>
    public override void PrepareSettings(ICommandContext context, object? settings)
    {
        var document = ((IRevitCommandContext)context).Document!;
        var layout = (RollLayoutSettings)settings!;
        layout.Available = RollViewCatalog.Collect(document, context).Views.ToList();
        layout.Selected = RollLayout.Reconcile(RollLayoutStorage.Load(document), layout.Available);
        layout.Planning = RollSheetSetup.SavedUserSettings();
    }

    public override ExecutionResult Execute(ICommandContext context, object? settings)
    {
        var layout = (RollLayoutSettings)settings!;
        RollLayoutStorage.Save(((IRevitCommandContext)context).Document!, layout.Selected);
        // The planning settings edited in the layout window are the roll sheet's own settings.
        GalveTecRuntime.SettingsStore?.Save(RollSheetSetup.RollSheetCommandId, layout.Planning);
        return layout.Selected.Count == 0
            ? ExecutionResult.Ok(new LocalizedText(
                "Pafta Düzeni boşaltıldı; Otomatik Paftala seçili ya da paftaya yerleşmemiş görünümleri dizer.",
                "Sheet Layout cleared; Auto Sheet lays out the selected or unplaced views."))
            : ExecutionResult.Ok(new LocalizedText(
                $"Pafta Düzeni kaydedildi: {layout.Selected.Count} görünüm. Otomatik Paftala bu sırayı kullanır.",
                $"Sheet Layout saved: {layout.Selected.Count} view(s). Auto Sheet uses this order."));
    }
}
