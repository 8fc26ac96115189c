namespace GalveTec.DilPaketi;

/// <summary>
/// Menü ve denetim yazısını çevrilecek gövdeye ve olduğu gibi kalacak parçalara ayırır.
/// <c>"&amp;Delete...\tDel"</c>: gövde <c>"&amp;Delete"</c>, kısayol <c>"\tDel"</c>, artık <c>"..."</c>.
/// </summary>
public static class MenuYazisi
{
    // Gövdenin sonunda çevrilmeden taşınan işaretler (üç nokta ve iki nokta üst üste).
    private static readonly char[] ArtikIsaretleri = ['.', '…', ':', ' '];

    /// <summary>
    /// Yazıyı böler. Kısayol, sekmeden başlayan hızlandırıcı metnidir (yoksa boş); artık,
    /// gövdenin sonundaki boşluk, üç nokta ve iki nokta üst üste dizisidir.
    /// </summary>
    public static (string Govde, string Kisayol, string Artik) Ayir(string yazi)
    {
        // The accelerator text follows the first tab, as Windows draws it right-aligned.
        var sekme = yazi.IndexOf('\t');
        var kisayol = sekme >= 0 ? yazi[sekme..] : string.Empty;
        var govde = sekme >= 0 ? yazi[..sekme] : yazi;
        var son = govde.TrimEnd(ArtikIsaretleri).Length;
        return (govde[..son], kisayol, govde[son..]);
    }

    /// <summary><see cref="Ayir"/>'ın tersi: çevrilmiş gövdeye artığı ve kısayolu geri ekler.</summary>
    public static string Birlestir(string govde, string kisayol, string artik) => govde + artik + kisayol;
}
