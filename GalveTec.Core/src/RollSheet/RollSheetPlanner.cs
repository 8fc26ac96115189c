/*
 * Turns a list of drawing sizes into roll layouts. Plan orders the items, lays them out once at
 * every standard width to build the options, picks a width, then lays out again at that width.
 * Layout runs three passes: items become columns, optionally stacked, columns become pages, and
 * pages flow left to right onto rolls, starting a new roll at the length limit. BuildPage then
 * places each drawing inside its page's frame, title strip and padding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalveTec.Contracts.Geometry;

namespace GalveTec.Core.RollSheet
{
    /// <summary>
    /// Lays out drawings as pages side by side on rolls. Pure geometry: sizes are
    /// already in millimetres, so nothing here references AutoCAD.
    ///
    /// Coordinate convention: roll length runs along X from 0 growing to the
    /// right; the roll width runs along Y from 0 at the bottom.
    /// </summary>
    public static class RollSheetPlanner
    {
        /// <summary>The ladder offered as a roll width — the common plotter stock.</summary>
        public static readonly IReadOnlyList<int> StandardWidths = new[] { 300, 450, 600, 750, 900, 1100 };

        /// <summary>
        /// Tolerance for floating comparisons, so a drawing that exactly fills the band or a page
        /// that exactly reaches the limit is not rejected by rounding.
        /// </summary>
        private const double Epsilon = 1e-6;

        public static RollSheetPlan Plan(IReadOnlyList<RollItem> items, RollSheetSettings settings)
        {
            if (items.Count == 0) return RollSheetPlan.Failed(RollSheetError.NoItems);
            if (!AreSettingsValid(settings)) return RollSheetPlan.Failed(RollSheetError.InvalidSettings);

            var ordered = Order(items, settings.OrderMode);

            // Every ladder width is laid out in full, in ascending order; the Auto choice below
            // relies on that order.
            var options = StandardWidths
                .Select(w => Evaluate(ordered, settings, w))
                .ToList();

            int rollWidth;
            if (settings.RollWidth != RollWidth.Auto)
            {
                // A fixed width uses the enum's numeric value as millimetres, even if some items
                // do not fit it.
                rollWidth = (int)settings.RollWidth;
            }
            else
            {
                // Auto takes the first, and so narrowest, width with no oversized items; if none
                // fits, the widest is used and its oversized keys are reported.
                rollWidth = options.FirstOrDefault(o => o.FitsAll)?.RollWidthMm ?? StandardWidths[^1];
            }

            // Needed because a fixed width can be too narrow for margins, padding and a bottom
            // strip: 300 - 20 - 40 - 250 = -10.
            if (UsableHeight(settings, rollWidth) <= Epsilon)
                return RollSheetPlan.Failed(RollSheetError.InvalidSettings);

            var (rolls, oversized) = Layout(ordered, settings, rollWidth);
            return new RollSheetPlan(rollWidth, rolls, oversized, options, RollSheetError.None);
        }

        /// <summary>Vertical band a drawing may occupy on a roll of this width.</summary>
        public static double UsableHeight(RollSheetSettings settings, int rollWidthMm)
        {
            // With the defaults on a 600 roll: 600 - 20 - 40 = 540, and a bottom strip of 180
            // leaves 360. Left and right strips take page width instead.
            double h = rollWidthMm - 2 * settings.PageMarginMm - 2 * settings.ContentPaddingMm;
            if (settings.TitleBlockPlacement == TitleBlockPlacement.Bottom)
                h -= settings.TitleBlockSizeMm;
            return h;
        }

        /// <summary>
        /// The cover width is only checked when a cover is included.
        /// </summary>
        private static bool AreSettingsValid(RollSheetSettings s) =>
            s.PageMarginMm >= 0
            && s.ContentPaddingMm >= 0
            && s.DrawingGapMm >= 0
            && s.PageGapMm >= 0
            && s.TitleBlockSizeMm >= 0
            && s.MaxRollLengthMm >= 0
            && (!s.IncludeCover || s.CoverWidthMm > 0);

        /// <summary>
        /// OrderBy is stable, so ties keep input order. Sorting by group first keeps groups
        /// contiguous for per-group paging; in Manual mode a group split by other items gets
        /// separate pages.
        /// </summary>
        private static List<RollItem> Order(IReadOnlyList<RollItem> items, RollOrderMode mode) =>
            mode == RollOrderMode.Manual
                ? items.OrderBy(i => i.ManualOrder).ToList()
                : items.OrderBy(i => i.Group)
                       .ThenBy(i => i.SortValue)
                       .ThenBy(i => i.Name, StringComparer.OrdinalIgnoreCase)
                       .ToList();

        private static RollWidthOption Evaluate(
            List<RollItem> ordered, RollSheetSettings settings, int rollWidth)
        {
            // A width with no usable band counts as not fitting, with zero length and rolls.
            if (UsableHeight(settings, rollWidth) <= Epsilon)
                return new RollWidthOption(rollWidth, false, 0, 0);

            var (rolls, oversized) = Layout(ordered, settings, rollWidth);
            return new RollWidthOption(
                rollWidth,
                oversized.Count == 0,
                rolls.Sum(r => r.Length),
                rolls.Count);
        }

        private static (List<Roll> Rolls, List<string> Oversized) Layout(
            List<RollItem> ordered, RollSheetSettings s, int rollWidth)
        {
            double slot = UsableHeight(s, rollWidth);
            var oversized = new List<string>();

            // Items that fit are grouped into page columns: a column is one drawing,
            // or several drawings of the same group stacked vertically.
            var columns = new List<Column>();
            foreach (var item in ordered)
            {
                // Too-tall drawings are left out of the layout entirely; only their key is
                // recorded.
                if (item.Height > slot + Epsilon)
                {
                    oversized.Add(item.Key);
                    continue;
                }

                var last = columns.Count > 0 ? columns[^1] : null;
                // Only the latest column can grow. With slot 540 and gap 30 over a 200 high
                // drawing, 200 + 30 + 250 = 480 admits a 250, then 480 + 30 + 100 = 610 sends a
                // 100 to a new column. Widths are not compared.
                var stackable = s.StackSmallDrawings
                    && last != null
                    && last.Group == item.Group
                    && last.StackHeight(s.DrawingGapMm) + s.DrawingGapMm + item.Height <= slot + Epsilon;

                if (stackable) last.Items.Add(item);
                else { var c = new Column(item.Group); c.Items.Add(item); columns.Add(c); }
            }

            // Columns become pages: another group starts another page.
            var pageColumns = new List<List<Column>>();
            foreach (var col in columns)
            {
                // In PerGroup mode consecutive columns of one group share a page; otherwise each
                // column is its own page.
                if (s.PageMode == RollPageMode.PerGroup
                    && pageColumns.Count > 0
                    && pageColumns[^1][0].Group == col.Group)
                {
                    pageColumns[^1].Add(col);
                }
                else
                {
                    pageColumns.Add(new List<Column> { col });
                }
            }

            // Pages flow onto rolls: a page that would overrun the roll moves on.
            var rolls = new List<Roll>();
            var pages = new List<RollPage>();
            double rollLength = 0;
            int pageNumber = 0;

            if (s.IncludeCover)
            {
                // The cover is page 0 at X 0, with no title block or group.
                var cover = new Rect2D(0, 0, s.CoverWidthMm, rollWidth);
                pages.Add(new RollPage(0, RollPageKind.Cover, cover, cover.Inset(s.PageMarginMm), null, null, Array.Empty<DrawingPlacement>()));
                rollLength = cover.Right + s.PageGapMm;
            }

            foreach (var columnGroup in pageColumns)
            {
                double pageWidth = PageWidth(columnGroup, s);
                // Only drawing pages count, so the cover stays with the first page and a page
                // longer than the limit sits alone on a roll instead of closing an empty one.
                bool anyDrawingPage = pages.Any(p => p.Kind == RollPageKind.Drawings);

                // rollLength already holds the previous page's trailing gap but not the new
                // page's. Limit 3000, rollLength 2010, page 1000: 3010 breaks to a new roll at X
                // 0; page numbers carry on.
                if (s.MaxRollLengthMm > 0 && anyDrawingPage
                    && rollLength + pageWidth > s.MaxRollLengthMm + Epsilon)
                {
                    rolls.Add(CloseRoll(rolls.Count + 1, pages));
                    pages = new List<RollPage>();
                    rollLength = 0;
                }

                pageNumber++;
                pages.Add(BuildPage(pageNumber, columnGroup, rollLength, pageWidth, rollWidth, s));
                rollLength += pageWidth + s.PageGapMm;
            }

            // With every item oversized and no cover, no roll is produced.
            if (pages.Count > 0) rolls.Add(CloseRoll(rolls.Count + 1, pages));
            return (rolls, oversized);
        }

        /// <summary>
        /// Length ends at the last page's right edge, so the trailing gap is excluded.
        /// </summary>
        private static Roll CloseRoll(int number, List<RollPage> pages) =>
            new(number, pages[^1].Bounds.Right, pages);

        private static double PageWidth(List<Column> columns, RollSheetSettings s)
        {
            // Columns 400 and 300, gap 30, right strip 180, margin 10, padding 20: 730 + 180 + 20
            // + 40 = 970.
            double contentWidth = columns.Sum(c => c.Width) + s.DrawingGapMm * (columns.Count - 1);
            double titleStrip = s.TitleBlockPlacement == TitleBlockPlacement.Bottom ? 0 : s.TitleBlockSizeMm;
            return contentWidth + titleStrip + 2 * s.PageMarginMm + 2 * s.ContentPaddingMm;
        }

        private static RollPage BuildPage(
            int number, List<Column> columns, double x, double pageWidth, int rollWidth, RollSheetSettings s)
        {
            var bounds = new Rect2D(x, 0, pageWidth, rollWidth);
            // The page spans the full roll width; any placement other than Left or Bottom puts the
            // title strip on the right.
            var inner = bounds.Inset(s.PageMarginMm);

            // Carve the title strip out of the inner area.
            var (titleBlock, content) = s.TitleBlockPlacement switch
            {
                TitleBlockPlacement.Left => (
                    new Rect2D(inner.X, inner.Y, s.TitleBlockSizeMm, inner.Height),
                    new Rect2D(inner.X + s.TitleBlockSizeMm, inner.Y, inner.Width - s.TitleBlockSizeMm, inner.Height)),
                TitleBlockPlacement.Bottom => (
                    new Rect2D(inner.X, inner.Y, inner.Width, s.TitleBlockSizeMm),
                    new Rect2D(inner.X, inner.Y + s.TitleBlockSizeMm, inner.Width, inner.Height - s.TitleBlockSizeMm)),
                _ => (
                    new Rect2D(inner.Right - s.TitleBlockSizeMm, inner.Y, s.TitleBlockSizeMm, inner.Height),
                    new Rect2D(inner.X, inner.Y, inner.Width - s.TitleBlockSizeMm, inner.Height)),
            };

            var drawingArea = content.Inset(s.ContentPaddingMm);
            var placements = new List<DrawingPlacement>();
            double cursorX = drawingArea.X;

            foreach (var col in columns)
            {
                double stackHeight = col.StackHeight(s.DrawingGapMm);
                // Y grows upward and drawings go down from topY. Centred: area Y 30, height 540,
                // stack 300 gives 450, leaving 120 above and below.
                double topY = s.VerticalAlign switch
                {
                    RollVerticalAlign.Top => drawingArea.Top,
                    RollVerticalAlign.Bottom => drawingArea.Y + stackHeight,
                    _ => drawingArea.Y + (drawingArea.Height + stackHeight) / 2,
                };

                double cursorY = topY;
                foreach (var item in col.Items)
                {
                    double left = cursorX + (col.Width - item.Width) / 2; // narrower drawings centered in the column
                    // Rect Y is the lower edge, so each drawing hangs below the cursor.
                    var rect = new Rect2D(left, cursorY - item.Height, item.Width, item.Height);
                    placements.Add(new DrawingPlacement(item.Key, rect));
                    cursorY = rect.Y - s.DrawingGapMm;
                }

                cursorX += col.Width + s.DrawingGapMm;
            }

            // The page takes its first column's group.
            return new RollPage(number, RollPageKind.Drawings, bounds, inner, titleBlock, columns[0].Group, placements);
        }

        /// <summary>
        /// Created with its first item, so never empty; its width is the widest item's.
        /// </summary>
        private sealed class Column
        {
            public Column(DrawingGroup group) { Group = group; Items = new List<RollItem>(); }

            public DrawingGroup Group { get; }
            public List<RollItem> Items { get; }

            public double Width => Items.Max(i => i.Width);

            public double StackHeight(double gap) =>
                Items.Sum(i => i.Height) + gap * (Items.Count - 1);
        }
    }
}
