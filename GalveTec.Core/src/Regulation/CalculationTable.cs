using System.Collections.Generic;

namespace GalveTec.Core.Regulation;

/// <summary>
/// A calculation table made of strings: an optional <see cref="Key"/>, a title,
/// headers, rows and footer lines.
/// </summary>
public sealed record CalculationTable(
    string? Key,
    string Title,
    IReadOnlyList<string> Headers,
    IReadOnlyList<IReadOnlyList<string>> Rows,
    IReadOnlyList<string> Footer);
