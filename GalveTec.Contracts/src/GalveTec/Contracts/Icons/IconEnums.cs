namespace GalveTec.Contracts.Icons;

/// <summary>The accent colour of an icon; the renderer's palette turns it into a colour.</summary>
public enum IconAccent
{
    Accent,
    Blue,
    DeepBlue,
    Teal,
    Green,
    Yellow,
    Amber,
    Orange,
    Red,
    Purple,
    Violet,
}

/// <summary>The semantic tone a shape paints with; Accent is the default.</summary>
public enum IconTone
{
    Accent,
    Accent2,
    Body,
    Muted,
    Contrast,
}
