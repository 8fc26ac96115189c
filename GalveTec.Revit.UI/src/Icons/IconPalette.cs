using System.Windows.Media;
using GalveTec.Contracts.Icons;

namespace GalveTec.Revit.UI.Icons;

// The stroke colours a monochrome glyph resolves to at render time. Accents without an
// entry fall back to the body colour.
public sealed record IconPalette(
    Color Body,
    Color Muted,
    Color Contrast,
    IReadOnlyDictionary<IconAccent, Color> Accents)
{
    /// <summary>
    /// An accent without an entry falls back to Body rather than throwing.
    /// </summary>
    public Color Of(IconAccent accent) =>
        Accents.TryGetValue(accent, out var color) ? color : Body;
}
