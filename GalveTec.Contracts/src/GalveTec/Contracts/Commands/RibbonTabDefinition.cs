using System.Collections.Generic;
using System.Linq;
using GalveTec.Contracts.Localization;

namespace GalveTec.Contracts.Commands;

/// <summary>
/// One ribbon tab plus the panels it contains.
/// </summary>
/// <param name="Key">Stable tab key.</param>
/// <param name="Title">Tab heading.</param>
/// <param name="Panels">The tab's panels, in order.</param>
public sealed record RibbonTabDefinition(string Key, LocalizedText Title, IReadOnlyList<RibbonPanelDefinition> Panels)
{
    /// <summary>
    /// The tab's optional brand group; null when the tab has none.
    /// </summary>
    public RibbonBrand? Brand { get; init; }
}

/// <summary>
/// A tab's brand group: the panel image, panel title, tooltip and the group's item rows.
/// </summary>
public sealed record RibbonBrand(
    string ImageName,
    LocalizedText PanelTitle,
    LocalizedText ToolTip,
    IReadOnlyList<RibbonItem> Items)
{
    /// <summary>
    /// Command ids of the brand group's command rows, in order. Rows that are not
    /// <see cref="CommandItem"/>s bind no command and are excluded.
    /// </summary>
    public IReadOnlyList<string> CommandIds =>
        Items.OfType<CommandItem>().Select(i => i.CommandId).ToList();
}
