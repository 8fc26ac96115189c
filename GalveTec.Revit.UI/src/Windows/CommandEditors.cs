using GalveTec.Contracts.Commands;

namespace GalveTec.Revit.UI.Windows;

/// <summary>
/// Komuta iliştirilmiş anahtara göre düzenleyiciyi getirir; anahtar boşsa
/// ya da kayıtlı değilse boş döner.
/// </summary>
public static class CommandEditors
{
    private static readonly Dictionary<string, ICommandEditor> Registry = new(StringComparer.Ordinal)
    {
        ["level-table"] = new LevelTableEditor(),
        ["calculation-views"] = new CalculationViewsEditor(),
        ["roll-layout"] = new RollLayoutEditor(),
        ["room-finishes"] = new RoomFinishEditor()
    };

    /// <summary>
    /// An empty key returns null before the lookup; keys are matched case-sensitively. A null key
    /// is not handled here and throws on Length.
    /// </summary>
    public static ICommandEditor? Find(string key) =>
        key.Length > 0 && Registry.TryGetValue(key, out ICommandEditor? editor) ? editor : null;
}
