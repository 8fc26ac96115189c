using System;
using System.Collections.Generic;
using GalveTec.Contracts.Localization;

namespace GalveTec.Contracts.Commands;

/// <summary>
/// One content panel inside an <see cref="RibbonTabDefinition"/>, holding ordered Groups.
/// </summary>
/// <param name="Key">Stable panel key.</param>
/// <param name="Title">Panel heading.</param>
/// <param name="Groups">Ordered command/pulldown groups.</param>
public sealed record RibbonPanelDefinition(string Key, LocalizedText Title, IReadOnlyList<RibbonGroup> Groups)
{
    /// <summary>Creates a panel with no groups yet.</summary>
    public RibbonPanelDefinition(string key, LocalizedText title)
        : this(key, title, Array.Empty<RibbonGroup>()) { }
}
