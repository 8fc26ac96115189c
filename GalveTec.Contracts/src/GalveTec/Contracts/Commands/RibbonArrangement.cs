using System;
using System.Collections.Generic;
using System.Linq;

namespace GalveTec.Contracts.Commands;

/// <summary>
/// A pulldown ribbon chunk: its menu descriptor and the slots that belong to it.
/// </summary>
public sealed class PulldownChunk : IReadOnlyList<RibbonSlot>
{
    private readonly IReadOnlyList<RibbonSlot> slots;

    /// <summary>
    /// Initializes the pulldown menu descriptor and the exact members that belong to it.
    /// </summary>
    public PulldownChunk(RibbonMenu menu, IReadOnlyList<RibbonSlot> slots)
    {
        Menu = menu;
        this.slots = slots;
    }

    /// <summary>The pulldown menu descriptor.</summary>
    public RibbonMenu Menu { get; }

    /// <inheritdoc />
    public RibbonSlot this[int index] => slots[index];

    /// <inheritdoc />
    public int Count => slots.Count;

    /// <inheritdoc />
    public IEnumerator<RibbonSlot> GetEnumerator() => slots.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>Already-declared members of a split ribbon group, preserved without repacking.</summary>
public sealed class SplitChunk : IReadOnlyList<RibbonSlot>
{
    private readonly IReadOnlyList<RibbonSlot> slots;

    /// <summary>
    /// Initializes the exact members of an explicit split; they are not repacked.
    /// </summary>
    public SplitChunk(IReadOnlyList<RibbonSlot> slots) => this.slots = slots;

    /// <inheritdoc />
    public RibbonSlot this[int index] => slots[index];

    /// <inheritdoc />
    public int Count => slots.Count;

    /// <inheritdoc />
    public IEnumerator<RibbonSlot> GetEnumerator() => slots.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>A resolved ribbon member: a registered command or a planned (not-yet-built) slot.</summary>
/// <param name="Command">The resolved command; null for a planned slot.</param>
/// <param name="Planned">The planned declaration; null for a resolved command.</param>
public sealed record RibbonSlot(IGalveTecCommand? Command, PlannedItem? Planned)
{
    /// <summary>The command id, or the planned item's icon key for a planned slot.</summary>
    public string Key => Command?.Id ?? Planned!.IconKey;

    /// <summary>The icon key this slot's command or planned declaration carries.</summary>
    public string IconKey => Command?.IconKey ?? Planned!.IconKey;
}

/// <summary>
/// Headless layout of a ribbon panel: declared <see cref="RibbonItem"/> order first, each group kept
/// as a pulldown, kept as an explicit split, or balanced into stacks; commands of the panel that no
/// group claims are appended afterwards as single-item chunks in ordinal command-id order.
/// </summary>
public static class RibbonArrangement
{
    /// <summary>The maximum number of rows in a stacked chunk.</summary>
    public const int MaxStack = 3;

    /// <summary>Lays out a panel: declared manifest order first, then unclaimed panel commands.</summary>
    public static IReadOnlyList<IReadOnlyList<RibbonSlot>> Arrange(
        RibbonPanelDefinition definition, IReadOnlyList<IGalveTecCommand> panelCommands, bool includePlanned = false)
    {
        // ToDictionary throws on a duplicate command id, so panelCommands must have unique ids.
        var unclaimed = panelCommands.ToDictionary(c => c.Id, StringComparer.Ordinal);
        var chunks = new List<IReadOnlyList<RibbonSlot>>();

        foreach (var group in definition.Groups)
        {
            var members = new List<RibbonSlot>();
            foreach (var item in group.Items)
            {
                switch (item)
                {
                    case CommandItem c:
                        // Remove claims the command, so a command id listed in two groups is
                        // placed only in the first one. Ids not among panelCommands are skipped
                        // silently.
                        if (unclaimed.Remove(c.CommandId, out var command))
                            members.Add(new RibbonSlot(command, null));
                        break;
                    // Planned items are dropped entirely unless includePlanned is set, so a group
                    // made only of planned items produces no chunk.
                    case PlannedItem p when includePlanned:
                        members.Add(new RibbonSlot(null, p));
                        break;
                }
            }

            var pulldown = group.Menu;
            // A menu with no resolved members falls through, and Balance then yields nothing for
            // it, so no empty pulldown is emitted.
            if (pulldown is not null && members.Count > 0)
                chunks.Add(new PulldownChunk(pulldown, members)); // kept whole as one pulldown
            else if (group.IsSplit && members.Count > 1)
                chunks.Add(new SplitChunk(members)); // kept as declared, never restacked
            else
                chunks.AddRange(Balance(members)); // stacks of at most MaxStack rows
        }

        // unclaimed commands: ordinal id order, appended after every declared group
        chunks.AddRange(unclaimed.Values.OrderBy(c => c.Id, StringComparer.Ordinal)
            .Select(c => new[] { new RibbonSlot(c, null) }));

        return chunks;
    }

    /// <summary>
    /// Balanced chunking: the fewest chunks of at most <see cref="MaxStack"/> rows, with sizes
    /// differing by at most one and the larger chunks first.
    /// </summary>
    private static IEnumerable<IReadOnlyList<RibbonSlot>> Balance(List<RibbonSlot> members)
    {
        // An empty list would make parts zero and then divide by zero in the next steps.
        if (members.Count == 0) yield break;

        // Ceiling division gives the fewest chunks of at most MaxStack rows. For example, 7
        // members need (7 + 2) / 3 = 3 parts.
        var parts = (members.Count + MaxStack - 1) / MaxStack;
        var size = members.Count / parts;
        // The remainder gets one extra row in each of the first parts, so sizes differ by at most
        // one and larger chunks come first. For example, 7 members give size 2 and extra 1, so the
        // chunks hold 3, 2 and 2 rows.
        var extra = members.Count % parts;
        var index = 0;
        for (var part = 0; part < parts; part++)
        {
            var take = size + (part < extra ? 1 : 0);
            // GetRange copies the rows, so each yielded chunk is independent of members.
            yield return members.GetRange(index, take);
            index += take;
        }
    }

    /// <summary>
    /// Resolves menu items against the given commands: registered commands only, unknown ids are
    /// skipped; planned slots only when <paramref name="includePlanned"/> is set.
    /// </summary>
    public static IReadOnlyList<RibbonSlot> ResolveMenu(
        IReadOnlyList<RibbonItem> items, IReadOnlyList<IGalveTecCommand> commands, bool includePlanned = false)
    {
        // ToDictionary throws on a duplicate id in commands. Unlike Arrange, nothing is claimed
        // here, so an id repeated in items resolves every time it appears.
        var catalog = commands.ToDictionary(c => c.Id, StringComparer.Ordinal);
        var result = new List<RibbonSlot>();
        foreach (var item in items)
        {
            switch (item)
            {
                case CommandItem c when catalog.TryGetValue(c.CommandId, out var command):
                    result.Add(new RibbonSlot(command, null));
                    break;
                case PlannedItem p when includePlanned:
                    result.Add(new RibbonSlot(null, p));
                    break;
            }
        }
        return result;
    }
}
