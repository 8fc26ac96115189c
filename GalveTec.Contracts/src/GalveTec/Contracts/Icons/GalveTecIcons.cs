/*
 * Holds a catalogue of vector glyphs, each an IconDefinition pairing an accent with an ordered
 * list of circles, rectangles, lines and SVG-style path strings on the 32-unit canvas, and hands
 * them out by string key. Two ordinal, case-sensitive dictionaries store them. Architecture is
 * filled by its field initializer, and Elements, whose keys all start with "element-", is filled
 * by the static constructor after that initializer has run. Find tries Architecture first, then
 * Elements; Keys joins both key sets into a new snapshot; IsElementIcon judges a key by its prefix
 * alone. The using directive supplies IReadOnlyCollection and the GetValueOrDefault extension that
 * Find calls.
 */
using System.Collections.Generic;

namespace GalveTec.Contracts.Icons
{
    /// <summary>
    /// Built-in icon vocabulary. Every command, analysis risk and launcher
    /// HUD key maps onto one drawn glyph, and the element-* keys onto the
    /// QuickPick category symbols.
    /// </summary>
    public static class GalveTecIcons
    {
        /// <summary>The shared canvas size: every glyph is drawn on this grid.</summary>
        public const double Canvas = 32;

        /// <summary>
        /// Every Architecture glyph under its stable key (command names,
        /// analysis risk keys, the launcher HUD).
        /// </summary>
        internal static readonly System.Collections.Generic.IReadOnlyDictionary<string, IconDefinition> Architecture =
            new System.Collections.Generic.Dictionary<string, IconDefinition>(System.StringComparer.Ordinal)
            {
                ["about"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconCircle(16, 16, 13.5) { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(14.4, 14.0, 3.2, 10.0) { Radius = 1.6, Hole = true },
                    new IconCircle(16, 9.6, 2.0) { Hole = true },
                ]),

                ["auto_dimension"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconRect(3, 4, 2.8, 16) { Radius = 1.4, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(26.2, 4, 2.8, 16) { Radius = 1.4, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(6, 9.6, 20, 2.6) { Radius = 1.3, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("m10 6.4-4.6 4.5L10 15.4z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("m22 6.4 4.6 4.5L22 15.4z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("M3 22h26v7H3z") { Fill = IconTone.Accent, StrokeWidth = 0, Opacity = 0.22 },
                    new IconRect(3, 22, 26, 2.4) { Radius = 1.2, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(7, 24.4, 2, 4.6) { Hole = true },
                    new IconRect(13, 24.4, 2, 4.6) { Hole = true },
                    new IconRect(19, 24.4, 2, 4.6) { Hole = true },
                    new IconRect(25, 24.4, 2, 4.6) { Hole = true },
                ]),

                ["auto_sheet"] = new IconDefinition(IconAccent.Purple,
                [
                    new IconPath("M13 2h8.5L29 9.5V24a2 2 0 0 1-2 2H13a2 2 0 0 1-2-2V4a2 2 0 0 1 2-2z") { Fill = IconTone.Muted, StrokeWidth = 0 },
                    new IconPath("M5 6h8.5L21 13.5V28a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2V8a2 2 0 0 1 2-2z") { Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconPath("M13.5 6 21 13.5h-5.5a2 2 0 0 1-2-2z") { Hole = true },
                    new IconRect(6.5, 17.0, 9.0, 1.9) { Radius = 0.95, Hole = true },
                    new IconRect(6.5, 21.0, 11.0, 1.9) { Radius = 0.95, Hole = true },
                    new IconRect(6.5, 25.0, 7.0, 1.9) { Radius = 0.95, Hole = true },
                ]),

                ["axis"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconCircle(16, 16, 8.5) { Tone = IconTone.Body, StrokeWidth = 2.6 },
                    new IconPath("M16 2v6M16 24v6M2 16h6M24 16h6") { Tone = IconTone.Accent, StrokeWidth = 2.6 },
                ]),

                ["axis_level_manager"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconRect(9, 2, 3.4, 28) { Radius = 1.2, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(19.6, 2, 3.4, 28) { Radius = 1.2, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(2, 9, 28, 3.4) { Radius = 1.2, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(2, 19.6, 28, 3.4) { Radius = 1.2, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(13.6, 13.6, 5, 5) { Radius = 1, Fill = IconTone.Body, StrokeWidth = 0 },
                ]),

                ["batch_export"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconPath("M7 11h18a4 4 0 0 1 4 4v8a2 2 0 0 1-2 2h-3v-6H8v6H5a2 2 0 0 1-2-2v-8a4 4 0 0 1 4-4z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("M9 2h14v8H9z") { Fill = IconTone.Muted, StrokeWidth = 0 },
                    new IconPath("M9 21h14v9H9z") { Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconRect(11.5, 23.5, 9.0, 1.8) { Radius = 0.9, Hole = true },
                    new IconRect(11.5, 26.8, 6.0, 1.8) { Radius = 0.9, Hole = true },
                    new IconCircle(25, 15.5, 1.5) { Hole = true },
                ]),

                ["column_numbering"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconRect(4, 4, 9.5, 24) { Radius = 1.5, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(6.6, 8, 4.3, 2.2) { Radius = 1.1, Hole = true },
                    new IconRect(6.6, 21.8, 4.3, 2.2) { Radius = 1.1, Hole = true },
                    new IconRect(17.5, 6.2, 11, 3.4) { Radius = 1.7, Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconRect(17.5, 14.3, 11, 3.4) { Radius = 1.7, Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconRect(17.5, 22.4, 11, 3.4) { Radius = 1.7, Fill = IconTone.Body, StrokeWidth = 0 },
                ]),

                ["column_types"] = new IconDefinition(IconAccent.DeepBlue,
                [
                    new IconRect(4, 3, 24, 5) { Radius = 1, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(10, 8, 12, 16) { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(4, 24, 24, 5) { Radius = 1, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(10, 12.4, 12, 1.8) { Hole = true },
                    new IconRect(10, 17.8, 12, 1.8) { Hole = true },
                ]),

                ["condominium"] = new IconDefinition(IconAccent.Purple,
                [
                    new IconRect(3, 5, 26, 22) { Radius = 2.5, Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconRect(6, 9, 20, 2.2) { Radius = 1, Hole = true },
                    new IconRect(6, 14.5, 20, 2.2) { Radius = 1, Hole = true },
                    new IconRect(6, 20, 20, 2.2) { Radius = 1, Hole = true },
                    new IconRect(14.9, 9, 2.2, 13.2) { Hole = true },
                ]),

                ["cover_legend"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconRect(3, 4, 26, 24) { Radius = 2.5, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(6.5, 7.5, 19, 9) { Radius = 1, Hole = true },
                    new IconRect(6.5, 19, 8, 5.5) { Radius = 1, Hole = true },
                    new IconRect(17, 19, 8.5, 2) { Radius = 1, Hole = true },
                    new IconRect(17, 22.5, 8.5, 2) { Radius = 1, Hole = true },
                ]),

                ["detail"] = new IconDefinition(IconAccent.Purple,
                [
                    new IconPath("M8 3h10.5L26 10.5V28a2 2 0 0 1-2 2H8a2 2 0 0 1-2-2V5a2 2 0 0 1 2-2z") { Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconPath("M18.5 3 26 10.5h-5.5a2 2 0 0 1-2-2z") { Hole = true },
                    new IconRect(10, 14, 10, 1.9) { Radius = 0.95, Hole = true },
                    new IconRect(10, 18.5, 12, 1.9) { Radius = 0.95, Hole = true },
                    new IconRect(10, 23, 8, 1.9) { Radius = 0.95, Hole = true },
                ]),

                ["dimension_interior"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconRect(3, 4, 26, 24) { Radius = 2.5, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(6.5, 7.5, 19, 17) { Radius = 1.4, Hole = true },
                    new IconRect(10, 14.7, 12, 2.6) { Radius = 1.3, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("m12.4 11.6-4.4 4.4 4.4 4.4z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("m19.6 11.6 4.4 4.4-4.4 4.4z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                ]),

                ["door_window_quantity"] = new IconDefinition(IconAccent.Purple,
                [
                    new IconPath("M7 3h14a2 2 0 0 1 2 2v24H7z") { Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconPath("M23 29V8l5 4v17z") { Hole = true, Opacity = 0 },
                    new IconCircle(19, 17, 1.8) { Hole = true },
                    new IconRect(23, 9, 3, 20) { Radius = 1, Fill = IconTone.Muted, StrokeWidth = 0 },
                ]),

                ["elevations"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconRect(3, 7, 26, 2.6) { Radius = 1.3, Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconRect(3, 15, 26, 2.6) { Radius = 1.3, Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconRect(3, 23, 26, 2.6) { Radius = 1.3, Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconRect(8, 4, 4, 8.6) { Radius = 1.6, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(19, 12, 4, 8.6) { Radius = 1.6, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(12, 20, 4, 8.6) { Radius = 1.6, Fill = IconTone.Accent, StrokeWidth = 0 },
                ]),

                ["export_dwg"] = new IconDefinition(IconAccent.Blue,
                [
                    new IconPath("M8 3h10.5L26 10.5V28a2 2 0 0 1-2 2H8a2 2 0 0 1-2-2V5a2 2 0 0 1 2-2z") { Tone = IconTone.Accent, StrokeWidth = 2.4 },
                    new IconPath("M18.5 3.5v7h7") { Tone = IconTone.Accent, StrokeWidth = 2.4 },
                    new IconPath("M10 22.5 14 17l3.5 4.5L20 19l3 3.5") { Tone = IconTone.Accent, StrokeWidth = 2.2 },
                ]),

                ["export_ifc"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconPath("M16 2.5 29 9.2v13.6L16 29.5 3 22.8V9.2z") { Fill = IconTone.Accent, StrokeWidth = 0, Opacity = 0.3 },
                    new IconPath("M16 2.5 29 9.2v13.6L16 29.5 3 22.8V9.2z") { Tone = IconTone.Accent, StrokeWidth = 2.6 },
                    new IconPath("m3 9.2 13 6.7 13-6.7M16 15.9v13.6") { Tone = IconTone.Accent, StrokeWidth = 2.6 },
                ]),

                ["export_pdf"] = new IconDefinition(IconAccent.Red,
                [
                    new IconPath("M8 3h10.5L26 10.5V28a2 2 0 0 1-2 2H8a2 2 0 0 1-2-2V5a2 2 0 0 1 2-2z") { Tone = IconTone.Accent, StrokeWidth = 2.4 },
                    new IconPath("M18.5 3.5v7h7") { Tone = IconTone.Accent, StrokeWidth = 2.4 },
                    new IconRect(10, 17, 12, 7) { Radius = 1.5, Fill = IconTone.Accent, StrokeWidth = 0 },
                ]),

                ["far_emsal"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconRect(3.5, 18, 6.5, 11) { Radius = 1.4, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(12.7, 11, 6.5, 18) { Radius = 1.4, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(22, 4, 6.5, 25) { Radius = 1.4, Fill = IconTone.Accent, StrokeWidth = 0 },
                ]),

                ["find_missing"] = new IconDefinition(IconAccent.Orange,
                [
                    new IconPath("M13.6 3.6 1.5 25.2A2.8 2.8 0 0 0 3.9 29.4h24.2a2.8 2.8 0 0 0 2.4-4.2L18.4 3.6a2.8 2.8 0 0 0-4.8 0z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(14.6, 11.5, 2.8, 8.5) { Radius = 1.4, Hole = true },
                    new IconCircle(16, 24, 1.8) { Hole = true },
                ]),

                ["grid_dimensions"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconRect(5, 3, 2.6, 14) { Radius = 1.3, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(14.7, 3, 2.6, 14) { Radius = 1.3, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(24.4, 3, 2.6, 14) { Radius = 1.3, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(4, 22, 24, 2.6) { Radius = 1.3, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("m9.6 18.4-5.6 4.9 5.6 4.9z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("m22.4 18.4 5.6 4.9-5.6 4.9z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                ]),

                ["interface"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconRect(3, 7, 26, 2.8) { Radius = 1.4, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(3, 15, 26, 2.8) { Radius = 1.4, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(3, 23, 26, 2.8) { Radius = 1.4, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(8, 4, 4.5, 8.8) { Radius = 1.8, Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconRect(20, 12, 4.5, 8.8) { Radius = 1.8, Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconRect(12, 20, 4.5, 8.8) { Radius = 1.8, Fill = IconTone.Body, StrokeWidth = 0 },
                ]),

                ["levels"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconPath("M16 3 30 10.5 16 18 2 10.5z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("m2 16 14 7.5L30 16l-3.5-1.9L16 19.6 5.5 14.1z") { Fill = IconTone.Accent, StrokeWidth = 0, Opacity = 0.8 },
                    new IconPath("m2 22.5 14 7.5 14-7.5-3.5-1.9L16 26.1 5.5 20.6z") { Fill = IconTone.Accent, StrokeWidth = 0, Opacity = 0.6 },
                ]),

                ["library"] = new IconDefinition(IconAccent.DeepBlue,
                [
                    new IconPath("M16 7.5C13.2 5.2 9.2 4 4.5 4H2.5v21.5h2c4.7 0 8.7 1.2 11.5 3.5z") { Fill = IconTone.Accent, StrokeWidth = 0, Opacity = 0.22 },
                    new IconPath("M16 7.5C18.8 5.2 22.8 4 27.5 4h2v21.5h-2c-4.7 0-8.7 1.2-11.5 3.5z") { Fill = IconTone.Accent, StrokeWidth = 0, Opacity = 0.22 },
                    new IconPath("M16 7.5C13.2 5.2 9.2 4 4.5 4H2.5v21.5h2c4.7 0 8.7 1.2 11.5 3.5") { Tone = IconTone.Accent, StrokeWidth = 2.6 },
                    new IconPath("M16 7.5C18.8 5.2 22.8 4 27.5 4h2v21.5h-2c-4.7 0-8.7 1.2-11.5 3.5") { Tone = IconTone.Accent, StrokeWidth = 2.6 },
                    new IconPath("M16 7.5V29") { Tone = IconTone.Accent, StrokeWidth = 2.6 },
                    new IconPath("M6 10h5.5M6 15h5.5M20.5 10H26M20.5 15H26") { Tone = IconTone.Accent, StrokeWidth = 1.8, Opacity = 0.85 },
                ]),

                ["license"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconCircle(10.5, 10.5, 8.0) { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconCircle(10.5, 10.5, 3.2) { Hole = true },
                    new IconPath("m15.5 9.5 13 13-3 3-2.5-2.5-2.2 2.2-2.6-2.6 2.2-2.2-2.5-2.5-2.4 2.4-2.6-2.6z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                ]),

                ["mark"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconRect(3, 6, 26, 20) { Radius = 2.5, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(6.5, 10, 9, 2.4) { Radius = 1.2, Hole = true },
                    new IconRect(6.5, 15, 6, 2.4) { Radius = 1.2, Hole = true },
                    new IconRect(6.5, 20, 11, 2.4) { Radius = 1.2, Hole = true },
                    new IconCircle(24, 20, 4.0) { Fill = IconTone.Body, StrokeWidth = 0 },
                ]),

                ["material_quantity"] = new IconDefinition(IconAccent.Purple,
                [
                    new IconPath("M16 3 30 10.5 16 18 2 10.5z") { Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconPath("m2 16 14 7.5L30 16l-3.5-1.9L16 19.6 5.5 14.1z") { Fill = IconTone.Body, StrokeWidth = 0, Opacity = 0.8 },
                    new IconPath("m2 22.5 14 7.5 14-7.5-3.5-1.9L16 26.1 5.5 20.6z") { Fill = IconTone.Body, StrokeWidth = 0, Opacity = 0.6 },
                ]),

                ["materials"] = new IconDefinition(IconAccent.DeepBlue,
                [
                    new IconRect(4, 4, 24, 24) { Radius = 2, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("M18 4h3.2L4 21.2V18z") { Hole = true },
                    new IconPath("M28 4v3.2L7.2 28H4z") { Hole = true },
                    new IconPath("M28 14v3.2L17.2 28H14z") { Hole = true },
                ]),

                ["model_check"] = new IconDefinition(IconAccent.Purple,
                [
                    new IconCircle(5, 8, 2.6) { Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconCircle(5, 16, 2.6) { Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconCircle(5, 24, 2.6) { Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconRect(11, 6.6, 18, 2.8) { Radius = 1.4, Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconRect(11, 14.6, 18, 2.8) { Radius = 1.4, Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconRect(11, 22.6, 18, 2.8) { Radius = 1.4, Fill = IconTone.Body, StrokeWidth = 0 },
                ]),

                ["office_profile"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconRect(5, 4, 22, 25) { Radius = 2.2, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(8.6, 8.2, 5.2, 4.2) { Radius = 0.9, Hole = true },
                    new IconRect(18.2, 8.2, 5.2, 4.2) { Radius = 0.9, Hole = true },
                    new IconRect(8.6, 14.6, 5.2, 4.2) { Radius = 0.9, Hole = true },
                    new IconRect(18.2, 14.6, 5.2, 4.2) { Radius = 0.9, Hole = true },
                    new IconRect(12.9, 21.4, 6.2, 7.6) { Radius = 1.0, Hole = true },
                ]),

                ["parcel_info"] = new IconDefinition(IconAccent.Amber,
                [
                    new IconPath("M4 27.5 12 23l8 3 8-4.5V29H4z") { Fill = IconTone.Muted, StrokeWidth = 0 },
                    new IconPath("M16 2a8.5 8.5 0 0 0-8.5 8.5C7.5 17 16 26 16 26s8.5-9 8.5-15.5A8.5 8.5 0 0 0 16 2z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconCircle(16, 10.5, 3.2) { Hole = true },
                ]),

                ["parking"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconPath("M4 16.5 7 9a3 3 0 0 1 2.8-2h12.4A3 3 0 0 1 25 9l3 7.5V25a1.5 1.5 0 0 1-1.5 1.5h-2A1.5 1.5 0 0 1 23 25v-1.5H9V25a1.5 1.5 0 0 1-1.5 1.5h-2A1.5 1.5 0 0 1 4 25z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("m8.6 15 1.8-5h11.2l1.8 5z") { Hole = true },
                    new IconCircle(9, 19.5, 1.9) { Hole = true },
                    new IconCircle(23, 19.5, 1.9) { Hole = true },
                ]),

                ["percent_30"] = new IconDefinition(IconAccent.Blue,
                [
                    new IconPath("M27 3.2 8.6 29.4a2.2 2.2 0 0 1-3.6-2.6L23.4 .6A2.2 2.2 0 0 1 27 3.2z") { Fill = IconTone.Accent, StrokeWidth = 0, Opacity = 0.95 },
                    new IconCircle(9, 9, 6.2) { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconCircle(9, 9, 2.6) { Hole = true },
                    new IconCircle(23, 23, 6.2) { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconCircle(23, 23, 2.6) { Hole = true },
                ]),

                ["permit_documents"] = new IconDefinition(IconAccent.Amber,
                [
                    new IconRect(5, 3.6, 22, 26) { Radius = 2.6, Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconRect(10.6, 1.4, 10.8, 5.6) { Radius = 1.6, Fill = IconTone.Muted, StrokeWidth = 0 },
                    new IconPath("M10.8 18.2 15 22.4 23.6 13.2") { Tone = IconTone.Accent, StrokeWidth = 2.6 },
                ]),

                ["project_calculations"] = new IconDefinition(IconAccent.Green,
                [
                    new IconRect(5, 2, 22, 28) { Radius = 3, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(8.5, 5.5, 15, 5.5) { Radius = 1.2, Hole = true },
                    new IconRect(8.5, 14, 4, 4) { Radius = 1, Hole = true },
                    new IconRect(14, 14, 4, 4) { Radius = 1, Hole = true },
                    new IconRect(19.5, 14, 4, 4) { Radius = 1, Hole = true },
                    new IconRect(8.5, 19.8, 4, 4) { Radius = 1, Hole = true },
                    new IconRect(14, 19.8, 4, 4) { Radius = 1, Hole = true },
                    new IconRect(19.5, 19.8, 4, 4) { Radius = 1, Hole = true },
                    new IconRect(8.5, 25.6, 9.5, 3) { Radius = 1, Hole = true },
                    new IconRect(19.5, 25.6, 4, 3) { Radius = 1, Hole = true },
                ]),

                ["project_check"] = new IconDefinition(IconAccent.Teal,
                [
                    new IconPath("M16 1.5 29 6.4v9.2c0 7.9-5.2 13.3-13 15.9C8.2 28.9 3 23.5 3 15.6V6.4z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("M16 4.6v23.2c-5.9-2.3-9.9-6.7-9.9-12.7V8z") { Fill = IconTone.Body, StrokeWidth = 0, Opacity = 0.55 },
                    new IconPath("M16 4.6 25.9 8v7.1c0 6-4 10.4-9.9 12.7z") { Hole = true, Opacity = 0.25 },
                ]),

                ["project_info"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconPath("M8 3h10.5L26 10.5V28a2 2 0 0 1-2 2H8a2 2 0 0 1-2-2V5a2 2 0 0 1 2-2z") { Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconPath("M18.5 3 26 10.5h-5.5a2 2 0 0 1-2-2z") { Hole = true },
                    new IconRect(10, 14, 10, 1.9) { Radius = 0.95, Hole = true },
                    new IconRect(10, 18.5, 7, 1.9) { Radius = 0.95, Hole = true },
                    new IconRect(10, 23, 5, 1.9) { Radius = 0.95, Hole = true },
                    new IconCircle(22.5, 22.5, 9.5) { Hole = true },
                    new IconCircle(22.5, 22.5, 7.6) { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(21.2, 21.3, 2.6, 6.2) { Radius = 1.3, Hole = true },
                    new IconCircle(22.5, 18.3, 1.55) { Hole = true },
                ]),

                ["project_scan"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconRect(5, 4, 22, 26) { Radius = 2.5, Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconRect(11, 1.5, 10, 6) { Radius = 2, Hole = true },
                    new IconPath("m10.5 18.5 3.6 3.6 8-8.6") { Tone = IconTone.Accent, StrokeWidth = 3.2 },
                ]),

                ["project_standards"] = new IconDefinition(IconAccent.Violet,
                [
                    new IconCircle(16, 16, 9) { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("M15.2 1.6 L16.8 1.6 A1.8 1.8 0 0 1 18.6 3.4 L18.6 6.8 A1.8 1.8 0 0 1 16.8 8.6 L15.2 8.6 A1.8 1.8 0 0 1 13.4 6.8 L13.4 3.4 A1.8 1.8 0 0 1 15.2 1.6Z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("M25.62 5.25 L26.75 6.38 A1.8 1.8 0 0 1 26.75 8.93 L24.34 11.33 A1.8 1.8 0 0 1 21.8 11.33 L20.67 10.2 A1.8 1.8 0 0 1 20.67 7.66 L23.07 5.25 A1.8 1.8 0 0 1 25.62 5.25Z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("M30.4 15.2 L30.4 16.8 A1.8 1.8 0 0 1 28.6 18.6 L25.2 18.6 A1.8 1.8 0 0 1 23.4 16.8 L23.4 15.2 A1.8 1.8 0 0 1 25.2 13.4 L28.6 13.4 A1.8 1.8 0 0 1 30.4 15.2Z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("M26.75 25.62 L25.62 26.75 A1.8 1.8 0 0 1 23.07 26.75 L20.67 24.34 A1.8 1.8 0 0 1 20.67 21.8 L21.8 20.67 A1.8 1.8 0 0 1 24.34 20.67 L26.75 23.07 A1.8 1.8 0 0 1 26.75 25.62Z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("M16.8 30.4 L15.2 30.4 A1.8 1.8 0 0 1 13.4 28.6 L13.4 25.2 A1.8 1.8 0 0 1 15.2 23.4 L16.8 23.4 A1.8 1.8 0 0 1 18.6 25.2 L18.6 28.6 A1.8 1.8 0 0 1 16.8 30.4Z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("M6.38 26.75 L5.25 25.62 A1.8 1.8 0 0 1 5.25 23.07 L7.66 20.67 A1.8 1.8 0 0 1 10.2 20.67 L11.33 21.8 A1.8 1.8 0 0 1 11.33 24.34 L8.93 26.75 A1.8 1.8 0 0 1 6.38 26.75Z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("M1.6 16.8 L1.6 15.2 A1.8 1.8 0 0 1 3.4 13.4 L6.8 13.4 A1.8 1.8 0 0 1 8.6 15.2 L8.6 16.8 A1.8 1.8 0 0 1 6.8 18.6 L3.4 18.6 A1.8 1.8 0 0 1 1.6 16.8Z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("M5.25 6.38 L6.38 5.25 A1.8 1.8 0 0 1 8.93 5.25 L11.33 7.66 A1.8 1.8 0 0 1 11.33 10.2 L10.2 11.33 A1.8 1.8 0 0 1 7.66 11.33 L5.25 8.93 A1.8 1.8 0 0 1 5.25 6.38Z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconCircle(16, 16, 4.2) { Hole = true },
                ]),

                ["properties"] = new IconDefinition(IconAccent.Yellow,
                [
                    new IconRect(3, 5, 26, 22) { Radius = 2.5, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(6, 9.2, 7, 2.4) { Radius = 1.2, Hole = true },
                    new IconRect(6, 14.8, 7, 2.4) { Radius = 1.2, Hole = true },
                    new IconRect(6, 20.4, 7, 2.4) { Radius = 1.2, Hole = true },
                    new IconRect(17.5, 9.2, 8.5, 2.4) { Radius = 1.2, Hole = true },
                    new IconRect(17.5, 14.8, 8.5, 2.4) { Radius = 1.2, Hole = true },
                    new IconRect(17.5, 20.4, 8.5, 2.4) { Radius = 1.2, Hole = true },
                    new IconRect(14.7, 8, 1.6, 16) { Radius = 0.8, Hole = true },
                ]),

                ["quantity_schedule"] = new IconDefinition(IconAccent.Purple,
                [
                    new IconRect(3, 5, 26, 22) { Radius = 2.5, Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconRect(6, 9.5, 20, 2.2) { Radius = 1, Hole = true },
                    new IconRect(6, 15, 20, 2.2) { Radius = 1, Hole = true },
                    new IconRect(6, 20.5, 20, 2.2) { Radius = 1, Hole = true },
                    new IconRect(12.4, 9.5, 2.2, 13.2) { Hole = true },
                    new IconRect(19.4, 9.5, 2.2, 13.2) { Hole = true },
                ]),

                ["quantity_takeoff"] = new IconDefinition(IconAccent.Amber,
                [
                    new IconCircle(5.5, 8, 3.6) { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconCircle(5.5, 16, 3.6) { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconCircle(5.5, 24, 3.6) { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(12, 6.4, 17, 3.2) { Radius = 1.6, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(12, 14.4, 17, 3.2) { Radius = 1.6, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(12, 22.4, 17, 3.2) { Radius = 1.6, Fill = IconTone.Accent, StrokeWidth = 0 },
                ]),

                ["regulation_check"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconPath("M8 3h10.5L26 10.5V28a2 2 0 0 1-2 2H8a2 2 0 0 1-2-2V5a2 2 0 0 1 2-2z") { Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconPath("M18.5 3 26 10.5h-5.5a2 2 0 0 1-2-2z") { Hole = true },
                    new IconRect(10, 14, 10, 1.9) { Radius = 0.95, Hole = true },
                    new IconRect(10, 18.5, 12, 1.9) { Radius = 0.95, Hole = true },
                    new IconRect(10, 23, 8, 1.9) { Radius = 0.95, Hole = true },
                    new IconCircle(23, 23.5, 7.5) { Hole = true },
                    new IconPath("m19.6 23.8 2.7 2.7 4.8-6") { Tone = IconTone.Accent, StrokeWidth = 2.8 },
                ]),

                ["report"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconRect(3.5, 16, 6.5, 13) { Radius = 1.4, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(12.7, 9, 6.5, 20) { Radius = 1.4, Fill = IconTone.Accent, StrokeWidth = 0, Opacity = 0.75 },
                    new IconRect(22, 3, 6.5, 26) { Radius = 1.4, Fill = IconTone.Accent2, StrokeWidth = 0 },
                ])
                {
                    // This object initializer runs after the constructor and sets Accent2, which
                    // goes with the IconTone.Accent2 fill on the report glyph's tallest bar. The
                    // two shorter bars use IconTone.Accent, and the middle one is drawn at 0.75
                    // opacity. The three bars share a baseline: 16 + 13, 9 + 20 and 3 + 26 all
                    // reach 29. Changing one bar's height therefore means moving its top
                    // coordinate by the same amount in the other direction to keep the bottoms
                    // level.
                    Accent2 = IconAccent.Amber,
                },

                ["room_create"] = new IconDefinition(IconAccent.Amber,
                [
                    new IconPath("M12.6 3h6.8v9.6H29v6.8h-9.6V29h-6.8v-9.6H3v-6.8h9.6z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                ]),

                ["room_finishes"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconPath("M16 3 30 10.5 16 18 2 10.5z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("m2 16 14 7.5L30 16l-3.5-1.9L16 19.6 5.5 14.1z") { Fill = IconTone.Accent, StrokeWidth = 0, Opacity = 0.8 },
                    new IconPath("m2 22.5 14 7.5 14-7.5-3.5-1.9L16 26.1 5.5 20.6z") { Fill = IconTone.Accent, StrokeWidth = 0, Opacity = 0.6 },
                ]),

                ["room_info"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconPath("M8 3h10.5L26 10.5V28a2 2 0 0 1-2 2H8a2 2 0 0 1-2-2V5a2 2 0 0 1 2-2z") { Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconPath("M18.5 3 26 10.5h-5.5a2 2 0 0 1-2-2z") { Hole = true },
                    new IconRect(10, 14, 10, 1.9) { Radius = 0.95, Hole = true },
                    new IconRect(10, 18.5, 12, 1.9) { Radius = 0.95, Hole = true },
                    new IconRect(10, 23, 8, 1.9) { Radius = 0.95, Hole = true },
                    new IconCircle(23, 23.5, 7.5) { Hole = true },
                    new IconCircle(23, 23.5, 5.6) { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(22.1, 22, 1.8, 5) { Radius = 0.9, Hole = true },
                    new IconCircle(23, 20.2, 1.0) { Hole = true },
                ]),

                ["room_number"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconRect(3, 6, 26, 20) { Radius = 2.5, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(6, 9.5, 7.5, 5.5) { Radius = 1.0, Hole = true },
                    new IconRect(16, 9.5, 10, 5.5) { Radius = 1.0, Hole = true },
                    new IconRect(6, 17.5, 10, 5.5) { Radius = 1.0, Hole = true },
                    new IconRect(18.5, 17.5, 7.5, 5.5) { Radius = 1.0, Hole = true },
                ]),

                ["room_quantity"] = new IconDefinition(IconAccent.Purple,
                [
                    new IconRect(3, 3, 7.5, 7.5) { Radius = 1.2, Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconRect(12.2, 3, 7.5, 7.5) { Radius = 1.2, Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconRect(21.5, 3, 7.5, 7.5) { Radius = 1.2, Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconRect(3, 12.2, 7.5, 7.5) { Radius = 1.2, Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconRect(12.2, 12.2, 7.5, 7.5) { Radius = 1.2, Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconRect(21.5, 12.2, 7.5, 7.5) { Radius = 1.2, Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconRect(3, 21.5, 7.5, 7.5) { Radius = 1.2, Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconRect(12.2, 21.5, 7.5, 7.5) { Radius = 1.2, Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconRect(21.5, 21.5, 7.5, 7.5) { Radius = 1.2, Fill = IconTone.Body, StrokeWidth = 0 },
                ]),

                ["room_scan"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconPath("M16 5 30 16.5V28a2 2 0 0 1-2 2H4a2 2 0 0 1-2-2V16.5z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconCircle(16, 17.5, 3) { Hole = true },
                    new IconRect(13, 22, 6, 8) { Radius = 1, Hole = true },
                    new IconPath("M6 2.5 7.1 5.9 10.5 7 7.1 8.1 6 11.5 4.9 8.1 1.5 7 4.9 5.9z") { Fill = IconTone.Body, StrokeWidth = 0 },
                ]),

                ["settings"] = new IconDefinition(IconAccent.Violet,
                [
                    new IconCircle(16, 16, 9) { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("M15.2 1.6 L16.8 1.6 A1.8 1.8 0 0 1 18.6 3.4 L18.6 6.8 A1.8 1.8 0 0 1 16.8 8.6 L15.2 8.6 A1.8 1.8 0 0 1 13.4 6.8 L13.4 3.4 A1.8 1.8 0 0 1 15.2 1.6Z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("M25.62 5.25 L26.75 6.38 A1.8 1.8 0 0 1 26.75 8.93 L24.34 11.33 A1.8 1.8 0 0 1 21.8 11.33 L20.67 10.2 A1.8 1.8 0 0 1 20.67 7.66 L23.07 5.25 A1.8 1.8 0 0 1 25.62 5.25Z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("M30.4 15.2 L30.4 16.8 A1.8 1.8 0 0 1 28.6 18.6 L25.2 18.6 A1.8 1.8 0 0 1 23.4 16.8 L23.4 15.2 A1.8 1.8 0 0 1 25.2 13.4 L28.6 13.4 A1.8 1.8 0 0 1 30.4 15.2Z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("M26.75 25.62 L25.62 26.75 A1.8 1.8 0 0 1 23.07 26.75 L20.67 24.34 A1.8 1.8 0 0 1 20.67 21.8 L21.8 20.67 A1.8 1.8 0 0 1 24.34 20.67 L26.75 23.07 A1.8 1.8 0 0 1 26.75 25.62Z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("M16.8 30.4 L15.2 30.4 A1.8 1.8 0 0 1 13.4 28.6 L13.4 25.2 A1.8 1.8 0 0 1 15.2 23.4 L16.8 23.4 A1.8 1.8 0 0 1 18.6 25.2 L18.6 28.6 A1.8 1.8 0 0 1 16.8 30.4Z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("M6.38 26.75 L5.25 25.62 A1.8 1.8 0 0 1 5.25 23.07 L7.66 20.67 A1.8 1.8 0 0 1 10.2 20.67 L11.33 21.8 A1.8 1.8 0 0 1 11.33 24.34 L8.93 26.75 A1.8 1.8 0 0 1 6.38 26.75Z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("M1.6 16.8 L1.6 15.2 A1.8 1.8 0 0 1 3.4 13.4 L6.8 13.4 A1.8 1.8 0 0 1 8.6 15.2 L8.6 16.8 A1.8 1.8 0 0 1 6.8 18.6 L3.4 18.6 A1.8 1.8 0 0 1 1.6 16.8Z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("M5.25 6.38 L6.38 5.25 A1.8 1.8 0 0 1 8.93 5.25 L11.33 7.66 A1.8 1.8 0 0 1 11.33 10.2 L10.2 11.33 A1.8 1.8 0 0 1 7.66 11.33 L5.25 8.93 A1.8 1.8 0 0 1 5.25 6.38Z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconCircle(16, 16, 4.2) { Hole = true },
                ]),

                ["sheet_create"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconPath("M6 3h10.5L24 10.5V22H6z") { Fill = IconTone.Accent, StrokeWidth = 0, Opacity = 0.95 },
                    new IconPath("M6 22h18v6a2 2 0 0 1-2 2H8a2 2 0 0 1-2-2z") { Fill = IconTone.Accent, StrokeWidth = 0, Opacity = 0.55 },
                    new IconPath("M16.5 3 24 10.5h-5.5a2 2 0 0 1-2-2z") { Hole = true },
                    new IconCircle(25, 24, 7.5) { Hole = true },
                    new IconPath("M23.2 19.5h3.6v3.2H30v3.6h-3.2V30h-3.6v-3.7H19.5v-3.6h3.7z") { Fill = IconTone.Accent2, StrokeWidth = 0 },
                ])
                {
                    // Sets Accent2 for sheet_create, whose plus-shaped path is filled with
                    // IconTone.Accent2, while the sheet body and its footer use IconTone.Accent at
                    // 0.95 and 0.55 opacity. Tracing the plus path, its vertical arm spans x 23.2
                    // to 26.8 and its horizontal arm spans y 22.7 to 26.3. That centres it near
                    // 25, 24.5, almost on the 25, 24 centre of the 7.5-radius hole circle listed
                    // just before it. Moving either shape means moving the other with it.
                    Accent2 = IconAccent.Green,
                },

                ["sheet_layout"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconRect(3, 4, 26, 24) { Radius = 2.5, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(6.5, 7.5, 12, 17) { Radius = 1.0, Hole = true },
                    new IconRect(20.5, 7.5, 5, 7.5) { Radius = 1.0, Hole = true },
                    new IconRect(20.5, 17, 5, 7.5) { Radius = 1.0, Hole = true },
                ]),

                ["tag"] = new IconDefinition(IconAccent.Yellow,
                [
                    new IconPath("M28.2 18.4 18.4 28.2a2.8 2.8 0 0 1-4 0L2.6 16.4a2 2 0 0 1-.6-1.4V4a2 2 0 0 1 2-2h11a2 2 0 0 1 1.4.6l11.8 11.8a2.8 2.8 0 0 1 0 4z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconCircle(9.5, 9.5, 3) { Hole = true },
                ]),

                ["taks_kaks"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconPath("M16 2a14 14 0 1 0 14 14H16z") { Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconPath("M18.5 2.3A14 14 0 0 1 29.7 13.5H18.5z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                ]),

                ["title_block_update"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconRect(3, 4, 26, 24) { Radius = 2.5, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(6.5, 7.5, 12, 17) { Radius = 1.0, Hole = true },
                    new IconRect(20.5, 7.5, 5, 17) { Radius = 1.0, Hole = true },
                    new IconPath("M16.6 16a4.1 4.1 0 1 1-1.4-3.1") { Tone = IconTone.Accent, StrokeWidth = 2.6 },
                    new IconPath("M15.4 9.9l-.2 3.2-3.1-.4") { Tone = IconTone.Accent, StrokeWidth = 2.6 },
                ]),

                ["unit_areas"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconRect(3, 5, 26, 22) { Radius = 2.5, Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconRect(6, 8, 20, 16) { Radius = 1.2, Hole = true },
                    new IconPath("M9 20v-7h4.5v7M13.5 16.5H18V20") { Tone = IconTone.Accent, StrokeWidth = 2.4 },
                    new IconCircle(22.5, 13.5, 2) { Fill = IconTone.Accent, StrokeWidth = 0 },
                ]),

                ["unit_manager"] = new IconDefinition(IconAccent.Green,
                [
                    new IconPath("M4 11h11v19H4z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconPath("M16.5 3H28v27H16.5z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(6.5, 14, 2.8, 2.8) { Radius = 0.6, Hole = true },
                    new IconRect(11, 14, 2.8, 2.8) { Radius = 0.6, Hole = true },
                    new IconRect(6.5, 19, 2.8, 2.8) { Radius = 0.6, Hole = true },
                    new IconRect(11, 19, 2.8, 2.8) { Radius = 0.6, Hole = true },
                    new IconRect(18.8, 6, 2.8, 2.8) { Radius = 0.6, Hole = true },
                    new IconRect(23.3, 6, 2.8, 2.8) { Radius = 0.6, Hole = true },
                    new IconRect(18.8, 11, 2.8, 2.8) { Radius = 0.6, Hole = true },
                    new IconRect(23.3, 11, 2.8, 2.8) { Radius = 0.6, Hole = true },
                    new IconRect(18.8, 16, 2.8, 2.8) { Radius = 0.6, Hole = true },
                    new IconRect(23.3, 16, 2.8, 2.8) { Radius = 0.6, Hole = true },
                    new IconRect(19.5, 22, 6, 8) { Radius = 1.0, Hole = true },
                ]),

                ["unit_number"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconRect(13, 6, 16, 2.8) { Radius = 1.4, Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconRect(13, 14.6, 16, 2.8) { Radius = 1.4, Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconRect(13, 23.2, 16, 2.8) { Radius = 1.4, Fill = IconTone.Body, StrokeWidth = 0 },
                    new IconRect(3, 5, 7, 5) { Radius = 1.4, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(3, 13.6, 7, 5) { Radius = 1.4, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(3, 22.2, 7, 5) { Radius = 1.4, Fill = IconTone.Accent, StrokeWidth = 0 },
                ]),

                ["unit_scan"] = new IconDefinition(IconAccent.Purple,
                [
                    new IconCircle(14, 14, 9.5) { Tone = IconTone.Body, StrokeWidth = 2.6 },
                    new IconPath("m21.5 21.5 7 7") { Tone = IconTone.Accent, StrokeWidth = 2.6 },
                ]),

                ["view"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconPath("M16 7c8 0 14 9 14 9s-6 9-14 9S2 16 2 16 8 7 16 7z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconCircle(16, 16, 5) { Hole = true },
                    new IconCircle(16, 16, 2.4) { Fill = IconTone.Accent, StrokeWidth = 0 },
                ]),

                ["view_place"] = new IconDefinition(IconAccent.Accent,
                [
                    new IconRect(3, 4, 26, 24) { Radius = 2.5, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(6.5, 7.5, 8.5, 7.5) { Radius = 1.0, Hole = true },
                    new IconRect(17, 7.5, 8.5, 7.5) { Radius = 1.0, Hole = true },
                    new IconRect(6.5, 17, 8.5, 7.5) { Radius = 1.0, Hole = true },
                    new IconRect(17, 17, 8.5, 7.5) { Radius = 1.0, Hole = true },
                ]),

                ["wall_types"] = new IconDefinition(IconAccent.DeepBlue,
                [
                    new IconRect(3, 7, 26, 18) { Radius = 2.0, Fill = IconTone.Accent, StrokeWidth = 0 },
                    new IconRect(3, 13.1, 26, 1.8) { Hole = true },
                    new IconRect(3, 18.7, 26, 1.8) { Hole = true },
                    new IconRect(11.8, 7, 1.8, 6.1) { Hole = true },
                    new IconRect(19.6, 14.9, 1.8, 3.8) { Hole = true },
                    new IconRect(11.8, 20.5, 1.8, 4.5) { Hole = true },
                ]),
            };

        /// <summary>
        /// Domain symbols for the QuickPick vocabulary only, consulted
        /// after Architecture and never promoted to toolbar icons.
        /// </summary>
        private static readonly System.Collections.Generic.IReadOnlyDictionary<string, IconDefinition> Elements;

        /// <summary>
        /// Every glyph under its stable key (command names, analysis
        /// risk keys, the launcher HUD, element-* keys).
        /// </summary>
        public static IReadOnlyCollection<string> Keys
        {
            // Each read builds a new list, so every caller gets an independent snapshot that later
            // reads never alter. The allocation and copy recur on every access, so a loop that
            // reads Keys repeatedly copies both key sets each time. Reading this property, like
            // reading any static field of the class, first runs the static constructor, so
            // Elements has been assigned by the time this body uses it.
            get
            {
                // Starts empty and grows as the two AddRange calls append, ending with
                // Architecture.Count + Elements.Count entries. For example, with the eleven
                // element-* symbols added in the static constructor, the total is the Architecture
                // count plus eleven.
                var keys = new System.Collections.Generic.List<string>();
                // Architecture keys go first, so in the combined collection every architecture
                // glyph precedes every element-* symbol. Within each part the order is whatever
                // the Dictionary enumerator yields, and the Dictionary type does not promise that
                // this matches the order of the initializer. Callers that show these keys in a
                // list or compare them across runs have to sort them themselves.
                keys.AddRange(Architecture.Keys);
                // Elements keys are appended without any duplicate check. A key stored in both
                // dictionaries would therefore appear twice here, while Find would return only the
                // Architecture glyph for it. No key overlaps as the tables stand: every Elements
                // key starts with "element-" and none of the Architecture keys does, since those
                // are underscore-joined names such as "door_window_quantity".
                keys.AddRange(Elements.Keys);
                // AsReadOnly wraps the list in a ReadOnlyCollection<string>, whose mutating
                // members throw NotSupportedException even when the result is cast to
                // IList<string>. The list itself is not stored anywhere else, so the wrapper holds
                // the only reference and the returned snapshot cannot change after it leaves this
                // getter.
                return keys.AsReadOnly();
            }
        }

        /// <summary>
        /// True for the element-* symbols (QuickPick categories only,
        /// never a toolbar icon).
        /// </summary>
        public static bool IsElementIcon(string key)
        {
            // This is a plain ordinal prefix test. "element-wall" and even "element-unknown"
            // return true, "Element-wall" returns false because the comparison is case-sensitive,
            // and "elevations" returns false because the hyphen is required. It does not check
            // that the key exists, so pair it with Find when a glyph is needed. The key must not
            // be null, since StartsWith is called on it directly. No Architecture key begins with
            // "element-", so the result separates the two tables exactly, and adding such a key
            // would make this return true for a toolbar glyph.
            return key.StartsWith("element-", System.StringComparison.Ordinal);
        }

        /// <summary>
        /// Because the class declares an explicit static constructor, it runs once, on the first
        /// use of a static field or method of the class. C# runs the Architecture field initializer
        /// before this body, so both tables exist once Elements is assigned. Reading the Canvas
        /// constant does not trigger it, because a const value is copied into the calling code at
        /// compile time. If any line here threw, the runtime would raise a
        /// TypeInitializationException, and every later use of the class in that process would fail
        /// with the same exception.
        /// </summary>
        static GalveTecIcons()
        {
            // Uses the same ordinal comparer as Architecture, so both tables match keys by exact
            // character values and Find behaves alike whichever table answers: "element-door"
            // hits, while "ELEMENT-DOOR" misses. The dictionary is filled through this local
            // variable and stored in the readonly field only after every entry has been added. The
            // field's IReadOnlyDictionary type offers no way to add entries, so the rest of the
            // class only reads it.
            var elements = new System.Collections.Generic.Dictionary<string, IconDefinition>(System.StringComparer.Ordinal);

            // Entries are added through the indexer, which overwrites an existing key rather than
            // throwing, so a repeated key here would silently keep only its last definition. The
            // Architecture initializer uses the same indexer form and has the same last-one-wins
            // behaviour. The wall symbol is an L shape: an accent bar spanning x 4 to 12 and y 5
            // to 28, and a body-toned bar from x 12 to 28 along y 20 to 28. The two bars meet on
            // the line x = 12.
            elements["element-wall"] = new IconDefinition(IconAccent.Accent,
            [
                new IconPath("M 4,5 L 12,5 L 12,28 L 4,28 Z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                new IconPath("M 12,20 L 28,20 L 28,28 L 12,28 Z") { Fill = IconTone.Body, StrokeWidth = 0 },
            ]);
            // The door is an accent frame strip spanning x 7 to 11 and a body-toned leaf spanning
            // x 11 to 25, both running y 4 to 28, so the leaf starts exactly where the frame ends.
            // The knob circle at 21.5, 17 with radius 1.7 covers x 19.8 to 23.2, inside the leaf.
            // It is the one shape among the element-* symbols filled with IconTone.Contrast.
            elements["element-door"] = new IconDefinition(IconAccent.Accent,
            [
                new IconRect(7, 4, 4, 24) { Fill = IconTone.Accent, StrokeWidth = 0 },
                new IconRect(11, 4, 14, 24) { Fill = IconTone.Body, StrokeWidth = 0 },
                new IconCircle(21.5, 17, 1.7) { Fill = IconTone.Contrast, StrokeWidth = 0 },
            ]);
            // The window is a body-toned frame spanning x 4 to 28 and y 6 to 26, with four accent
            // panes of 9 by 7 units. The pane columns cover x 6.5 to 15.5 and 16.5 to 25.5, and
            // the rows cover y 8.5 to 15.5 and 16.5 to 23.5. That leaves a 1-unit gap between
            // neighbouring panes and a 2.5-unit margin to the frame edge on every side. Both pane
            // columns and both rows sit symmetrically about x 16 and y 16.
            elements["element-window"] = new IconDefinition(IconAccent.Accent,
            [
                new IconRect(4, 6, 24, 20) { Fill = IconTone.Body, StrokeWidth = 0 },
                new IconRect(6.5, 8.5, 9, 7) { Fill = IconTone.Accent, StrokeWidth = 0 },
                new IconRect(16.5, 8.5, 9, 7) { Fill = IconTone.Accent, StrokeWidth = 0 },
                new IconRect(6.5, 16.5, 9, 7) { Fill = IconTone.Accent, StrokeWidth = 0 },
                new IconRect(16.5, 16.5, 9, 7) { Fill = IconTone.Accent, StrokeWidth = 0 },
            ]);
            // The column is the only element-* symbol built with IconLine, and its two lines are
            // stroked with Tone and a 2.0 stroke width instead of being filled. They run from 3 to
            // 29 on each axis and cross at 16, 16. The body square spans 8 to 24 on both axes and
            // is centred on that crossing, so only the line ends, from 3 to 8 and from 24 to 29,
            // lie outside it.
            elements["element-column"] = new IconDefinition(IconAccent.Accent,
            [
                new IconLine(16, 3, 16, 29) { StrokeWidth = 2.0, Tone = IconTone.Accent },
                new IconLine(3, 16, 29, 16) { StrokeWidth = 2.0, Tone = IconTone.Accent },
                new IconRect(8, 8, 16, 16) { Fill = IconTone.Body, StrokeWidth = 0 },
            ]);
            // The component symbol is two rounded 14-unit squares offset by 8 on each axis. The
            // body square covers x 13 to 27 and y 5 to 19, and the accent square covers x 5 to 19
            // and y 13 to 27. They overlap in the 6 by 6 area from 13 to 19 on both axes. Their
            // centres, 20, 12 and 12, 20, sit symmetrically about the canvas centre 16, 16, and
            // the accent square is listed second.
            elements["element-component"] = new IconDefinition(IconAccent.Accent,
            [
                new IconRect(13, 5, 14, 14) { Radius = 1.5, Fill = IconTone.Body, StrokeWidth = 0 },
                new IconRect(5, 13, 14, 14) { Radius = 1.5, Fill = IconTone.Accent, StrokeWidth = 0 },
            ]);
            // Tracing the roof path gives the points 3,21 to 16,7 to 29,21, then back through
            // 24,21, 16,12.5 and 8,21. This forms a chevron band that is 5.5 units thick at the
            // ridge (7 to 12.5) and 5 units wide at each foot (3 to 8 and 24 to 29). The body
            // rectangle spans x 9 to 23 and y 23 to 28, which is 2 units below the band's lower
            // edge at y 21.
            elements["element-roof"] = new IconDefinition(IconAccent.Accent,
            [
                new IconPath("M 3,21 L 16,7 L 29,21 L 24,21 L 16,12.5 L 8,21 Z") { Fill = IconTone.Accent, StrokeWidth = 0 },
                new IconRect(9, 23, 14, 5) { Fill = IconTone.Body, StrokeWidth = 0 },
            ]);
            // The ceiling places its accent slab at the top, spanning x 4 to 28 and y 6 to 11.5.
            // Two body-toned posts span x 4 to 8 and 24 to 28, running from y 13.5 down to 28,
            // which leaves a 2-unit gap between the slab and the tops of the posts.
            elements["element-ceiling"] = new IconDefinition(IconAccent.Accent,
            [
                new IconRect(4, 6, 24, 5.5) { Fill = IconTone.Accent, StrokeWidth = 0 },
                new IconRect(4, 13.5, 4, 14.5) { Fill = IconTone.Body, StrokeWidth = 0 },
                new IconRect(24, 13.5, 4, 14.5) { Fill = IconTone.Body, StrokeWidth = 0 },
            ]);
            // The floor uses the same pieces as the ceiling with the slab at the bottom. The
            // accent slab spans y 22.5 to 28 across x 4 to 28, and the posts run from y 4 to 18.5
            // at x 4 to 8 and 24 to 28, ending 4 units above the slab.
            elements["element-floor"] = new IconDefinition(IconAccent.Accent,
            [
                new IconRect(4, 22.5, 24, 5.5) { Fill = IconTone.Accent, StrokeWidth = 0 },
                new IconRect(4, 4, 4, 14.5) { Fill = IconTone.Body, StrokeWidth = 0 },
                new IconRect(24, 4, 4, 14.5) { Fill = IconTone.Body, StrokeWidth = 0 },
            ]);
            // The curtain system starts with a body-toned square spanning 4 to 28 on both axes.
            // Two full-height accent bars cross it at x 11.5 to 14.5 and 19.5 to 22.5, and one
            // full-width accent bar crosses at y 14.5 to 17.5. All three bars are listed after the
            // square and stay within its 4 to 28 extent.
            elements["element-curtain-system"] = new IconDefinition(IconAccent.Accent,
            [
                new IconRect(4, 4, 24, 24) { Fill = IconTone.Body, StrokeWidth = 0 },
                new IconRect(11.5, 4, 3, 24) { Fill = IconTone.Accent, StrokeWidth = 0 },
                new IconRect(19.5, 4, 3, 24) { Fill = IconTone.Accent, StrokeWidth = 0 },
                new IconRect(4, 14.5, 24, 3) { Fill = IconTone.Accent, StrokeWidth = 0 },
            ]);
            // The curtain grid is four 10-unit body cells at 4 and 18 on each axis, which leaves a
            // 4-unit channel from 14 to 18 between them. The two accent bars are exactly 4 wide at
            // 14 to 18, so they fill that channel and cross in the central 14 to 18 square. They
            // run from 3 to 29, one unit past the cells' 4 to 28 extent at each end.
            elements["element-curtain-grid"] = new IconDefinition(IconAccent.Accent,
            [
                new IconRect(4, 4, 10, 10) { Fill = IconTone.Body, StrokeWidth = 0 },
                new IconRect(18, 4, 10, 10) { Fill = IconTone.Body, StrokeWidth = 0 },
                new IconRect(4, 18, 10, 10) { Fill = IconTone.Body, StrokeWidth = 0 },
                new IconRect(18, 18, 10, 10) { Fill = IconTone.Body, StrokeWidth = 0 },
                new IconRect(14, 3, 4, 26) { Fill = IconTone.Accent, StrokeWidth = 0 },
                new IconRect(3, 14, 26, 4) { Fill = IconTone.Accent, StrokeWidth = 0 },
            ]);
            // The mullion symbol has two body panels spanning x 4 to 13 and 19 to 28 and y 6 to
            // 26. Between them is an accent mullion spanning x 13.5 to 18.5, centred on x 16 with
            // a 0.5-unit gap to each panel. The mullion runs from y 3 to 29, so it extends 3 units
            // past the panels at the top and the bottom.
            elements["element-mullion"] = new IconDefinition(IconAccent.Accent,
            [
                new IconRect(4, 6, 9, 20) { Fill = IconTone.Body, StrokeWidth = 0 },
                new IconRect(19, 6, 9, 20) { Fill = IconTone.Body, StrokeWidth = 0 },
                new IconRect(13.5, 3, 5, 26) { Fill = IconTone.Accent, StrokeWidth = 0 },
            ]);

            // Elements is static readonly with no initializer, so this assignment is the only
            // place it gets a value, and C# rejects an assignment to it from any other method.
            // Without this line the field would stay null. Keys would then throw
            // NullReferenceException, and so would any Find call that misses Architecture. A Find
            // that hits Architecture would still return its glyph, because ?? never evaluates its
            // right side when the left side is non-null.
            Elements = elements;
        }

        /// <summary>
        /// Looks up a glyph by its stable key. Null means "no built-in
        /// glyph".
        /// </summary>
        public static IconDefinition Find(string key)
        {
            // Rejects null, "" and whitespace-only keys such as "   " before any lookup, giving
            // the same null answer as an unknown key. The check matters most for null, because
            // GetValueOrDefault looks the key up through the dictionary's TryGetValue, and
            // Dictionary throws ArgumentNullException for a null key. Surrounding whitespace is
            // not trimmed, so " about" passes this check and then misses both tables.
            if (string.IsNullOrWhiteSpace(key))
            {
                // Returns the same null that a well-formed but unknown key gets, so a caller
                // cannot tell a blank key from a missing glyph by this result alone.
                return null;
            }

            // Architecture is searched first, and ?? consults Elements only when that lookup
            // returns null. For example, "about" is answered by Architecture alone, "element-door"
            // misses Architecture and is answered by Elements, and "About" misses both because
            // both comparers are case-sensitive, so the result is null. Since the fallback is
            // keyed on a null result, a key present in both tables always resolves to its
            // Architecture glyph, which is also why Keys could list such a key twice while Find
            // returns only one definition.
            return Architecture.GetValueOrDefault(key) ?? Elements.GetValueOrDefault(key);
        }
    }
}
