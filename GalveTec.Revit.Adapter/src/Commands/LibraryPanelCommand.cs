/*
 * Shows the Library dockable pane and reports whether that worked. The availability settings let
 * it run with no document open, no selection and in any view, and they mark it as not changing the
 * document. If showing the pane throws, the error is logged and returned as a failed result
 * instead of propagating.
 */
using System;
using Autodesk.Revit.Attributes;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Revit.Adapter.Framework;

namespace GalveTec.Revit.Adapter.Commands;

/// <summary>
/// Opens the Library pane, where a type is chosen and its placement begins.
/// </summary>
[Transaction(TransactionMode.Manual)]
public sealed class LibraryPanelCommand : GalveTecExternalCommand
{
    public override string Id => "galvetec.library-panel";

    public override LocalizedText DisplayName => new("Kütüphane", "Library");

    public override LocalizedText Description => new(
        "Duvar, kapı, pencere ve kolon tiplerini listeleyen paneli açar; tipe çift tıklayınca yerleştirme başlar.",
        "Opens the panel listing wall, door, window and column types; double-click a type to start placing it.");

    public override string TabKey => "galvetec.mimari";

    public override string PanelKey => "mimari.kutuphane-cikti";

    public override string IconKey => "library";

    /// <summary>
    /// Needing no document or selection keeps the pane reachable from an empty Revit session.
    /// </summary>
    public override CommandAvailability Availability => new(
        RequiresActiveDocument: false,
        RequiresSelection: false,
        AllowedViews: ViewKind.Any,
        ModifiesDocument: false,
        SuppressRevitWarnings: false);

    public override ExecutionResult Execute(ICommandContext context, object? settings)
    {
        Autodesk.Revit.UI.UIApplication application = ((IRevitCommandContext)context).UiApplication;
        try
        {
            // Any exception from finding or showing the pane is caught, including one for a pane
            // id that is not registered.
            application.GetDockablePane(GalveTecPanes.Library).Show();
        }
        catch (Exception ex)
        {
            context.LogError("Kütüphane paneli açılamadı.", ex);
            return ExecutionResult.Fail(
                new LocalizedText(
                    "Kütüphane paneli açılamadı. Revit'i yeniden başlatmayı deneyin.",
                    "The library panel could not be opened. Try restarting Revit."),
                errors: null);
        }

        return ExecutionResult.Ok(
            new LocalizedText("Kütüphane paneli açıldı.", "Library panel opened."));
    }
}
