namespace GalveTec.DilPaketi;

/// <summary>
/// <see cref="SemaDeposu.EkleriKur"/>'un deponun içine koyduğu dosyaların ve açtığı
/// klasörlerin kaydı. <see cref="SemaDeposu.EkleriKaldir"/> bu kaydı okuyarak
/// kurulumu geri alır.
/// </summary>
/// <param name="Dosyalar">Depoya konan dosyalar, depodan göreli ve düz eğik çizgiyle.</param>
/// <param name="YeniKlasorler">Kurulum sırasında depoda yeni açılan klasörler, depodan göreli.</param>
public sealed record SemaEkKaydi(
    IReadOnlyList<string> Dosyalar,
    IReadOnlyList<string> YeniKlasorler);
