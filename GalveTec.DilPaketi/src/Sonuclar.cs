using System.Collections.Generic;
using System.Text.Json;

namespace GalveTec.DilPaketi;

/// <summary>Revit.dll üretiminin sonucu: değişen/toplam kaynak sayısı, reddedilenler ve imzası kaldırılan sayısı.</summary>
public sealed record UretimSonucu(int Degisen, int Toplam, List<string> Reddedilen, int ImzasiKaldirilan = 0)
{
    /// <summary>
    /// Zero total yields 0 instead of dividing by zero; e.g. 30 of 120 changed gives 25.0.
    /// </summary>
    public double Yuzde => Toplam == 0 ? 0 : 100.0 * Degisen / Toplam;
}

/// <summary>
/// Şema çevirisinin sonucu: çevrilen/toplam sayısı ve ilgili dosyalar.
/// </summary>
public sealed record SemaSonucu(int Cevrilen, int Toplam, IReadOnlyList<string> Dosyalar);
