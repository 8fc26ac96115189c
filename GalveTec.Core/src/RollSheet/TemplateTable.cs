using System.Collections.Generic;
using System.Linq;

namespace GalveTec.Core.RollSheet;

/// <summary>
/// Repeating body-row grid on a title block, read from the <c>table</c>
/// block of systems/titleblocks/*.json (schema 2). The command supplies the
/// rows (rollsheet.json) and also stamps the built-in defaults for every
/// table column into the record (so the published datasheet can render its
/// row tables without the title block) — the blocks themselves deliberately
/// carry no column values.
/// <code>
/// "table": { "top": 21.0, "pitch": 7.5, "maxRows": 6, "height": 2.1,
///            "font": "XHei",
///            "columns": [ { "field": "item", "x": 26.0, "al": "l" } ] }
/// </code>
/// </summary>
public sealed record TemplateTable(
    double Top,
    double Pitch,
    int MaxRows,
    double Height,
    string Font,
    IReadOnlyList<TemplateTableColumn> Columns);
