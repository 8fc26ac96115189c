namespace GalveTec.Contracts.Materials
{
    /// <summary>
    /// One selectable row in the Material Library dialog.
    /// <para><paramref name="Key"/> is internal-only — the user-facing label is
    /// <paramref name="Label"/> and the hatch notation is <paramref name="Details"/>.</para>
    /// <para><paramref name="Source"/> names where the material comes from.
    /// RGB is byte-range (0–255).</para>
    /// </summary>
    public sealed record MaterialLibraryItem(
        string Key,
        string Label,
        string Details,
        string Source,
        byte R,
        byte G,
        byte B,
        bool HasCutPattern,
        bool InProject
    );
}
