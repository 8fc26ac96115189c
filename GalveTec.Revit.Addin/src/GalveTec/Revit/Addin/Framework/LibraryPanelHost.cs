/*
 * Turns library panel events into queued Revit work. A chosen category reads the active document's
 * catalog items and hands them back to the panel. An activated item is resolved to a type and
 * Revit is asked to place it. Both callbacks first check for an open document and report through
 * the panel's message line, in the language fixed at construction.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GalveTec.Contracts.Library;
using GalveTec.Contracts.Localization;
using GalveTec.Contracts.Services;
using GalveTec.Revit.Adapter.Services;
using GalveTec.Revit.UI.Library;

namespace GalveTec.Revit.Addin.Framework;

/// <summary>
/// GalveTec Kütüphane paneli. Panelin olaylarını Revit'e bağlar:
/// kategori seçimi tip listesini doldurur,
/// tip seçimi Revit'in ElementType yerleştirme akışını başlatır.
///
/// Bu sınıf yalnız UI iş parçacığından çağrılır; Revit API çağrıları
/// ActionExternalEvent üzerinden Revit API bağlamında koşar.
/// </summary>
internal sealed class LibraryPanelHost
{
    private readonly LibraryPanel _panel;
    private readonly ActionExternalEvent _externalEvent;
    private readonly IAppLogger _logger;
    private readonly AppLanguage _language;

    public LibraryPanelHost(
        LibraryPanel panel,
        ActionExternalEvent externalEvent,
        IAppLogger logger,
        AppLanguage language)
    {
        _panel = panel;
        _externalEvent = externalEvent;
        _logger = logger;
        _language = language;
        // Handlers are attached once here and never detached in this class, so the host stays
        // wired for as long as the panel raises these events.
        _panel.CategorySelected += OnCategorySelected;
        _panel.ItemActivated += OnItemActivated;
    }

    private void OnCategorySelected(string categoryKey)
    {
        // The category key is captured now, but the document is read only when the queued callback
        // runs, so the project open at that moment is the one used.
        _externalEvent.Enqueue(app =>
        {
            var document = app.ActiveUIDocument?.Document;
            if (document == null)
            {
                _panel.ShowMessage(Text("Önce bir proje açın.", "Open a project first."));
                return;
            }

            var items = LibraryCatalog.GetItems(document, categoryKey, _language);
            _panel.ShowItems(categoryKey, items);
        });
    }

    private void OnItemActivated(LibraryItem item)
    {
        _externalEvent.Enqueue(app =>
        {
            var uiDoc = app.ActiveUIDocument;
            if (uiDoc == null)
            {
                _panel.ShowMessage(Text("Önce bir proje açın.", "Open a project first."));
                return;
            }

            // A null type stops the callback with a refresh hint, and nothing is posted to Revit.
            var type = LibraryCatalog.Resolve(uiDoc.Document, item);
            if (type == null)
            {
                _panel.ShowMessage(Text(
                    "Tip bulunamadı; listeyi yenileyin.",
                    "Type not found; refresh the list."));
                return;
            }

            // Revit'in tip yerleştirme akışı başlatılır; kullanıcı görünüme
            // tıklayarak yerleştirir.
            try
            {
                // The request only queues placement, so the success message appears before the
                // user clicks. Any exception from posting is logged with the item name and shown
                // as a cannot-place message.
                uiDoc.PostRequestForElementTypePlacement(type);
                _panel.ShowMessage(Text(
                    item.Name + " — yerleştirmek için görünüme tıklayın.",
                    item.Name + " — click in the view to place."));
            }
            catch (Exception ex)
            {
                _logger.Error("Yerleştirme başlatılamadı: " + item.Name, ex);
                _panel.ShowMessage(Text(
                    "Bu tip bu görünümde yerleştirilemiyor.",
                    "This type cannot be placed in the current view."));
            }
        });
    }

    /// <summary>
    /// Only Turkish gets the first string; every other language value falls back to English.
    /// </summary>
    private string Text(string tr, string en)
        => _language == AppLanguage.Turkish ? tr : en;

}
