/*
 * Describes ribbon layout: items are command IDs or planned placeholders with an icon and title,
 * and groups show them as a large button, stack, split button or pulldown.
 */
using System.Collections.Generic;
using System.Linq;

namespace GalveTec.Contracts.Commands;

public abstract record RibbonItem
{
    /// <summary>
    /// Lets a bare command ID string stand in for an item, so Stack("a", "b") works.
    /// </summary>
    public static implicit operator RibbonItem(string commandId) => new CommandItem(commandId);
}

public sealed record CommandItem(string CommandId) : RibbonItem;

public sealed record PlannedItem(string IconKey, GalveTec.Contracts.Localization.LocalizedText Title) : RibbonItem;

public sealed record RibbonGroup(IReadOnlyList<RibbonItem> Items, bool IsSplit = false)
{
    public static RibbonGroup Large(RibbonItem item) => new([item]);

    public static RibbonGroup Stack(params RibbonItem[] items) => new(items);

    public static RibbonGroup Split(params RibbonItem[] items) => new(items, true);

    public static RibbonGroup Pulldown(RibbonMenu menu, params RibbonItem[] items)
        => new(items, false) { Menu = menu };

    public RibbonMenu? Menu { get; init; }

    /// <summary>
    /// Skips planned items and keeps command IDs in item order.
    /// </summary>
    public IReadOnlyList<string> CommandIds =>
        [.. Items.OfType<CommandItem>().Select(i => i.CommandId)];
}
