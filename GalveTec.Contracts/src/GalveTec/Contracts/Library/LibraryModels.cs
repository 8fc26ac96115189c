using System.Collections.Generic;
using GalveTec.Contracts.Localization;

namespace GalveTec.Contracts.Library;

/// <summary>
/// Yapı Kütüphanesi kategorileri.
/// </summary>
public static class LibraryCategories
{
    /// <summary>
    /// These keys are the strings the categories and items below match on; changing one breaks
    /// LibraryItem.CategoryKey values that use it.
    /// </summary>
    public const string Walls = "walls";
    public const string Doors = "doors";
    public const string Windows = "windows";
    /// <summary>
    /// A new category needs a constant here and an entry in All, or it won't appear in the list.
    /// </summary>
    public const string Columns = "columns";

    /// <summary>
    /// Dört yerel kategori: duvar, kapı, pencere, kolon.
    /// </summary>
    public static IReadOnlyList<LibraryCategory> All { get; } =
    [
        new LibraryCategory(Walls, new LocalizedText("Duvar", "Wall"), "element-wall"),
        new LibraryCategory(Doors, new LocalizedText("Kapı", "Door"), "element-door"),
        new LibraryCategory(Windows, new LocalizedText("Pencere", "Window"), "element-window"),
        new LibraryCategory(Columns, new LocalizedText("Kolon", "Column"), "element-column"),
    ];
}

/// <summary>
/// Yapı Kütüphanesi'nde bir kategorinin UI-soyutlaması — başlık metni tr/en çifti olarak
/// (<see cref="LocalizedText"/>).
/// </summary>
public sealed record LibraryCategory(string Key, LocalizedText Title, string IconKey);

/// <summary>
/// Tek bir eleman tanımı (ör. "Alüminyum kapı").
/// </summary>
public sealed record LibraryItem(
    string CategoryKey,
    string ElementKey,
    string Name,
    string? Detail);
