using System.Collections.Generic;

namespace GalveTec.Core.Regulation;

/// <summary>
/// One labelled calculation box on the check sheet's left-bottom area —
/// the calculation detail of one check (the published casing's
/// right-bottom per-category calculation boxes, gathered as a text block).
/// </summary>
public sealed record CalculationBox(string Key, string Title,
    IReadOnlyList<string> Lines);
