/*
 * Describes a command's outcome: Ok fills the changed and unchanged item lists, Fail fills only
 * errors, and Cancelled fills neither.
 */
using System.Collections.Generic;
using GalveTec.Contracts.Localization;

namespace GalveTec.Contracts.Commands;

public sealed record ExecutionResult(
    bool Success,
    LocalizedText Message,
    IReadOnlyList<string>? ChangedItems = null,
    IReadOnlyList<string>? UnchangedItems = null,
    IReadOnlyList<string>? Errors = null)
{
    public bool IsCancelled { get; init; }

    /// <summary>
    /// One shared instance with empty message text; Success is false here too, so only IsCancelled
    /// tells it apart from a Fail result.
    /// </summary>
    public static ExecutionResult Cancelled { get; } = new(false, new LocalizedText(string.Empty, string.Empty), null, null, null)
    {
        IsCancelled = true,
    };

    public static ExecutionResult Ok(LocalizedText message, IReadOnlyList<string>? changed = null, IReadOnlyList<string>? unchanged = null)
        => new(true, message, changed, unchanged, null);

    public static ExecutionResult Fail(LocalizedText message, IReadOnlyList<string>? errors = null)
        => new(false, message, null, null, errors);
}
