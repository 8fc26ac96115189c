/*
 * Builds a modal WPF preview of a proposed parcel merge and reports whether the user confirmed it.
 * A static entry point constructs the window, shows it over its owner and returns true only when
 * the confirm button closed it. The constructor fills a DockPanel: the summary and a notice docked
 * to the top, the buttons and a details grid docked to the bottom, and a drawing in the space left
 * over. The drawing rebuilds itself whenever its canvas loads or resizes. It scales the merged
 * outline to fit and overlays each source outline, shifted into the merged plan's frame. Every
 * visible string is picked per language by a local two-argument helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using GalveTec.Contracts.Geometry;
using GalveTec.Contracts.Localization;
using GalveTec.Core.Parcel;

namespace GalveTec.Revit.UI.Windows;

/// <summary>
/// Shows the would-be merged parcel and waits for explicit confirmation.
/// A merged boundary is a legally different object, so it is never applied silently.
/// </summary>
public sealed class ParcelMergePreviewWindow : Window
{
    /// <summary>
    /// ShowDialog returns a nullable bool, so closing through Cancel, Escape or the title-bar close
    /// button yields false or null, and both come back as false.
    /// </summary>
    public static bool Confirm(
        ParcelMergeResult result, IReadOnlyList<ParcelPlan> sources, Window owner, AppLanguage language)
    {
        return new ParcelMergePreviewWindow(result, sources, language) { Owner = owner }
            .ShowDialog() == true;
    }

    private ParcelMergePreviewWindow(
        ParcelMergeResult result, IReadOnlyList<ParcelPlan> sources, AppLanguage language)
    {
        // Turkish text only for AppLanguage.Turkish; every other language falls back to English.
        string T(string tr, string en) => language == AppLanguage.Turkish ? tr : en;

        var merged = result.Plan;
        // Only the count of removed shared edges is used, and it goes into the summary text.
        var removed = result.RemovedSharedEdges;

        Title = T("Tevhit önizleme", "Merge preview");
        Width = 760;
        Height = 700;
        MinWidth = 560;
        MinHeight = 480;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        BrandIcon.Apply(this);

        var root = new DockPanel { Margin = new Thickness(16) };

        var summary = new TextBlock
        {
            Text = T(
                $"{sources.Count} parsel tek sınırda birleşti ({removed} ortak kenar atıldı). Şekli ve künyeyi denetleyip onaylayın.",
                $"{sources.Count} parcels merged into one boundary ({removed} shared edges removed). Check the shape and the details, then confirm."),
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 8),
        };
        // DockPanel stacks top-docked children in the order they are added, so the summary sits
        // above the notice that follows.
        DockPanel.SetDock(summary, Dock.Top);
        root.Children.Add(summary);

        // Notice docks itself to the top, and passing false selects its blue palette.
        root.Children.Add(Notice(
            T("Bitişiklik yalnız tapu (kadastro) sınırlarına göre denetlenir. İmar planındaki yollar ve fiilen açılmış ama tapuya işlenmemiş yollar bu veride yoktur; bitişik görünen parseller arasından da yol geçebilir. İmar durumuyla doğrulayın.",
              "Adjacency is checked against title-deed (cadastral) boundaries only. Roads in the zoning plan, and roads built but not yet registered, are not in this data; a road may run between parcels that look adjacent. Verify against the zoning certificate."),
            amber: false));

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 12, 0, 0),
        };
        var confirm = new Button
        {
            Content = T("Onayla ve projeye al", "Confirm and import"),
            IsDefault = true,
            MinWidth = 170,
            Padding = new Thickness(14, 6, 14, 6),
            FontWeight = FontWeights.SemiBold,
        };
        // Setting DialogResult on a modal window closes it and makes ShowDialog return true;
        // IsDefault also lets Enter trigger this.
        confirm.Click += (_, _) => { DialogResult = true; };
        // IsCancel lets Escape or a click close the dialog without setting DialogResult to true.
        var cancel = new Button
        {
            Content = T("Vazgeç", "Cancel"),
            IsCancel = true,
            MinWidth = 100,
            Margin = new Thickness(8, 0, 0, 0),
            Padding = new Thickness(14, 6, 14, 6),
        };
        actions.Children.Add(confirm);
        actions.Children.Add(cancel);
        // The actions are added before the details, so the buttons take the bottom edge and the
        // details stack directly above them.
        DockPanel.SetDock(actions, Dock.Bottom);
        root.Children.Add(actions);

        var details = BuildDetails(merged, sources, language);
        DockPanel.SetDock(details, Dock.Bottom);
        root.Children.Add(details);

        // As the last child with no dock set, the drawing fills the remaining centre because
        // LastChildFill defaults to true.
        root.Children.Add(BuildDrawing(merged, sources));
        Content = root;
    }

    /// <summary>
    /// The amber flag switches the background, border and text colours between a warm palette and a
    /// blue one together. The border docks itself to the top, so callers only need to add it.
    /// </summary>
    private static Border Notice(string text, bool amber)
    {
        var border = new Border
        {
            Background = new SolidColorBrush(amber
                ? Color.FromRgb(0xFF, 0xF4, 0xE0) : Color.FromRgb(0xE8, 0xF1, 0xFA)),
            BorderBrush = new SolidColorBrush(amber
                ? Color.FromRgb(0xE0, 0xA0, 0x40) : Color.FromRgb(0x8A, 0xB4, 0xDC)),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(10, 6, 10, 6),
            Margin = new Thickness(0, 0, 0, 8),
        };
        border.Child = new TextBlock
        {
            Text = text,
            TextWrapping = TextWrapping.Wrap,
            Foreground = new SolidColorBrush(amber
                ? Color.FromRgb(0x6B, 0x46, 0x00) : Color.FromRgb(0x1F, 0x3F, 0x5E)),
        };
        DockPanel.SetDock(border, Dock.Top);
        return border;
    }

    /// <summary>
    /// Top-down view of the merged boundary against the original parcels, so the
    /// user can see the recommendation before it becomes a document boundary.
    /// </summary>
    private static FrameworkElement BuildDrawing(ParcelPlan merged, IReadOnlyList<ParcelPlan> sources)
    {
        // ClipToBounds keeps shapes mapped outside the canvas, such as parts of source outlines
        // beyond the merged extent, from painting over neighbouring controls.
        var canvas = new Canvas { ClipToBounds = true, Background = SystemColors.WindowBrush };
        var frame = new Border
        {
            BorderBrush = SystemColors.ActiveBorderBrush,
            BorderThickness = new Thickness(1),
            Child = canvas,
        };

        // Each call clears and redraws everything, so repeated Loaded and SizeChanged events never
        // leave duplicate shapes.
        void Draw()
        {
            canvas.Children.Clear();
            var width = canvas.ActualWidth;
            var height = canvas.ActualHeight;
            // ActualWidth and ActualHeight are zero before layout, so a not-yet-measured or tiny
            // canvas stays empty after the clear.
            if (width <= 20 || height <= 20)
            {
                return;
            }

            var outline = merged.Outline;
            // Min and Max throw on an empty sequence, so the merged outline must have at least one
            // point.
            var minX = outline.Min(p => p.X);
            var maxX = outline.Max(p => p.X);
            var minY = outline.Min(p => p.Y);
            var maxY = outline.Max(p => p.Y);
            // Flooring the span at 1 prevents division by zero when every point shares an X or a Y
            // value.
            var spanX = Math.Max(maxX - minX, 1);
            var spanY = Math.Max(maxY - minY, 1);
            // The scale fits both axes inside a 20 px margin on each side. For example, a 600×400
            // canvas with spans of 100×50 gives min(5.6, 7.2) = 5.6, a 560×280 drawing, offsetX 20
            // and offsetY 60, which centres it.
            var scale = Math.Min((width - 40) / spanX, (height - 40) / spanY);
            var offsetX = (width - spanX * scale) / 2;
            var offsetY = (height - spanY * scale) / 2;

            // Y is subtracted from the height because screen Y grows downward while northing grows
            // upward.
            System.Windows.Point Map(Point2D point) => new(
                offsetX + (point.X - minX) * scale,
                height - offsetY - (point.Y - minY) * scale);

            // The merged polygon is added first, so the dashed source outlines draw on top of its
            // translucent fill.
            var polygon = new Polygon
            {
                Points = new PointCollection(outline.Select(Map)),
                Fill = new SolidColorBrush(Color.FromArgb(0x30, 0x00, 0x78, 0xC8)),
                Stroke = new SolidColorBrush(Color.FromRgb(0x00, 0x5A, 0xA0)),
                StrokeThickness = 2.5,
            };
            canvas.Children.Add(polygon);

            // Scale and offsets come only from the merged extents, so any source points lying
            // outside them map off-canvas and are clipped.
            foreach (var source in sources)
            {
                // Same frame as the merged boundary.
                var shifted = source.Outline.Select(p => new Point2D(
                    (source.SurveyEastingM - merged.SurveyEastingM) * 1000 + p.X,
                    (source.SurveyNorthingM - merged.SurveyNorthingM) * 1000 + p.Y));
                var faint = new Polygon
                {
                    Points = new PointCollection(shifted.Select(Map)),
                    Fill = Brushes.Transparent,
                    Stroke = SystemColors.GrayTextBrush,
                    StrokeThickness = 1,
                    StrokeDashArray = new DoubleCollection { 4, 3 },
                };
                canvas.Children.Add(faint);
            }
        }

        // Both events are needed, because Loaded gives the first draw and SizeChanged redraws to
        // the new size.
        canvas.SizeChanged += (_, _) => Draw();
        canvas.Loaded += (_, _) => Draw();
        return frame;
    }

    /// <summary>
    /// Builds a label/value grid of the merged parcel's attributes with a footnote beneath it, and
    /// the caller docks the result to the bottom.
    /// </summary>
    private static FrameworkElement BuildDetails(
        ParcelPlan merged, IReadOnlyList<ParcelPlan> sources, AppLanguage language)
    {
        string T(string tr, string en) => language == AppLanguage.Turkish ? tr : en;
        var a = merged.Attributes;

        var grid = new Grid { Margin = new Thickness(0, 12, 0, 0) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var rows = new List<(string Label, string Value)>
        {
            (T("Yer", "Place"), string.Join(" / ", new[] { a.Il, a.Ilce, a.Mahalle, a.Mevkii }.Where(v => v.Length > 0))),
            (T("Ada", "Block"), a.Ada),
            (T("Birleşen parseller", "Merged parcels"), a.Parsel),
            (T("Nitelik", "Nature"), a.Nitelik),
            (T("Tapu alanları toplamı", "Title deed total"), a.DeclaredAreaM2 is { } d ? $"{d:N2} m²" : "—"),
            (T("Sınırdan hesaplanan", "Computed from boundary"), $"{merged.ProjectedAreaM2:N2} m²"),
            (T("Köşe sayısı", "Corner count"), merged.Outline.Count.ToString()),
            (T("Koordinat sistemi", "Coordinate system"), $"TUREF / TM{merged.CentralMeridian} (EPSG:{merged.Epsg})"),
        };

        // Each entry gets its own auto-height row at index i, with the label in column 0 and the
        // value in the star-sized column 1.
        for (var i = 0; i < rows.Count; i++)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var label = new TextBlock
            {
                Text = rows[i].Label,
                Margin = new Thickness(0, 2, 16, 2),
                Foreground = SystemColors.GrayTextBrush,
            };
            Grid.SetRow(label, i);
            Grid.SetColumn(label, 0);
            grid.Children.Add(label);

            var value = new TextBlock
            {
                Text = rows[i].Value.Length > 0 ? rows[i].Value : "—",
                Margin = new Thickness(0, 2, 0, 2),
                TextWrapping = TextWrapping.Wrap,
            };
            Grid.SetRow(value, i);
            Grid.SetColumn(value, 1);
            grid.Children.Add(value);
        }

        // The stack keeps the grid above the small, faded footnote as a single element for the
        // caller to dock.
        var stack = new StackPanel();
        stack.Children.Add(grid);
        stack.Children.Add(new TextBlock
        {
            Text = T(
                "Bu bir tevhit TASARISIDIR, yasal birleştirme değildir; ada/parsel numarası üretilmez. Sınır, TKGM'nin yaklaşık bir metreye yuvarladığı koordinatlardan kurulur.",
                "This is a PROPOSED merge, not a legal one; no new block/parcel number is invented. The boundary comes from TKGM coordinates rounded to about a metre."),
            TextWrapping = TextWrapping.Wrap,
            FontSize = 11,
            Opacity = 0.75,
            Margin = new Thickness(0, 10, 0, 0),
        });
        return stack;
    }
}
