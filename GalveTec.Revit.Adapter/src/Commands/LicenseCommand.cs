using Autodesk.Revit.Attributes;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Contracts.Services;
using GalveTec.Revit.Adapter.Framework;

namespace GalveTec.Revit.Adapter.Commands;

/// <summary>
/// The Lisans ribbon button shows the current license state and the actions the signed-in
/// account can take on it: connect (browser sign-in) for a trial or an activation.
/// </summary>
[Transaction(TransactionMode.Manual)]
public sealed class LicenseCommand : GalveTecExternalCommand
{
    /// <inheritdoc />
    public override string Id => "galvetec.license";

    /// <inheritdoc />
    public override LocalizedText DisplayName => new("Lisans", "License");

    /// <inheritdoc />
    public override LocalizedText Description => new(
        "Lisans durumunu gösterir; hesabınızla bağlanıp denemeyi ya da lisansınızı etkinleştirir.",
        "Shows the license status; connect your account to activate the trial or your license.");

    /// <inheritdoc />
    public override string TabKey => "galvetec.mimari";

    /// <inheritdoc />
    public override string PanelKey => "mimari.ayarlar";

    /// <inheritdoc />
    public override string IconKey => "license";

    /// <inheritdoc />
    public override CommandAvailability Availability => new(ModifiesDocument: false);

    /// <inheritdoc />
    public override ExecutionResult Execute(ICommandContext context, object settings)
    {
        // The license service is optional: when it could not start the button still has to
        // exist (so the ribbon layout stays stable) but there is nothing to show.
        ILicenseStatus? license = GalveTecRuntime.License;
        // A missing service is reported as a failure so the click still gives feedback instead of
        // silently doing nothing.
        if (license is null)
        {
            return ExecutionResult.Fail(new LocalizedText(
                "Lisans hizmeti bu oturumda başlatılamadı; ayrıntı için günlük dosyasına bakın.",
                "The license service could not start in this session; see the log file for details."));
        }

        // The cast assumes the framework always hands a Revit-backed context to commands on this
        // ribbon.
        var revit = (IRevitCommandContext)context;
        // The license window is parented to the Revit main window so it stays on top of it and
        // closes with it.
        license.ShowWindow(revit.UiApplication.MainWindowHandle);
        // Cancelled rather than Ok: the window handles its own actions, and this command changes
        // nothing in the document.
        return ExecutionResult.Cancelled;
    }
}
