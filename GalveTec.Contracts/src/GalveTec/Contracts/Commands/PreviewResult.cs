/*
 * Holds a titled table of before/after rows per target, each with an optional note, plus optional
 * warnings.
 */
using System.Collections.Generic;
using GalveTec.Contracts.Localization;

namespace GalveTec.Contracts.Commands;

public sealed record PreviewRow(
    string Target,
    string Before,
    string After,
    string? Note = null);

public sealed record PreviewResult(
    LocalizedText Title,
    IReadOnlyList<PreviewRow> Rows,
    IReadOnlyList<string>? Warnings = null);
