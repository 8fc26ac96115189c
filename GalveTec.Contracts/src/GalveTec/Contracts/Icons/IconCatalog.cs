using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GalveTec.Contracts.Icons;

/// <summary>
/// 24-grid vector illustration — backgroundless vector marks drawn from
/// semantic icon tones.
/// </summary>
/// <param name="Accent">
/// Primary tone. Plain strokes paint it at StrokeWidth weight; filled shapes
/// paint it unless they carry their own Fill.
/// </param>
/// <param name="Shapes">Back-to-front shape list drawn in the same 24 grid.</param>
public sealed record IconDefinition(
    IconAccent Accent,
    IReadOnlyList<IconShape> Shapes)
{
    /// <summary>
    /// Optional second tone for highlighted strokes. Left null when omitted.
    /// </summary>
    public IconAccent? Accent2 { get; init; }
}

/// <summary>One shape inside an icon's 24 grid.</summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
[JsonDerivedType(typeof(IconLine), "line")]
[JsonDerivedType(typeof(IconRect), "rect")]
[JsonDerivedType(typeof(IconCircle), "circle")]
[JsonDerivedType(typeof(IconPath), "path")]
public abstract record IconShape
{
    /// <summary>Which semantic tone to use.</summary>
    public IconTone Tone { get; init; }

    /// <summary>
    /// Shape-specific fill tone; null when the shape has no own fill.
    /// </summary>
    public IconTone? Fill { get; init; }

    /// <summary>
    /// Readable stroke weight on a 24 grid; filled shapes ignore it.
    /// Default 2.
    /// </summary>
    public double StrokeWidth { get; init; } = 2;

    /// <summary>
    /// Marks the shape as a counter cut out of the preceding filled shape.
    /// </summary>
    public bool Hole { get; init; }

    /// <summary>
    /// 0..1 paint alpha applied after lookup. Default 1.
    /// </summary>
    public double Opacity { get; init; } = 1;
}

/// <summary>
/// A plain stroke from (X1, Y1) to (X2, Y2).
/// </summary>
public sealed record IconLine(double X1, double Y1, double X2, double Y2) : IconShape;

/// <summary>
/// An axis-aligned rectangle — or rounded rect via Radius — spanning
/// (X, Y) to (X + Width, Y + Height).
/// </summary>
public sealed record IconRect(
    double X,
    double Y,
    double Width,
    double Height) : IconShape
{
    /// <summary>Corner radius; 0 for square corners.</summary>
    public double Radius { get; init; }
}

/// <summary>A circle.</summary>
public sealed record IconCircle(double CenterX, double CenterY, double Radius) : IconShape;

/// <summary>
/// Freeform path geometry in the same 24×24 virtual grid
/// (e.g. "F1 M 12,2 m -9,0 a 9,9 0 1,0 18,0 ...").
/// </summary>
public sealed record IconPath(string Data) : IconShape;
