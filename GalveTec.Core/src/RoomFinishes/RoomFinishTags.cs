using System.Collections.Generic;
using System.Linq;

namespace GalveTec.Core.RoomFinishes;

/// <summary>One kind of room. The board shows <see cref="Label"/>; the code holds
/// <see cref="Key"/>.</summary>
public sealed record RoomFinishTagType(string Key, string Label);

/// <summary>Which kind a room has been given.</summary>
public sealed class RoomFinishTagChoice
{
    public string RoomName { get; init; } = "";
    public string TypeKey { get; set; } = "";
}

public static class RoomFinishTags
{
    /// <summary>The kind given to a room, or null when nothing was given.</summary>
    public static string? TypeFor(
        string roomName,
        IEnumerable<RoomFinishTagChoice> choices)
    {
        // Both names go through FinishText.Normalize, so a choice matches when the normalized
        // forms agree. When several choices match, the first one in sequence wins.
        var key = choices
            .FirstOrDefault(c => FinishText.Normalize(c.RoomName)
                                == FinishText.Normalize(roomName))
            ?.TypeKey;
        // A choice whose key is null or empty counts the same as no choice, so callers only have
        // to test for null.
        return string.IsNullOrEmpty(key) ? null : key;
    }
}
