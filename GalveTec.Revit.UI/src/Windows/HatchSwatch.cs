/*
 * Renders a small preview image of a finish hatch. It draws a white background, then either a
 * solid grey fill or the pattern's line families clipped to the swatch, and finally a thin border.
 * The result is frozen and cached under the hatch and its integer size. Lines turns each HatchLine
 * into a family of parallel, optionally dashed segments, converting millimetre values to pixels.
 */
using System.Windows;
using System.Windows.Media;
using GalveTec.Core.Materials;
using GalveTec.Core.RoomFinishes;

namespace GalveTec.Revit.UI.Windows;

/// <summary>
/// Kaplama taramalarının küçük önizlemesi: desen çizgilerini kendisi çizer,
/// sonuç tarama ve boyuta göre önbelleğe alınır.
/// </summary>
internal static class HatchSwatch
{
    /// <summary>
    /// Millimetres to pixels; for example, a 5 mm spacing becomes 12 px.
    /// </summary>
    private const double PxPerMm = 2.4;

    /// <summary>
    /// Sizes are truncated to int in the key, so widths of 40.2 and 40.7 share one cached image.
    /// </summary>
    private static readonly Dictionary<(FinishHatch, int, int), ImageSource> Cache = new();
    private static readonly Brush LineInk = Frozen("#7F8C99");
    private static readonly Brush FrameInk = Frozen("#C9D2DC");
    private static readonly Brush SolidInk = Frozen("#A0A0A0");

    public static ImageSource For(FinishHatch hatch, double width, double height)
    {
        (FinishHatch, int, int) key = (hatch, (int)width, (int)height);
        if (Cache.TryGetValue(key, out ImageSource? cached)) return cached;

        DrawingGroup drawing = new();
        Rect bounds = new(0, 0, width, height);
        drawing.Children.Add(new GeometryDrawing(Brushes.White, null,
            new RectangleGeometry(bounds)));

        // Pattern segments run past the swatch edges, and this clip keeps them inside the bounds.
        DrawingGroup clipped = new() { ClipGeometry = new RectangleGeometry(bounds) };
        if (hatch == FinishHatch.Solid)
        {
            clipped.Children.Add(new GeometryDrawing(SolidInk, null,
                new RectangleGeometry(bounds)));
        }
        else
        {
            HatchPattern? pattern = FinishHatches.PatternFor(hatch);
            // A hatch with no pattern ends up as just the white background and border.
            if (pattern is not null)
            {
                Pen pen = new(LineInk, 0.9) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
                pen.Freeze();
                clipped.Children.Add(new GeometryDrawing(null, pen, Lines(pattern, width, height)));
            }
        }
        drawing.Children.Add(clipped);

        Pen border = new(FrameInk, 1.0);
        border.Freeze();
        drawing.Children.Add(new GeometryDrawing(null, border,
            new RectangleGeometry(new Rect(0.5, 0.5, width - 1, height - 1))));

        DrawingImage image = new(drawing);
        // Freezing makes the cached image read-only, so it can be shared wherever the cache hands
        // it out.
        image.Freeze();
        Cache[key] = image;
        return image;
    }

    private static StreamGeometry Lines(HatchPattern pattern, double width, double height)
    {
        StreamGeometry geometry = new();
        using (StreamGeometryContext context = geometry.Open())
        {
            Point[] corners =
            {
                new(0, 0), new(width, 0), new(0, height), new(width, height)
            };
            // Reach is the swatch diagonal plus 4 px, so a segment drawn from an anchor in both
            // directions crosses the whole swatch. For a 40×30 swatch the diagonal is 50, so reach
            // is 54.
            double reach = Math.Sqrt(width * width + height * height) + 4;

            foreach (HatchLine line in pattern.Lines)
            {
                double radians = line.AngleDegrees * Math.PI / 180.0;
                // Sine is negated because WPF's y axis points down, so positive angles turn
                // counter-clockwise on screen.
                Vector along = new(Math.Cos(radians), -Math.Sin(radians));
                // Across is the unit normal to the lines; successive lines in a family step along
                // it by the spacing.
                Vector across = new(Math.Sin(radians), Math.Cos(radians));
                double spacing = line.SpacingMm * PxPerMm;
                double offset = line.OffsetMm * PxPerMm;
                double shift = line.ShiftMm * PxPerMm;
                double[] dashes = line.DashesMm.Select(d => d * PxPerMm).ToArray();
                // A period of zero or less, which includes an empty dash list, means the line is
                // drawn solid.
                double period = dashes.Sum();

                // Projecting the four corners onto the normal gives the swatch's extent across the
                // family.
                double[] coords = corners.Select(c => c.X * across.X + c.Y * across.Y).ToArray();
                // Line indices are padded by one on each side. With projections 0 to 50, offset 0
                // and spacing 12, from = floor(0) − 1 = −1 and to = ceil(4.17) + 1 = 6.
                int from = (int)Math.Floor((coords.Min() - offset) / spacing) - 1;
                int to = (int)Math.Ceiling((coords.Max() - offset) / spacing) + 1;
                for (int n = from; n <= to; n++)
                {
                    // Line n is moved across by offset + n·spacing and along by n·shift, which
                    // staggers the dashes of neighbouring lines.
                    Point anchor = new Point(0, 0) + across * (offset + n * spacing) + along * (n * shift);
                    if (period <= 0)
                    {
                        context.BeginFigure(anchor - along * reach, false, false);
                        context.LineTo(anchor + along * reach, true, false);
                        continue;
                    }
                    // Starting a whole number of periods back keeps the dash phase tied to the
                    // anchor. With reach 54 and period 10, drawing starts at −60.
                    double start = -Math.Ceiling(reach / period) * period;
                    for (double position = start; position < reach;)
                    {
                        // Entries alternate by index: even entries are drawn dashes and odd
                        // entries are gaps that only advance the position.
                        for (int i = 0; i < dashes.Length && position < reach; position += dashes[i], i++)
                        {
                            if (i % 2 != 0) continue;
                            context.BeginFigure(anchor + along * position, false, false);
                            // A zero-length dash gets 0.01 px, so its round caps still render it
                            // as a dot.
                            context.LineTo(anchor + along * (position + Math.Max(dashes[i], 0.01)), true, false);
                        }
                    }
                }
            }
        }
        geometry.Freeze();
        return geometry;
    }

    private static Brush Frozen(string hex)
    {
        SolidColorBrush brush = new((Color)ColorConverter.ConvertFromString(hex));
        brush.Freeze();
        return brush;
    }
}
