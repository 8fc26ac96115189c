namespace GalveTec.DilPaketi;

/// <summary><see cref="SurumDenetimi.Denetle"/>'nin bulduğu dil paketi durumu.</summary>
public enum PaketDurumu
{
    /// <summary><c>nl-NL</c> altında paket yok.</summary>
    Kurulmamis,
    /// <summary>Paket çalışan Revit sürümü için üretilmiş.</summary>
    Uyumlu,
    /// <summary>Paket başka bir Revit sürümünden kalmış ya da sürümü okunamıyor; yeniden üretilmeli.</summary>
    Eslesmemis,
}
