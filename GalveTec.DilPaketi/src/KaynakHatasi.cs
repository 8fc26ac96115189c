namespace GalveTec.DilPaketi;

/// <summary>Bir DLL'in ya da .qm dosyasının kaynakları okunamadığında veya yazılamadığında atılır.</summary>
public sealed class KaynakHatasi : Exception
{
    public KaynakHatasi(string message) : base(message) { }
}
