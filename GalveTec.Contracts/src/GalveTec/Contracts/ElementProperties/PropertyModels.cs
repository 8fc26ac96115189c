using System;
using System.Collections.Generic;

namespace GalveTec.Contracts.ElementProperties;

/// <summary>
/// One editable/readable property row entirely serializable and revit-free.
/// </summary>
/// <remarks>
/// Uses string Value because cross-process transport is text-oriented and avoids coupling contracts to element parameter object models.
/// Restrictions: do not store placeholders / formulas that require Revit transformation; this is application-level display/action model.
/// </remarks>
public sealed record PropertyRow(
    string Key,
    string Name,
    string Value,
    PropertyValueKind Kind,
    bool IsReadOnly,
    bool IsVaries);

/// <summary>
/// Rows grouped by category-like section.
/// </summary>
public sealed record PropertyGroup(
    string Key,
    string Title,
    IReadOnlyList<PropertyRow> Rows);

/// <summary>
/// Selectable type option for the right-click modifier ComboBox.
/// </summary>
public sealed record TypeOption(
    string ElementKey,
    string FamilyName,
    string TypeName,
    byte[]? Preview);

/// <summary>
/// Snapshot aggregate for the selected element, used by the PI panel.
/// </summary>
public sealed record PropertySnapshot(
    string Title,
    TypeOption? CurrentType,
    IReadOnlyList<TypeOption> TypeOptions,
    IReadOnlyList<PropertyGroup> Groups,
    string? Message = null)
{
    /// <summary>
    /// Builds a snapshot holding only a message, with an empty title, no current type and empty
    /// option and group lists, so consumers can enumerate without null checks.
    /// </summary>
    public static PropertySnapshot WithMessage(string message) =>
        new("", null, Array.Empty<TypeOption>(), Array.Empty<PropertyGroup>(), message);
}
