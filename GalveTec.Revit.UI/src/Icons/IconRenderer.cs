/*
 * Turns an icon definition into a frozen bitmap. Render opens a DrawingVisual and scales canvas
 * coordinates to the requested size. Layers then walks the shapes in order and groups them into
 * fill and stroke layers, which are drawn in sequence. Each layer resolves its tone to a color
 * through ColorOf, using the given palette and the icon's accents. Adjacent fills that share a
 * tone and opacity merge into one group, so holes can cut through all of them at once.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalveTec.Contracts.Icons;

namespace GalveTec.Revit.UI.Icons;

/// <summary>
/// Samples an <see cref="IconDefinition"/>, authored on a 32 unit grid, into a tinted, anti-aliased
/// bitmap rendered at 192 dpi.
/// </summary>
public static class IconRenderer
{
    /// <summary>
    /// Reads the low 24 bits as 0xRRGGBB; for example 0x5FB4EE gives R 0x5F, G 0xB4, B 0xEE.
    /// </summary>
    private static Color Rgb(uint hex) =>
        Color.FromRgb((byte)(hex >> 16), (byte)(hex >> 8 & 0xff), (byte)(hex & 0xff));

    /// <summary>
    /// The Accent and DeepBlue entries reuse the first two base colors of this palette; Light gives
    /// DeepBlue its own shade.
    /// </summary>
    public static IconPalette Dark { get; } = new(
        Rgb(0xD3DCE6), Rgb(0x9FB0C0), Rgb(0x2A2F34),
        new Dictionary<IconAccent, Color>
        {
            [IconAccent.Blue] = Rgb(0x5FB4EE), [IconAccent.Green] = Rgb(0x5FD17C),
            [IconAccent.Yellow] = Rgb(0xFFC36C), [IconAccent.Amber] = Rgb(0xF2A05C),
            [IconAccent.Orange] = Rgb(0xF0645F), [IconAccent.Red] = Rgb(0xE2534A),
            [IconAccent.Purple] = Rgb(0xD28BF5), [IconAccent.Violet] = Rgb(0xF2B950),
            [IconAccent.Teal] = Rgb(0x4FD4C4), [IconAccent.Accent] = Rgb(0xD3DCE6),
            [IconAccent.DeepBlue] = Rgb(0x9FB0C0),
        });

    public static IconPalette Light { get; } = new(
        Rgb(0x5A6672), Rgb(0x8A97A3), Rgb(0xF2F4F6),
        new Dictionary<IconAccent, Color>
        {
            [IconAccent.Blue] = Rgb(0x2E8BD0), [IconAccent.Green] = Rgb(0x2E9E55),
            [IconAccent.Yellow] = Rgb(0xD98A22), [IconAccent.Amber] = Rgb(0xC9762E),
            [IconAccent.Orange] = Rgb(0xCF4A45), [IconAccent.Red] = Rgb(0xC43C33),
            [IconAccent.Purple] = Rgb(0x9A55C9), [IconAccent.Violet] = Rgb(0xC79A1E),
            [IconAccent.Teal] = Rgb(0x159C8C), [IconAccent.Accent] = Rgb(0x5A6672),
            [IconAccent.DeepBlue] = Rgb(0x6C7885),
        });

    /// <param name="sizeDip">Side length in user-interface units.</param>
    public static BitmapSource Render(IconDefinition icon, double sizeDip, IconPalette palette)
    {
        var visual = new DrawingVisual();
        using (DrawingContext context = visual.RenderOpen())
        {
            // Dividing by the canvas size lets every shape keep its canvas coordinates while
            // filling a sizeDip square.
            double unit = sizeDip / GalveTecIcons.Canvas;
            context.PushTransform(new ScaleTransform(unit, unit));
            foreach (Layer layer in Layers(icon))
            {
                layer.Draw(context, icon, palette);
            }
            // Pops the scale so the push and pop balance before the context closes.
            context.Pop();
        }

        // Two pixels per unit at 192 dpi keeps the bitmap at sizeDip in 96-dpi units; for example,
        // 16 gives a 32 by 32 bitmap.
        int pixels = (int)System.Math.Round(sizeDip * 2d);
        var bitmap = new RenderTargetBitmap(pixels, pixels, 192d, 192d,
            PixelFormats.Pbgra32);
        bitmap.Render(visual);
        // Freezing makes the bitmap read-only and usable from other threads.
        bitmap.Freeze();
        return bitmap;
    }

    /// <summary>
    /// Layers come out in shape order, so later layers paint over earlier ones.
    /// </summary>
    private static List<Layer> Layers(IconDefinition icon)
    {
        var layers = new List<Layer>();
        FillLayer? fill = null;

        foreach (IconShape shape in icon.Shapes)
        {
            Geometry? geometry = GeometryOf(shape);
            if (geometry is null)
            {
                continue;
            }

            if (shape.Hole)
            {
                // A hole goes to the open fill layer. When no layer is open, such as at the start
                // or right after a stroke, the hole is dropped.
                fill?.Holes.Children.Add(geometry);
                continue;
            }

            if (shape.Fill is { } tone)
            {
                // A new layer starts when the tone or opacity changes, or once the current layer
                // has holes. This way a hole only cuts the fills that came before it.
                if (fill is null || fill.Tone != tone || fill.Opacity != shape.Opacity || fill.Holes.Children.Count > 0)
                {
                    fill = new FillLayer(tone, shape.Opacity);
                    layers.Add(fill);
                }
                fill.Fills.Children.Add(geometry);
            }

            if (shape.StrokeWidth > 0)
            {
                // A shape with both a fill and a stroke gets its stroke drawn over its fill.
                layers.Add(new StrokeLayer(shape.Tone, shape.StrokeWidth, shape.Opacity, geometry));
                // Closing the fill layer makes later fills start a new layer above the stroke, and
                // stops later holes from cutting fills beneath it.
                fill = null;
            }
        }

        return layers;
    }

    /// <summary>
    /// Shape types not listed here give null, and Layers skips them.
    /// </summary>
    private static Geometry? GeometryOf(IconShape shape) => shape switch
    {
        IconLine line => new LineGeometry(new Point(line.X1, line.Y1), new Point(line.X2, line.Y2)),
        IconRect rect => new RectangleGeometry(new Rect(rect.X, rect.Y, rect.Width, rect.Height), rect.Radius, rect.Radius),
        IconCircle circle => new EllipseGeometry(new Point(circle.CenterX, circle.CenterY), circle.Radius, circle.Radius),
        IconPath path => Geometry.Parse(path.Data),
        _ => null,
    };

    /// <summary>
    /// Accent2 falls back to the main accent when unset; any tone not listed, such as Body, uses
    /// palette.Body.
    /// </summary>
    private static Color ColorOf(IconTone tone, IconDefinition icon, IconPalette palette) => tone switch
    {
        IconTone.Accent => palette.Of(icon.Accent),
        IconTone.Accent2 => palette.Of(icon.Accent2 ?? icon.Accent),
        IconTone.Muted => palette.Muted,
        IconTone.Contrast => palette.Contrast,
        _ => palette.Body,
    };

    private abstract class Layer
    {
        public abstract void Draw(DrawingContext context, IconDefinition icon, IconPalette palette);

        protected static Brush Frozen(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }

    private sealed class FillLayer(IconTone tone, double opacity) : Layer
    {
        public IconTone Tone { get; } = tone;

        public double Opacity { get; } = opacity;

        public GeometryGroup Fills { get; } = new() { FillRule = FillRule.Nonzero };

        public GeometryGroup Holes { get; } = new() { FillRule = FillRule.Nonzero };

        public override void Draw(DrawingContext context, IconDefinition icon, IconPalette palette)
        {
            Geometry geometry = Fills;
            if (Holes.Children.Count > 0)
            {
                // Exclude removes the union of the holes from the union of the fills.
                geometry = Geometry.Combine(Fills, Holes, GeometryCombineMode.Exclude, null);
            }

            // Opacity is pushed only when it is below 1, which avoids an extra push and pop for
            // fully opaque layers.
            bool dimmed = Opacity < 1;
            if (dimmed)
            {
                context.PushOpacity(Opacity);
            }
            context.DrawGeometry(Frozen(ColorOf(Tone, icon, palette)), null, geometry);
            if (dimmed)
            {
                context.Pop();
            }
        }
    }

    private sealed class StrokeLayer(IconTone tone, double width, double opacity, Geometry geometry) : Layer
    {
        public override void Draw(DrawingContext context, IconDefinition icon, IconPalette palette)
        {
            // Round caps and joins give line ends and corners a soft finish at small sizes.
            var pen = new Pen(Frozen(ColorOf(tone, icon, palette)), width)
            {
                StartLineCap = PenLineCap.Round,
                EndLineCap = PenLineCap.Round,
                LineJoin = PenLineJoin.Round,
            };
            pen.Freeze();

            bool dimmed = opacity < 1;
            if (dimmed)
            {
                context.PushOpacity(opacity);
            }
            context.DrawGeometry(null, pen, geometry);
            if (dimmed)
            {
                context.Pop();
            }
        }
    }
}
