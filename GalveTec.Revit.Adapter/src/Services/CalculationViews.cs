/*
 * Draws calculation results as detail lines and text notes in drafting views. DrawBoxes stacks
 * CalculationBox items and DrawTables stacks CalculationTable items downward, each starting at the
 * previous item's bottom plus an 8 mm gap. EnsureView reuses a drafting view with the
 * language-specific name after deleting its text notes and curves, or creates a new one at 1:100.
 * The nested Drawer lays everything out in paper millimetres with y growing downward and converts
 * to model feet through the view scale. Heights come from fixed row sizes and a per-character
 * width estimate, not from measured text.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using GalveTec.Contracts.Localization;
using GalveTec.Core.Regulation;
using ApplicationException = Autodesk.Revit.Exceptions.ApplicationException;

namespace GalveTec.Revit.Adapter.Services
{
    /// <summary>
    /// WF Hesap çıktısını Revit çizim görünümlerine kutu ve tablo olarak çizer. Kutular ve
    /// tablolar ayrı çizim görünümlerine alt alta iner; üst üste binme olmaz. Ölçek 1/100.
    /// </summary>
    public static class CalculationViews
    {
        /// <summary>
        /// Views are found by exact name, so a renamed view is not reused and a new one is created
        /// beside it.
        /// </summary>
        public const string BoxesViewTr = "WF Hesap Kutuları";
        public const string BoxesViewEn = "WF Calculation Boxes";
        public const string TablesViewTr = "WF Kat Alan Tablosu";
        public const string TablesViewEn = "WF Floor Area Table";

        /// <summary>
        /// Used for new views and as Drawer's fallback when a view reports no positive scale.
        /// </summary>
        private const int Scale = 100;             // 1/100
        private const double BoxWidthMm = 150;     // kutu genişliği, kâğıt mm
        /// <summary>
        /// With the 146 mm usable box width, this allows about 146 / 1.55 ≈ 94 characters per row.
        /// </summary>
        private const double CharWidthMm = 1.55;   // satır kaydırma tahmini için karakter başına kâğıt mm
        private const double TitleRowMm = 7;       // başlık satırı
        private const double LineRowMm = 5;        // metin / tablo satırı
        private const double GapMm = 8;            // kutular arası boşluk
        private const double PaddingMm = 2;        // sol girinti
        private const double FirstColumnMm = 45;   // tablo 1. sütun
        private const double ColumnMm = 28;        // diğer tablo sütunları

        public static ViewDrafting DrawBoxes(Document document,
            System.Collections.Generic.IReadOnlyList<CalculationBox> boxes,
            AppLanguage language)
        {
            // Only the view for the chosen language is cleared and redrawn; a view named in the
            // other language is left untouched.
            var view = EnsureView(document, language == AppLanguage.Turkish ? BoxesViewTr : BoxesViewEn);
            var drawer = new Drawer(document, view);
            // top is the paper-mm y of the next item. Box returns its bottom edge, so a first box
            // 24 mm tall puts the second box at 24 + 8 = 32.
            var top = 0d;
            foreach (var box in boxes)
                top = drawer.Box(0, top, box) + GapMm;
            return view;
        }

        public static ViewDrafting DrawTables(Document document,
            System.Collections.Generic.IReadOnlyList<CalculationTable> tables,
            AppLanguage language)
        {
            var view = EnsureView(document, language == AppLanguage.Turkish ? TablesViewTr : TablesViewEn);
            var drawer = new Drawer(document, view);
            var top = 0d;
            foreach (var table in tables)
                top = drawer.Table(0, top, table) + GapMm;
            return view;
        }

        private static ViewDrafting EnsureView(Document document, string name)
        {
            var existing = new FilteredElementCollector(document)
                .OfClass(typeof(ViewDrafting))
                .Cast<ViewDrafting>()
                .FirstOrDefault(v => v.Name == name);
            // A reused view keeps its current scale; Drawer then lays out at that scale.
            if (existing != null)
            {
                // Kesin yeniden üretim: eski çizgi ve yazılar silinir, görünüm baştan çizilir.
                var drawn = Drawn(document, existing.Id);
                // Only text notes and curve elements are removed; any other elements in the view
                // stay.
                if (drawn.Count > 0)
                    document.Delete(drawn);
                // If the deletion also removed the view, it is looked up again by name. First
                // throws when no view with that name remains.
                if (!existing.IsValidObject)
                {
                    // Silme görünümü de götürdüyse aynı adlı görünüm yeniden aranır.
                    return new FilteredElementCollector(document)
                        .OfClass(typeof(ViewDrafting))
                        .Cast<ViewDrafting>()
                        .First(v => v.Name == name);
                }
                return existing;
            }

            // First throws when the document has no drafting view family type.
            var type = new FilteredElementCollector(document)
                .OfClass(typeof(ViewFamilyType))
                .Cast<ViewFamilyType>()
                .First(t => t.ViewFamily == ViewFamily.Drafting);
            var view = ViewDrafting.Create(document, type.Id);
            view.Name = name;
            view.Scale = Scale;
            return view;
        }

        /// <summary>Çizim görünümü elemanları — metinler ve çizgiler.</summary>
        private static System.Collections.Generic.List<ElementId> Drawn(Document document, ElementId viewId)
        {
            // The collectors are scoped to the view, so only elements found in that view are
            // deleted.
            var texts = new FilteredElementCollector(document, viewId)
                .OfClass(typeof(TextNote)).ToElementIds();
            var curves = new FilteredElementCollector(document, viewId)
                .OfClass(typeof(CurveElement)).ToElementIds();
            var all = new System.Collections.Generic.List<ElementId>(texts.Count + curves.Count);
            all.AddRange(texts);
            all.AddRange(curves);
            return all;
        }

        /// <summary>Kâğıt mm ölçüleriyle Revit çizgi ve metinleri üretir.</summary>
        private sealed class Drawer
        {
            private readonly Document _document;
            private readonly ViewDrafting _view;
            private readonly ElementId _textType;
            private readonly int _scale;

            public Drawer(Document document, ViewDrafting view)
            {
                _document = document;
                _view = view;
                var defaultTextTypeId = _document.GetDefaultElementTypeId(ElementTypeGroup.TextNoteType);
                // Falls back to the first text note type in the document when no usable default
                // type id is returned.
                _textType = defaultTextTypeId != null && defaultTextTypeId != ElementId.InvalidElementId
                    ? defaultTextTypeId
                    : new FilteredElementCollector(_document).OfClass(typeof(TextNoteType)).FirstElementId();
                // The scale is captured once, so every coordinate conversion in this Drawer uses
                // the same factor.
                _scale = _view.Scale > 0 ? _view.Scale : Scale;
            }

            /// <summary>Kâğıt mm → model feet; ölçek büyüyünce çizim aynı kâğıda yayılır.</summary>
            private double Feet(double paperMm) { return UnitConversion.MmToFeet(paperMm * _scale); }

            /// <summary>
            /// y is negated so that a larger paper y lies lower in the view. For example, At(0, 24)
            /// at 1:100 is 2400 mm below the origin.
            /// </summary>
            private XYZ At(double xMm, double yMm) { return new XYZ(Feet(xMm), -Feet(yMm), 0); }

            /// <summary>Kutu: başlık + satırlar. Döner: Y sonu.</summary>
            public double Box(double x, double y, CalculationBox box)
            {
                // 150 − 2 × 2 = 146 mm of text width per box line.
                var usable = BoxWidthMm - PaddingMm * 2;
                var rows = box.Lines.Select(line => Rows(line, usable)).ToList();
                // For three one-row lines: 7 + 3 × 5 + 2 = 24 mm. A 200-character line takes
                // ceil(200 × 1.55 / 146) = 3 rows, or 15 mm.
                var height = TitleRowMm + rows.Sum() * LineRowMm + PaddingMm;
                Rectangle(x, y, BoxWidthMm, height);
                Line(x, y + TitleRowMm, x + BoxWidthMm, y + TitleRowMm);
                Text(x + BoxWidthMm / 2, y + 1, box.Title, TextNoteOptionsCenter());
                // Lines start 1 mm below the title separator, and each one advances by its
                // estimated row count, whether or not the text actually wraps that way.
                var rowY = y + TitleRowMm + 1;
                for (var i = 0; i < box.Lines.Count; i++)
                {
                    Text(x + PaddingMm, rowY, box.Lines[i], TextNoteOptionsLeft(), wrapWidthMm: usable);
                    rowY += rows[i] * LineRowMm;
                }
                return y + height;
            }

            private static int Rows(string line, double widthMm)
            {
                // Max keeps an empty line at one row, so blank lines still reserve space.
                return System.Math.Max(1, (int)System.Math.Ceiling(line.Length * CharWidthMm / widthMm));
            }

            /// <summary>Tablo: başlık, üst bilgi, satırlar ve varsa alt satır. Döner: Y sonu.</summary>
            public double Table(double x, double y, CalculationTable table)
            {
                var columns = table.Headers.Count;
                // For four headers: 45 + 3 × 28 = 129 mm wide. With three rows and no footer: 1 +
                // 3 = 4 rows, so the table is 7 + 4 × 5 = 27 mm tall.
                var width = FirstColumnMm + (columns - 1) * ColumnMm;
                var rowCount = 1 + table.Rows.Count + (table.Footer != null ? 1 : 0);
                var height = TitleRowMm + rowCount * LineRowMm;
                Rectangle(x, y, width, height);
                Text(x + width / 2, y + 1, table.Title, TextNoteOptionsCenter());
                var headerY = y + TitleRowMm;
                Line(x, headerY, x + width, headerY);
                // The column edges are x, x+45, x+73 and so on. Entry i+1 is the right edge of
                // column i, which is why the array holds one more edge than there are columns.
                var boundaries = new double[columns + 1];
                boundaries[0] = x;
                for (var i = 1; i <= columns; i++)
                    boundaries[i] = boundaries[i - 1] + (i == 1 ? FirstColumnMm : ColumnMm);

                // Sütun çizgileri başlık çizgisinden tablonun altına iner.
                for (var i = 1; i < columns; i++)
                    Line(boundaries[i], headerY, boundaries[i], y + height);

                // The header, body rows and footer share one loop. Cells beyond the header count
                // are dropped, and shorter rows leave the remaining cells empty.
                var rowCells = new List<System.Collections.Generic.IReadOnlyList<string>> { table.Headers };
                rowCells.AddRange(table.Rows);
                if (table.Footer != null) rowCells.Add(table.Footer);
                var top = headerY;
                for (var r = 0; r < rowCells.Count; r++)
                {
                    // Row 0 needs no separator because the header line was already drawn at
                    // headerY.
                    if (r > 0)
                        Line(x, top, x + width, top);
                    for (var c = 0; c < columns && c < rowCells[r].Count; c++)
                        Text((boundaries[c] + boundaries[c + 1]) / 2, top + 1, rowCells[r][c],
                            TextNoteOptionsCenter());
                    top += LineRowMm;
                }
                return y + height;
            }

            private void Rectangle(double x, double y, double width, double height)
            {
                // Draws the four edges in order, each ending where the next starts.
                Line(x, y, x + width, y);
                Line(x + width, y, x + width, y + height);
                Line(x + width, y + height, x, y + height);
                Line(x, y + height, x, y);
            }

            private void Line(double x1, double y1, double x2, double y2)
            {
                var start = At(x1, y1);
                var end = At(x2, y2);
                // Segments shorter than 1e-6 ft, such as rectangle edges of zero width or height,
                // are skipped instead of being passed to NewDetailCurve.
                if (start.DistanceTo(end) < 1e-6) return;
                _document.Create.NewDetailCurve(_view, Autodesk.Revit.DB.Line.CreateBound(start, end));
            }

            /// <summary>Metin yazar; wrapWidthMm verilirse not o genişliğe daraltılır.</summary>
            private void Text(double xMm, double yMm, string text, TextNoteOptions options, double? wrapWidthMm = null)
            {
                // Blank text creates no note, although Box still reserves a row for it.
                if (string.IsNullOrWhiteSpace(text)) return;
                var point = At(xMm, yMm);
                var note = TextNote.Create(_document, _view.Id, point, text, options);
                // Only box lines pass a wrap width; titles and table cells keep their natural
                // width.
                if (!wrapWidthMm.HasValue) return;
                try { Wrap(note, wrapWidthMm.Value, options.TypeId); }
                catch (ApplicationException) { /* daraltılamayan metin doğal boyutuyla kalır */ }
            }

            private void Wrap(TextNote note, double widthMm, ElementId typeId)
            {
                var width = note.Width;
                // target is the paper width without the scale, and ceiling is the same width
                // multiplied by the view scale. At 146 mm and 1:100, that gives about 0.479 ft and
                // 47.9 ft.
                var target = UnitConversion.MmToFeet(widthMm);   // kâğıt mm → feet, ölçeksiz
                var ceiling = Feet(widthMm);
                // When the note is more than ten times target, the scaled ceiling is requested
                // instead. If the note is already no wider than the request, it is left unchanged.
                var requested = width > target * 10 ? ceiling : target;
                if (requested >= width)
                    return;
                var minimum = TextElement.GetMinimumAllowedWidth(_document, typeId);
                var maximum = TextElement.GetMaximumAllowedWidth(_document, typeId);
                // The request is passed to Clamp together with the text type's minimum and maximum
                // allowed widths before it is assigned.
                note.Width = System.GalveTecNet48StaticExtensions.Clamp(requested, minimum, maximum);
            }

            /// <summary>
            /// Each call builds a new options object. With top alignment, the given y is the text's
            /// top edge, which is why callers add 1 mm to row tops.
            /// </summary>
            private TextNoteOptions TextNoteOptionsCenter()
            {
                return new TextNoteOptions
                {
                    TypeId = _textType,
                    HorizontalAlignment = HorizontalTextAlignment.Center,
                    VerticalAlignment = VerticalTextAlignment.Top
                };
            }

            /// <summary>
            /// Left-aligned counterpart used for box lines, so that the text starts at the 2 mm
            /// padding.
            /// </summary>
            private TextNoteOptions TextNoteOptionsLeft()
            {
                return new TextNoteOptions
                {
                    TypeId = _textType,
                    HorizontalAlignment = HorizontalTextAlignment.Left,
                    VerticalAlignment = VerticalTextAlignment.Top
                };
            }
        }
    }
}
