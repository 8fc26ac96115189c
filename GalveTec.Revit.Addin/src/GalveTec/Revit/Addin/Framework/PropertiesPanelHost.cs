/*
 * Keeps the properties panel in step with Revit through one dirty flag. Five Revit events only
 * raise it, and the Idling handler does the real read once the flag is up and the pane is shown.
 * Type changes picked in the panel go through the external event, whose callback raises the flag
 * again so the next idle re-reads the result. Parameters the dictionary does not know can be
 * appended to a diagnostic file, each distinct one once per session.
 */
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using GalveTec.Contracts.Localization;
using GalveTec.Contracts.Services;
using GalveTec.Core.ElementProperties;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;
using GalveTec.Revit.UI;
using GalveTec.Revit.UI.ElementProperties;

namespace GalveTec.Revit.Addin.Framework;

/// <summary>
/// GalveTec Özellikler paneli ile Revit seçimi arasındaki eşitleme: seçim,
/// görünüm, belge veya panel görünürlüğü değişince bayrak kalkar; Revit
/// boştayken (Idling) panel açıksa özellikler okunur. Yazma ActionExternalEvent
/// üzerinden Revit API bağlamında yapılır.
/// Idling yalnız bayrak kalkmışsa ve panel görünürse çalışır — yani bekleyen
/// değişiklik yoksa iş yapılmaz.
/// </summary>
internal sealed class PropertiesPanelHost
{
    private readonly PropertiesPanel _panel;
    private readonly ActionExternalEvent _externalEvent;
    private readonly ParameterDictionary _dictionary;
    private readonly IAppLogger _logger;
    private readonly AppLanguage _language;
    private readonly string? _unknownDumpPath;
    /// <summary>
    /// Keys already written to the dump file; ordinal comparison keeps names that differ only in
    /// case as separate rows.
    /// </summary>
    private readonly HashSet<string> _reportedUnknown = new(StringComparer.Ordinal);
    /// <summary>
    /// Starts raised so the first idle with the pane shown fills the panel without waiting for an
    /// event.
    /// </summary>
    private bool _dirty = true;

    public PropertiesPanelHost(
        UIControlledApplication application,
        PropertiesPanel panel,
        ActionExternalEvent externalEvent,
        ParameterDictionary dictionary,
        IAppLogger logger,
        AppLanguage language,
        string? unknownDumpPath)
    {
        _panel = panel;
        _externalEvent = externalEvent;
        _dictionary = dictionary;
        _logger = logger;
        _language = language;
        _unknownDumpPath = unknownDumpPath;

        // These handlers only flip the flag, which keeps frequent events cheap and leaves all
        // reading to Idling.
        application.SelectionChanged += (_, _) => _dirty = true;
        application.ViewActivated += (_, _) => _dirty = true;
        application.DockableFrameVisibilityChanged += (_, _) => _dirty = true;
        application.ControlledApplication.DocumentChanged += (_, _) => _dirty = true;
        application.ControlledApplication.DocumentClosed += (_, _) => _dirty = true;
        application.Idling += OnIdling;

        _panel.TypeChosen += OnTypeChosen;
    }

    private void OnIdling(object? sender, IdlingEventArgs e)
    {
        if (!_dirty || sender is not UIApplication application)
            return;

        try
        {
            // Returning while the pane is missing or hidden leaves the flag raised, so a change
            // made meanwhile is read as soon as the pane is shown.
            if (!DockablePane.PaneExists(GalveTecPanes.Properties))
                return;

            var pane = application.GetDockablePane(GalveTecPanes.Properties);
            if (!pane.IsShown())
                return;

            // The flag drops before the license check, so a license that becomes active is picked
            // up only after another event raises the flag again.
            _dirty = false;
            if (GalveTecRuntime.License is not { IsActive: true })
            {
                _panel.ShowMessage(UiStrings.LicenseRequired.Get(_language));
                return;
            }

            // The unknown-parameter callback is passed only when a dump path was given.
            var snapshot = PropertySnapshotReader.Read(
                application.ActiveUIDocument,
                _dictionary,
                _language,
                _unknownDumpPath == null ? null : ReportUnknown);
            _panel.Show(snapshot);
        }
        catch (Exception ex)
        {
            // Lowered here too, because the exception may come before the earlier reset; otherwise
            // a lasting fault would be logged on every idle tick.
            _dirty = false;
            _logger.Error("Özellikler paneli güncellenemedi.", ex);
            _panel.ShowMessage(Text(
                "Özellikler okunamadı; ayrıntı günlük dosyasında.",
                "Properties could not be read; see the log file."));
        }
    }

    // Tip listesinden seçilen tip seçili elemanlara atanır.
    // Hiç eleman seçili değilken aktif görünüm seçili sayılır.
    private void OnTypeChosen(string typeKey)
    {
        _externalEvent.Enqueue(application =>
        {
            var uiDoc = application.ActiveUIDocument;
            if (uiDoc == null)
                return;

            var selected = uiDoc.Selection.GetElementIds();
            if (selected.Count == 0 && uiDoc.ActiveView is { } view)
                selected = new List<ElementId> { view.Id };

            var changed = PropertySnapshotReader.ChangeType(
                uiDoc.Document,
                selected,
                typeKey,
                Text("GalveTec: Tip değiştir", "GalveTec: Change type"));
            // A failed change only shows a message; the flag is raised either way.
            if (!changed)
            {
                _panel.ShowMessage(Text(
                    "Bu tip seçili elemanlara atanamıyor.",
                    "This type cannot be assigned to the selected elements."));
            }

            _dirty = true;
        });
    }

    // Sözlükte bulunamayan parametreler sekmeyle ayrılmış satırlar olarak
    // dosyaya eklenir; aynı satır oturum içinde bir kez yazılır.
    private void ReportUnknown(string builtInName, string englishName, string groupId)
    {
        // Built-in name A, English name B and group G give the key A<tab>B<tab>G; the same triple
        // later in the session returns here without touching the file.
        var key = builtInName + "\t" + englishName + "\t" + groupId;
        if (!_reportedUnknown.Add(key))
            return;

        try
        {
            // The key is already in the set, so a write that fails with an IOException is not
            // retried this session. The header row is written only when the file is new, and both
            // writes use UTF-8 without a byte order mark.
            Directory.CreateDirectory(Path.GetDirectoryName(_unknownDumpPath!)!);
            if (!File.Exists(_unknownDumpPath))
                File.WriteAllText(_unknownDumpPath, "builtin\tenglish\tgroup\n", new System.Text.UTF8Encoding(false));
            File.AppendAllText(_unknownDumpPath, key + "\n", new System.Text.UTF8Encoding(false));
        }
        catch (IOException)
        {
            // Tanılama amaçlı; yazılamazsa atlanır.
        }
    }

    private string Text(string tr, string en)
        => _language == AppLanguage.Turkish ? tr : en;
}
