using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Contracts.Services;
using Result = Autodesk.Revit.UI.Result;

namespace GalveTec.Revit.Adapter.Framework;

/// <summary>
/// Revit-side base class for one GalveTec command: Revit's external-command
/// entry point hands the command over to the shared command runner.
/// </summary>
[Transaction(TransactionMode.Manual)]
public abstract class GalveTecExternalCommand : IExternalCommand, IGalveTecCommand
{
    public abstract string Id { get; }
    public abstract LocalizedText DisplayName { get; }
    public abstract LocalizedText Description { get; }
    public abstract string TabKey { get; }
    public abstract string PanelKey { get; }
    public abstract ExecutionResult Execute(ICommandContext context, object? settings);

    public virtual string IconKey => string.Empty;
    public virtual Type SettingsType => typeof(EmptySettings);
    public virtual string EditorKey => string.Empty;
    public virtual bool PersistsEditorSettings => false;
    /// <summary>
    /// By default the command is available with any view kind; each flag's meaning lies in
    /// CommandAvailability.
    /// </summary>
    public virtual CommandAvailability Availability => new(
        true, false, ViewKind.Any, true, false);
    public virtual void PrepareSettings(ICommandContext context, object? settings) { }
    public virtual PreviewResult? Preview(ICommandContext context, object? settings) => null;

    /// <summary>
    /// Revit's entry point; all work is delegated to the shared runner, which decides the result.
    /// </summary>
    Result IExternalCommand.Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        // The runner is set at startup; without it the command fails with a message instead of
        // throwing.
        var runner = GalveTecRuntime.Runner;
        if (runner == null)
        {
            message = "GalveTec çerçevesi başlatılmamış (GalveTecRuntime.Runner boş).";
            return Result.Failed;
        }

        return runner.Run(this, commandData);
    }
}

/// <summary>
/// Process-wide services set by the host at startup. Any of them can be null before startup
/// completes or on hosts that lack a feature, so callers must check.
/// </summary>
public static class GalveTecRuntime
{
    public static ICommandRunner? Runner { get; set; }
    public static IAppLogger? Logger { get; set; }
    public static ISettingsStore? SettingsStore { get; set; }

    /// <summary>License result.</summary>
    public static ILicenseStatus? License { get; set; }

    public static IUiTranslation? UiTranslation { get; set; }

    /// <summary>The permit-requirements checklist; absent on hosts without it.</summary>
    public static GalveTec.Contracts.PermitDocuments.IPermitChecklistDialog? PermitDialog { get; set; }

    /// <summary>The material library; absent on hosts without it.</summary>
    public static GalveTec.Contracts.Materials.IMaterialLibraryDialog? MaterialLibrary { get; set; }

    /// <summary>Parcel browser; absent on hosts without it.</summary>
    public static GalveTec.Contracts.Services.IParcelBrowser? ParcelBrowser { get; set; }

    /// <summary>The GalveTec language (TR/EN) for notification text built on the
    /// Revit side.</summary>
    public static AppLanguage Language { get; set; }
}
