using System.Collections.Generic;
using System.Linq;

namespace GalveTec.Core.Quantity;

/// <summary>
/// Bir reçetenin bitmiş ürünü: bir başlık altındaki satırlar.
/// </summary>
/// <remarks>
/// Başarısızlık atılan bir istisna olarak değil, <see cref="Warnings"/> olarak taşınır.
/// </remarks>
public sealed record QuantitySection(
    string RecipeKey,
    string Label,
    string Unit,
    string? PozNo,
    IReadOnlyList<QuantityRow> Rows,
    double Total,
    IReadOnlyList<QuantityWarning> Warnings)
{
    /// <summary>
    /// A section can be empty and still carry warnings.
    /// </summary>
    public bool IsEmpty => Rows.Count == 0;
}

/// <summary>Bir çalıştırmanın bütün bölümleri ve kapsamı.</summary>
public sealed record QuantityResult(IReadOnlyList<QuantitySection> Sections, string Scope)
{
    /// <summary>
    /// A result with no sections also counts as empty.
    /// </summary>
    public bool IsEmpty => Sections.All(s => s.IsEmpty);
}

/// <summary>
/// Alandan düşülecek açıklıklar: kapılar, pencereler ve dikkate alınacak en küçük alan.
/// </summary>
public sealed class OpeningDeduction
{
    public static OpeningDeduction None { get; } = new();
    public static OpeningDeduction All { get; } = new() { Doors = true, Windows = true };

    public bool Doors { get; init; }
    public bool Windows { get; init; }

    /// <summary>
    /// The 0.5 m² default keeps small openings in the surface. Skirting sets 0 so that every door
    /// width is deducted.
    /// </summary>
    public double MinAreaM2 { get; init; } = 0.5;

    /// <summary>
    /// Kind 0 counts as a door and any other value as a window. The area limit is inclusive, so an
    /// opening of exactly MinAreaM2 is deducted.
    /// </summary>
    public bool Applies(RoomOpening opening) => (opening.Kind == 0 ? Doors : Windows) && opening.AreaM2 >= MinAreaM2;
}
