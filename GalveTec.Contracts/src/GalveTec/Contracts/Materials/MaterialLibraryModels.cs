using System.Collections.Generic;

namespace GalveTec.Contracts.Materials;

/// <summary>
/// Palet kataloğunda başlıklı bir materyal grubu.
/// </summary>
public sealed record MaterialLibraryGroup(string Title, IReadOnlyList<MaterialLibraryItem> Items);

/// <summary>
/// Palet kataloğunda ikincil bir seçim seçeneği (anahtar ve etiket).
/// </summary>
public sealed record MaterialLibraryChoice(string Key, string Label);

/// <summary>
/// Bir palet kataloğunun tam görünüm-modeli. <c>Choices</c> opsiyonel ikincil seçim listesidir;
/// <c>ChoiceTitle</c> başlığını, <c>DefaultChoice</c> varsayılan seçeneği verir.
/// </summary>
public sealed record MaterialLibraryModel(
    string Title,
    IReadOnlyList<MaterialLibraryGroup> Groups,
    string? Description = null,
    IReadOnlyList<MaterialLibraryChoice>? Choices = null,
    string? ChoiceTitle = null,
    string? DefaultChoice = null,
    string? Unit = null);

/// <summary>
/// Paletten yapılan seçim: item anahtarı ve opsiyonel ikincil seçim (<c>Choice</c>).
/// </summary>
public sealed record MaterialLibrarySelection(string Key, string? Choice = null);
