/*
 * Mutable bag of layout options with their defaults, each property tagged with a Turkish and an
 * English label. The planner reads it through Plan, which rejects negative sizes and a
 * non-positive cover width when a cover is included.
 */
using GalveTec.Contracts.Commands;

namespace GalveTec.Core.RollSheet
{
    /// <summary>
    /// Layout parameters. Everything is in millimetres.
    /// </summary>
    public sealed class RollSheetSettings
    {
        [SettingLabel("Rulo eni", "Roll width")]
        public RollWidth RollWidth { get; set; }

        [SettingLabel("Sıralama", "Ordering")]
        public RollOrderMode OrderMode { get; set; }

        [SettingLabel("Sayfa düzeni", "Page mode")]
        public RollPageMode PageMode { get; set; }

        [SettingLabel("Küçük çizimleri üst üste istifle", "Stack small drawings vertically")]
        public bool StackSmallDrawings { get; set; } = true;

        [SettingLabel("Düşey hizalama", "Vertical alignment")]
        public RollVerticalAlign VerticalAlign { get; set; }

        [SettingLabel("Proje kapağı ekle", "Include project cover")]
        public bool IncludeCover { get; set; } = true;

        /// <summary>
        /// Only validated and used when IncludeCover is true; the cover spans the full roll width.
        /// </summary>
        [SettingLabel("Kapak genişliği (mm)", "Cover width (mm)")]
        public double CoverWidthMm { get; set; } = 210.0;

        [SettingLabel("Antet konumu", "Title block placement")]
        public TitleBlockPlacement TitleBlockPlacement { get; set; }

        /// <summary>
        /// With a Bottom strip this comes off the usable height; with Left or Right it is added to
        /// every page's width.
        /// </summary>
        [SettingLabel("Antet şeridi ölçüsü (mm)", "Title block strip size (mm)")]
        public double TitleBlockSizeMm { get; set; } = 180.0;

        [SettingLabel("Çerçeve kenar boşluğu (mm)", "Frame margin (mm)")]
        public double PageMarginMm { get; set; } = 10.0;

        [SettingLabel("Çerçeve ile çizim arası boşluk (mm)", "Padding between frame and drawings (mm)")]
        public double ContentPaddingMm { get; set; } = 20.0;

        [SettingLabel("Çizimler arası boşluk (mm)", "Gap between drawings (mm)")]
        public double DrawingGapMm { get; set; } = 30.0;

        /// <summary>
        /// Defaults to 0, so pages sit edge to edge.
        /// </summary>
        [SettingLabel("Sayfalar arası boşluk (mm)", "Gap between pages (mm)")]
        public double PageGapMm { get; set; }

        /// <summary>
        /// Defaults to 0, which disables roll breaking, as Layout only checks a positive limit.
        /// </summary>
        [SettingLabel("Azami rulo boyu (mm, 0 = sınırsız)", "Maximum roll length (mm, 0 = unlimited)")]
        public double MaxRollLengthMm { get; set; }

        /// <summary>
        /// MemberwiseClone gives a shallow copy of every property.
        /// </summary>
        public RollSheetSettings Clone() => (RollSheetSettings)MemberwiseClone();
    }
}
