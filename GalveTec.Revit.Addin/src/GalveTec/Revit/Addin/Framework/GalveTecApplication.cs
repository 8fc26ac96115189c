using System.IO;
using System.Reflection;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Core.ElementProperties;
using GalveTec.Core.Infrastructure;
using GalveTec.Core.Interface;
using GalveTec.Core.Licensing;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.UI.ElementProperties;
using GalveTec.Revit.UI.Library;
using GalveTec.Revit.UI.Ribbon;
using GalveTec.Revit.UI.Ribbon.Translation;
using GalveTec.Revit.UI.Windows;

namespace GalveTec.Revit.Addin.Framework;

/// <summary>
/// Revit'in açılışta yüklediği sınıf (GalveTec.addin): günlük, ayarlar, dil,
/// lisans, diyalog hizmetleri, komut koşucusu, şerit ve panelleri kurar.
/// </summary>
public sealed class GalveTecApplication : IExternalApplication
{
    private LicenseService? _license;
    private bool _translationEnabled;
    private string _revitVersion = string.Empty;

    public Result OnStartup(UIControlledApplication application)
    {
        Net48AssemblyResolver.Install();
        var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GalveTec");
        var logger = new FileLogger(Path.Combine(root, "logs"));
        GalveTecRuntime.Logger = logger;
        GalveTecRuntime.SettingsStore = new JsonSettingsStore(InterfaceSettings.DefaultDirectory, logger);

        // Türkçe dil paketi Revit'in Hollandaca (NLD) kaynaklarının yerine kurulur.
        _revitVersion = application.ControlledApplication.VersionNumber;
        var turkishSession = application.ControlledApplication.Language == LanguageType.Dutch;
        if (turkishSession)
        {
            if (TurkishStartupGuard.CanStartTurkish(_revitVersion, out var justDisabled))
                TurkishStartupGuard.MarkStarting(_revitVersion);
            else
            {
                turkishSession = false;
                if (justDisabled)
                    TaskDialog.Show(ProductInfo.FullName, "Türkçe açılış tamamlanamadığı için bu sürümde Türkçe kapatıldı; Revit bir sonraki açılışta İngilizce açılır.");
            }
        }

        var language = turkishSession ? AppLanguage.Turkish : AppLanguage.English;
        GalveTecRuntime.Language = language;
        logger.Info($"{ProductInfo.FullName} {ProductInfo.Version} başlıyor (Revit {_revitVersion}).");

        // Lisans kilidi her derlemede açıktır.
        _license = new LicenseService(logger, language, turkishSession, enforced: true, _revitVersion);
        GalveTecRuntime.License = _license;
        _license.Start(application.MainWindowHandle);
        DilPaketiDenetimi.Denetle(logger, language, InterfaceSettings.DefaultDirectory);

        GalveTecRuntime.MaterialLibrary = new MaterialLibraryDialog(language);
        GalveTecRuntime.PermitDialog = new PermitChecklistDialog(language);
        GalveTecRuntime.ParcelBrowser = new ParcelBrowserWindow();
        GalveTecRuntime.Runner = new CommandRunner();

        var commands = typeof(GalveTecExternalCommand).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(GalveTecExternalCommand)) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
            .Select(t => (IGalveTecCommand)Activator.CreateInstance(t)!)
#if !DEBUG
            .Where(c => ReleaseScope.IncludesCommand(c.Id))
#endif
            .ToList();
        var unplaced = RibbonBuilder.BuildRibbon(application, commands, language, log: logger.Info);
        if (unplaced.Count > 0)
            logger.Info("Şeritte yeri olmayan komutlar: " + string.Join(", ", unplaced));
        RibbonBuilder.WatchBrandLogo(logger.Info);

#if !DEBUG
        if (ReleaseScope.IncludesPanes)
#endif
        RegisterPanes(application, logger, language);

        _translationEnabled = InterfaceSettings.TurkishPreferred() && _license.IsActive;
        application.ControlledApplication.ApplicationInitialized += OnInitialized;
        return Result.Succeeded;
    }

    public Result OnShutdown(UIControlledApplication application)
    {
        _license?.Stop();
        return Result.Succeeded;
    }

    private static void RegisterPanes(UIControlledApplication application, FileLogger logger, AppLanguage language)
    {
        var library = new LibraryPanel(language);
        application.RegisterDockablePane(GalveTecPanes.Library, language == AppLanguage.Turkish ? "GalveTec Kütüphane" : "GalveTec Library",
            new LibraryPaneProvider(library));
        _ = new LibraryPanelHost(library, new ActionExternalEvent("GalveTec Kütüphane"), logger, language);

        var properties = new PropertiesPanel(language);
        application.RegisterDockablePane(GalveTecPanes.Properties, language == AppLanguage.Turkish ? "GalveTec Özellikler" : "GalveTec Properties",
            new PropertiesPaneProvider(properties));
        var dictionaryPath = Path.Combine(Path.GetDirectoryName(typeof(GalveTecApplication).Assembly.Location)!, "Localization", "parameters.tr.json");
        _ = new PropertiesPanelHost(application, properties, new ActionExternalEvent("GalveTec Özellikler"),
            File.Exists(dictionaryPath) ? ParameterDictionary.Load(dictionaryPath) : ParameterDictionary.Empty, logger, language, null);
    }

    /// <summary>
    /// AdWindows şeridi Revit tamamen açıldıktan sonra hazırdır; çeviri o zaman
    /// başlar ve Türkçe açılış tamamlanmış sayılır.
    /// </summary>
    private void OnInitialized(object? sender, Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs e)
    {
        var log = GalveTecRuntime.Logger!;
        RevitRibbonTranslator.Start(RevitRibbonTranslator.DefaultDictionaryPath, _translationEnabled, null, log.Info);
        GalveTecRuntime.UiTranslation = new RibbonTranslationService();
        TurkishStartupGuard.MarkCompleted(_revitVersion);
    }
}
