/*
 * Defines the template's geometry records and three helpers that work together on a point or a
 * box. Anchor turns a text into one reference point in the same X/D coordinates that Find takes.
 * Find picks the nearest ruled lines around a point to form the enclosing cell. Fit returns an
 * offset and a shrink factor that bring a bounding box inside a cell's padded area.
 */
using System;
using System.Collections.Generic;

namespace GalveTec.Core.RollSheet;

public sealed record TemplateLine(double X1, double D1, double X2, double D2);

public sealed record TemplateText(string Text, double Height, double X, double D,
    TemplateAlign Align, bool Baseline, string Font, bool Bold, double Width, string Field);

public readonly record struct TemplateCell(double Left, double Top, double Right, double Bottom)
{
    public double Width  => Right  - Left;
    public double Height => Bottom - Top;
}

public sealed record TemplateBox(double X, double D, double Width, double Height)
{
    public double Bottom => D + Height;
}

public sealed record TemplateTableColumn(string Field, double X, TemplateAlign Align);

public static class TemplateCells
{
    private const double Tolerance = 0.3;

    /// <summary>
    /// Lines count only if they pass through the point's column or row, with a 0.3 slack. A line
    /// exactly at x or d bounds neither side, and slanted lines are ignored. The result is null
    /// unless all four sides are found.
    /// </summary>
    public static TemplateCell? Find(IReadOnlyList<TemplateLine> lines, double x, double d)
    {
        double? left = null, right = null, top = null, bottom = null;

        foreach (TemplateLine line in lines)
        {
            // A line whose D values differ by less than 0.01 counts as horizontal, so a
            // zero-length line is treated as horizontal.
            if (Math.Abs(line.D1 - line.D2) < 0.01)
            {
                double min = Math.Min(line.X1, line.X2) - Tolerance;
                double max = Math.Max(line.X1, line.X2) + Tolerance;
                if (x < min || x > max) continue;
                if (line.D1 < d && (top is null || line.D1 > top)) top = line.D1;
                if (line.D1 > d && (bottom is null || line.D1 < bottom)) bottom = line.D1;
            }
            else if (Math.Abs(line.X1 - line.X2) < 0.01)
            {
                double min = Math.Min(line.D1, line.D2) - Tolerance;
                double max = Math.Max(line.D1, line.D2) + Tolerance;
                if (d < min || d > max) continue;
                if (line.X1 < x && (left is null || line.X1 > left)) left = line.X1;
                if (line.X1 > x && (right is null || line.X1 < right)) right = line.X1;
            }
        }

        if (left is null || right is null || top is null || bottom is null) return null;
        return new TemplateCell(left.Value, top.Value, right.Value, bottom.Value);
    }

    public static (double X, double D) Anchor(TemplateText text)
    {
        // With Baseline set, D is the baseline, so the anchor moves up half the height (D 20,
        // Height 4 gives 18); otherwise D is the top edge and the anchor moves down.
        double d = text.Baseline ? text.D - text.Height / 2 : text.D + text.Height / 2;
        double x = text.Baseline ? text.Align switch
        {
            TemplateAlign.Center => text.X,
            TemplateAlign.Right => text.X - 0.5,
            _ => text.X + 0.5,
        } : text.Align switch
        {
            TemplateAlign.Center => text.X + text.Width / 2,
            TemplateAlign.Right => text.X + text.Width - 0.5,
            _ => text.X + 0.5,
        };
        return (x, d);
    }

    public static (double DX, double DY, double Scale) Fit(
        TemplateCell cell, double left, double top, double right, double bottom, double padding = 0.6)
    {
        double availableWidth = cell.Width - 2 * padding;
        double currentWidth = right - left;
        // Scaling only ever shrinks, and never below 0.5. For example, a cell of width 20 with
        // padding 0.6 leaves 18.8, so a 30-wide box gets about 0.627. A 40-wide box would need
        // 0.47, so it is held at 0.5 and still overflows.
        double scale = currentWidth > availableWidth && currentWidth > 0
            ? Math.Max(0.5, availableWidth / currentWidth)
            : 1;
        double scaledWidth = currentWidth * scale;

        double dx = 0;
        // When the box still overflows after scaling, its left edge is pinned to the padded left
        // side.
        if (scaledWidth > availableWidth + 1e-9 || left < cell.Left + padding)
            dx = cell.Left + padding - left;
        else if (left + scaledWidth > cell.Right - padding)
            dx = cell.Right - padding - (left + scaledWidth);

        double boxHeight = bottom - top;
        double dy = 0;
        // The height is never scaled, so a box too tall for the cell is centred vertically rather
        // than pushed against one edge.
        if (boxHeight > cell.Height - 2 * padding)
            dy = (cell.Top + cell.Bottom) / 2 - (top + bottom) / 2;
        else if (top < cell.Top + padding)
            dy = cell.Top + padding - top;
        else if (bottom > cell.Bottom - padding)
            dy = cell.Bottom - padding - bottom;

        return (dx, dy, scale);
    }
}
