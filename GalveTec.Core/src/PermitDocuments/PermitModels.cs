/*
 * Immutable template records: a template holds ordered groups and each group holds ordered items.
 * An item's optional settings default to any form, one copy, zero validity months, no signature,
 * no condition and not a drawing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace GalveTec.Core.PermitDocuments;

public sealed record PermitTemplate(
    string Id,
    string Name,
    IReadOnlyList<PermitGroupTemplate> Groups)
{
    /// <summary>
    /// Items of all groups in group order; excluded from JSON because it is derived from Groups.
    /// </summary>
    [JsonIgnore]
    public IEnumerable<PermitItemTemplate> AllItems => Groups.SelectMany(g => g.Items);
}

public sealed record PermitGroupTemplate(
    string Id,
    string Title,
    IReadOnlyList<PermitItemTemplate> Items);

/// Şablondaki bir kalem.
public sealed record PermitItemTemplate(
    string Id,
    string Title,
    DocumentForm Form = DocumentForm.Any,
    int Copies = 1,
    int ValidityMonths = 0,
    bool RequiresSignature = false,
    string? Condition = null,
    bool IsDrawing = false);
