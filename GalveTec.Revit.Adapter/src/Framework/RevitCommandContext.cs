/*
 * Gives commands the Revit session, the active document, the UI language and logging, forwarding
 * log calls to the logger passed to the constructor.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Contracts.Services;

namespace GalveTec.Revit.Adapter.Framework;

public sealed class RevitCommandContext : IRevitCommandContext
{
    private readonly IAppLogger _logger;

    public RevitCommandContext(UIApplication uiApplication, IAppLogger logger, AppLanguage language)
    {
        _logger = logger;
        UiApplication = uiApplication;
        Language = language;
    }

    public UIApplication UiApplication { get; }

    /// <summary>
    /// Read from ActiveUIDocument on every access, so this and Document follow whichever document
    /// is active now and are null when none is open.
    /// </summary>
    public UIDocument? UiDocument => UiApplication.ActiveUIDocument;

    public Document? Document => UiApplication.ActiveUIDocument?.Document;

    public AppLanguage Language { get; }

    public void LogInfo(string message) => _logger.Info(message);

    public void LogError(string message, Exception? exception = null) => _logger.Error(message, exception);
}
