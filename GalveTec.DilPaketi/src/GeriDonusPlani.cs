namespace GalveTec.DilPaketi;

/// <summary>
/// Depo ile yedek karşılaştırılarak hazırlanan geri dönüş planı.
/// <c>GeriKonacak</c>, yedekteki kopyası depodakinin üzerine yazılacak dosyalardır.
/// <c>Atlanan</c>, el değmiş olduğu için dokunulmayan dosyalardır.
/// <c>Silinecek</c>, yedekte olmayan ve <c>en-us</c> kardeşiyle aynı Origin'i
/// taşıyan yerel dosyalardır.
/// </summary>
public sealed record GeriDonusPlani(
    IReadOnlyList<string> GeriKonacak,
    IReadOnlyList<string> Atlanan,
    IReadOnlyList<string> Silinecek)
{
    /// <summary>Depoda taşınacak hiçbir şey yoktur.</summary>
    public bool Bos => GeriKonacak.Count == 0 && Silinecek.Count == 0;
}
