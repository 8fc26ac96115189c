/*
 * Records whether the Revit interface should be shown in Turkish and reports what the user will
 * see after the next restart. Turning Turkish on requires an active license and also resets
 * TurkishStartupGuard for the running Revit version. Turning it off skips both steps. Either way,
 * the license object is notified of the preference change. The running Revit language is then
 * compared with the requested setting to choose between an "already so" message and a "takes
 * effect after restart" message. DilPaketiDurumu appends the language pack status to that message.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Core.Interface;
using GalveTec.Revit.Adapter.Framework;

namespace GalveTec.Revit.Adapter.Commands
{
    /// <summary>
    /// Explicit, modal action: Revit maps String.Language once per session at <c>ApplicationInitialized</c>,
    /// so saving the preference is only active after Revit restarts.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public sealed class InterfaceLanguageCommand : GalveTecExternalCommand
    {
        public override string Id => "galvetec.interface-language";

        public override LocalizedText DisplayName =>
            new LocalizedText("Arayüz Dili", "Interface Language");

        public override LocalizedText Description =>
            new LocalizedText(
                "Revit'in kendi sekme, panel ve buton yazılarını Türkçe gösterir ya da özgün hâline döndürür.",
                "Shows Revit's own tab, panel and button labels in Turkish, or restores the originals.");

        public override string TabKey => "galvetec.mimari";
        public override string PanelKey => "mimari.ayarlar";
        public override string IconKey => "interface";
        public override System.Type SettingsType => typeof(InterfaceSettings);

        public override CommandAvailability Availability =>
            new CommandAvailability(false, false, ViewKind.Any, false, false);

        public override ExecutionResult Execute(ICommandContext context, object settings)
        {
            // The license gate and the startup-guard reset below apply only when Turkish is
            // requested; switching back to the original language always passes.
            var translateToTurkish = ((InterfaceSettings)settings).TranslateRevitInterface;

            if (translateToTurkish)
            {
                var license = GalveTecRuntime.License;
                // A missing license object is treated the same as an inactive one, and execution
                // stops before any state is touched.
                if (license == null || !license.IsActive)
                {
                    return ExecutionResult.Fail(new LocalizedText(
                        "Türkçe arayüz lisans ister. Lisans penceresinden hesabınızla bağlanın (90 günlük deneme).",
                        "The Turkish interface requires a license. Connect your account in the License window (90-day trial)."));
                }
            }

            // Turning Turkish ON means an explicit user choice, so acknowledge any recorded crash streak.
            if (translateToTurkish)
            {
                TurkishStartupGuard.Reset(
                    ((IRevitCommandContext)context).UiApplication.Application.VersionNumber);
            }

            // Runs for both directions once the license check has passed, and is skipped when
            // there is no license object.
            GalveTecRuntime.License?.InterfacePreferenceChanged();

            // The interface counts as currently Turkish when the running application reports
            // LanguageType.Dutch.
            var currentlyTurkish = ((IRevitCommandContext)context).UiApplication.Application.Language == LanguageType.Dutch;
            var package = DilPaketiDurumu();

            // When the request matches the current language, an "already" message is returned
            // instead of a restart notice. The package status is appended in both branches.
            if (translateToTurkish == currentlyTurkish)
            {
                return ExecutionResult.Ok(translateToTurkish
                    ? new LocalizedText(
                        "Revit arayüzü zaten Türkçe." + package.Tr,
                        "The Revit interface is already in Turkish." + package.En)
                    : new LocalizedText(
                        "Revit arayüzü zaten özgün dilinde (İngilizce)." + package.Tr,
                        "The Revit interface is already in its original language (English)." + package.En));
            }

            return ExecutionResult.Ok(translateToTurkish
                ? new LocalizedText(
                    "Tercih kaydedildi. Revit'i kapatıp yeniden açtığınızda arayüzün tamamı Türkçe olur." + package.Tr,
                    "Preference saved. The whole interface switches to Turkish when you restart Revit." + package.En)
                : new LocalizedText(
                    "Tercih kaydedildi. Revit'i kapatıp yeniden açtığınızda arayüzün tamamı özgün dilinde (İngilizce) olur." + package.Tr,
                    "Preference saved. The whole interface returns to its original language (English) when you restart Revit." + package.En));
        }

        /// <summary>
        /// Reports the complete-Turkish language pack status for the running Revit build, so the user
        /// knows what Turkish they actually get at the next start. Never throws: a status is a
        /// convenience, not a precondition for saving the preference.
        /// </summary>
        private static LocalizedText DilPaketiDurumu()
        {
            try
            {
                // A null folder means no running Revit folder was found, and both texts come back
                // empty, so nothing is appended to the caller's message.
                var folder = GalveTec.DilPaketi.SurumDenetimi.CalisanRevitKlasoru();
                if (folder == null)
                {
                    return new LocalizedText(string.Empty, string.Empty);
                }

                // The Revit and pack values are used only to build the message text below.
                var (status, revit, pack) = GalveTec.DilPaketi.SurumDenetimi.Denetle(folder);
                // Any status other than Uyumlu or Eslesmemis is reported as not installed, meaning
                // only the runtime translation applies.
                return status switch
                {
                    GalveTec.DilPaketi.PaketDurumu.Uyumlu => new LocalizedText(
                        "\n\nTürkçe dil paketi kurulu ve güncel (" + pack + ").",
                        "\n\nTurkish language pack is installed and current (" + pack + ")."),
                    GalveTec.DilPaketi.PaketDurumu.Eslesmemis => new LocalizedText(
                        "\n\nUYARI: Dil paketi Revit sürümüyle uyumsuz (Revit " + revit + ", paket " + pack + "). Yeniden üretilmeli.",
                        "\n\nWARNING: The language pack does not match this Revit build (Revit " + revit + ", pack " + pack + "). It must be regenerated."),
                    _ => new LocalizedText(
                        "\n\nTürkçe dil paketi kurulu değil; yalnız çalışma anındaki çeviri devrede.",
                        "\n\nThe Turkish language pack is not installed; only the runtime translation is active."),
                };
            }
            catch (System.Exception)
            {
                // Any exception is swallowed and becomes empty texts, so a failed status check
                // never changes the result of Execute.
                return new LocalizedText(string.Empty, string.Empty);
            }
        }
    }
}
