using System.IO;
using GalveTec.Contracts.Localization;
using GalveTec.Contracts.Services;
using GalveTec.DilPaketi;

namespace GalveTec.Revit.Addin.Framework;

/// <summary>
/// Açılan Revit sürümü için Türkçe dil paketi denetimi. Revit güncellendiğinde
/// paket otomatik üretilmez; eski paket ad uzaylarını eksik bırakır ve arayüz
/// sessizce İngilizce'ye düşer.
/// </summary>
internal static class DilPaketiDenetimi
{
    // Aynı uyarı diyaloğu her açılışta tekrarlanmasın diye Revit sürümü +
    // paket sürümü dosyaya yazılır; bu ikili değişince yeniden gösterilir.
    private const string AyarAnahtari = "dil-paketi-uyarisi";

    /// <summary>
    /// Any failure is logged and swallowed, so this check can never stop the add-in from starting.
    /// </summary>
    internal static void Denetle(IAppLogger gunlukcu, AppLanguage dil, string ayarKlasoru)
    {
        try
        {
            var revitKlasoru = SurumDenetimi.CalisanRevitKlasoru();
            if (revitKlasoru == null)
            {
                gunlukcu.Warn("Dil paketi denetimi: Revit kurulum klasörü bulunamadı.");
                return;
            }

            var (durum, revit, paket) = SurumDenetimi.Denetle(revitKlasoru);
            gunlukcu.Info($"Dil paketi: {durum} (Revit {revit ?? "?"}, paket {paket ?? "yok"}).");

            // Diyalog yalnız Revit'in Türkçe açıldığı oturumda ve yalnız
            // uyumsuzluk varken gösterilir.
            if (durum != PaketDurumu.Eslesmemis || dil != AppLanguage.Turkish)
                return;

            // The key pairs the Revit version with the pack version, so a new Revit or a new pack
            // shows the dialog again.
            var anahtar = revit + "|" + paket;
            var dosya = Path.Combine(ayarKlasoru, "dil-paketi-uyarisi.txt");
            // The stored text is trimmed before comparing, so a trailing newline added by hand
            // still matches.
            if (File.Exists(dosya) && File.ReadAllText(dosya).Trim() == anahtar)
                return;

            // The marker file is written before the dialog opens, so the warning is not repeated
            // even if the dialog is closed early.
            Directory.CreateDirectory(ayarKlasoru);
            File.WriteAllText(dosya, anahtar);

            Autodesk.Revit.UI.TaskDialog.Show("GalveTec",
                "Türkçe dil paketi Revit'in bu sürümüyle uyumlu değil.\n\n" +
                $"Revit sürümü : {revit}\nDil paketi   : {paket}\n\n" +
                "Revit güncellendiği için paket eski kaldı; arayüzün bir kısmı\n" +
                "İngilizce ya da yanlış görünebilir. Dil paketi yeniden üretilmeli.\n\n" +
                "Bu ileti aynı sürüm için bir daha gösterilmez.");
        }
        catch (Exception ex)
        {
            gunlukcu.Error("Dil paketi denetimi yapılamadı.", ex);
        }
    }
}
