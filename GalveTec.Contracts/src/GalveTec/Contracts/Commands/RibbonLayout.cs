/*
 * Describes the application ribbon as static data. It declares command ids as string constants, a
 * set of ids to hide, and the tab list that places those ids and not-yet-built entries into
 * panels. Tabs holds two tabs. The first tab fills eleven panels with groups made by
 * RibbonGroup.Large, Stack and Split, leaves its Settings panel empty, and carries a Brand with
 * its own id list. The second tab has six panels, none with items. Entries that have no command
 * yet are built by Soon. Hidden and Tabs are both built once, when the class is first used.
 */
using System;
using System.Collections.Generic;
using GalveTec.Contracts.Localization;

namespace GalveTec.Contracts.Commands
{
    public static class RibbonLayout
    {
        /// <summary>
        /// Each id string is declared once here, and every constant is used in Tabs or the Brand
        /// list. Constant names and id values need not match: RollSheetLayout is
        /// "galvetec.roll-layout" and Properties is "galvetec.properties-panel". The string value
        /// is what the layout carries.
        /// </summary>
        private const string ProjectInfo = "galvetec.project-info";
        private const string ProjectStandards = "galvetec.project-standards";
        private const string Properties = "galvetec.properties-panel";
        private const string PermitDocuments = "galvetec.permit-documents";
        private const string ParcelImport = "galvetec.parcel-import";
        /// <summary>
        /// Ids under the "galvetec.dev." prefix are still placed on the ribbon; only ids listed in
        /// Hidden are kept out.
        /// </summary>
        private const string StandardsExport = "galvetec.dev.standards-export";
        private const string Levels = "galvetec.levels";
        private const string GridNaming = "galvetec.grid-naming";
        private const string GridDimensions = "galvetec.grid-dimensions";
        private const string InteriorDimensions = "galvetec.interior-dimensions";
        private const string WallTypes = "galvetec.wall-types";
        private const string Materials = "galvetec.materials";
        private const string ColumnTypes = "galvetec.column-types";
        private const string ColumnNumbering = "galvetec.column-numbering";
        private const string OpeningMarks = "galvetec.opening-marks";
        private const string RoomFinishes = "galvetec.room-finishes";
        private const string UnitAssign = "galvetec.unit-assign";
        private const string ProjectCalculations = "galvetec.project-calculations";
        private const string CalculationViews = "galvetec.calculation-views";
        private const string LibraryPanel = "galvetec.library-panel";
        private const string InterfaceLanguage = "galvetec.interface-language";
        private const string About = "galvetec.about";
        private const string License = "galvetec.license";
        private const string RollSheet = "galvetec.roll-sheet";
        private const string RollSheetUpdate = "galvetec.roll-sheet-update";
        private const string RollSheetLayout = "galvetec.roll-layout";
        private const string OfficeProfile = "galvetec.office-profile";
        private const string UiProbe = "galvetec.dev.ui-probe";

        /// <summary>
        /// Builds a placeholder entry from an icon key and Turkish/English text, in that order.
        /// These entries carry no command id, so they sit in the same group lists as real ids
        /// without pointing at a command.
        /// </summary>
        private static PlannedItem Soon(string iconKey, string tr, string en) =>
            new PlannedItem(iconKey, new LocalizedText(tr, en));

        /// <summary>
        /// The property is get-only, but the HashSet behind it can still be changed. An id added or
        /// removed at runtime is therefore seen by every reader of Hidden. Matching is ordinal, so
        /// it is exact and case-sensitive: "Galvetec.dev.parcel-probe" would not match the listed
        /// id. That listed id appears nowhere in Tabs.
        /// </summary>
        public static ISet<string> Hidden { get; } = new HashSet<string>(StringComparer.Ordinal)
        {
            "galvetec.dev.parcel-probe",
        };

        /// <summary>
        /// Tab, panel and group order in these lists is the order written here. Every LocalizedText
        /// takes Turkish first and English second. Panel ids carry a tab prefix ("mimari.",
        /// "statik."), so the two tabs' "kontrol" panels stay distinct ids. Groups can mix real ids
        /// and Soon entries, as in the Project panel's third stack.
        /// </summary>
        public static IReadOnlyList<RibbonTabDefinition> Tabs { get; } =
        [
            new RibbonTabDefinition("galvetec.mimari", new LocalizedText("GalveTec Mimari", "GalveTec Architecture"),
            [
                new RibbonPanelDefinition("mimari.proje", new LocalizedText("Proje", "Project"),
                [
                    RibbonGroup.Large(ProjectInfo),
                    RibbonGroup.Stack([ProjectStandards, Properties, StandardsExport]),
                    RibbonGroup.Stack([ParcelImport, Soon("project_scan", "Proje Tara", "Scan Project"), PermitDocuments]),
                ]),
                new RibbonPanelDefinition("mimari.aks-kat", new LocalizedText("Aks & Kat", "Grids & Levels"),
                [
                    RibbonGroup.Large(Soon("axis_level_manager", "Aks & Kat Yönetimi", "Grid & Level Manager")),
                    RibbonGroup.Stack([GridNaming, Levels, Soon("elevations", "Kotlar", "Elevations")]),
                ]),
                new RibbonPanelDefinition("mimari.mahaller", new LocalizedText("Mahaller", "Rooms"),
                [
                    RibbonGroup.Large(Soon("room_scan", "Mahalleri Tara", "Scan Rooms")),
                    RibbonGroup.Stack(
                    [
                        Soon("room_create", "Mahal Oluştur", "Create Room"),
                        Soon("room_info", "Mahal Bilgileri", "Room Info"),
                        RoomFinishes,
                        Soon("room_number", "Numaralandır", "Number Rooms"),
                    ]),
                ]),
                new RibbonPanelDefinition("mimari.bagimsiz-bolum", new LocalizedText("Bağımsız Bölüm", "Units"),
                [
                    RibbonGroup.Large(Soon("unit_manager", "Bağımsız Bölümler", "Units")),
                    RibbonGroup.Stack(
                    [
                        Soon("unit_scan", "BB Tara", "Scan Units"),
                        UnitAssign,
                        Soon("unit_areas", "Alanlar", "Areas"),
                        Soon("condominium", "Kat İrtifakı", "Condominium"),
                    ]),
                ]),
                new RibbonPanelDefinition("mimari.olculendirme", new LocalizedText("Ölçülendirme", "Dimensioning"),
                [
                    RibbonGroup.Large(Soon("auto_dimension", "Otomatik Ölçülendir", "Auto Dimension")),
                    RibbonGroup.Stack([InteriorDimensions, GridDimensions]),
                ]),
                new RibbonPanelDefinition("mimari.etiketler", new LocalizedText("Etiketler", "Tags"),
                [
                    RibbonGroup.Large(Soon("tag", "Etiketle", "Tag")),
                    RibbonGroup.Stack(
                    [
                        OpeningMarks,
                        ColumnNumbering,
                        Soon("view", "Görünüş", "Elevation"),
                        Soon("detail", "Detay", "Detail"),
                    ]),
                ]),
                new RibbonPanelDefinition("mimari.paftalama", new LocalizedText("Paftalama", "Sheets"),
                [
                    RibbonGroup.Large(RollSheet),
                    RibbonGroup.Stack(
                    [
                        Soon("sheet_create", "Pafta Oluştur", "Create Sheet"),
                        Soon("view_place", "Görünüş Yerleştir", "Place View"),
                        RollSheetLayout,
                        Soon("cover_legend", "Kapak & Lejant", "Cover & Legend"),
                    ]),
                    RibbonGroup.Stack([RollSheetUpdate]),
                ]),
                new RibbonPanelDefinition("mimari.hesaplar", new LocalizedText("Hesaplar", "Calculations"),
                [
                    RibbonGroup.Split([ProjectCalculations, CalculationViews]),
                    RibbonGroup.Stack(
                    [
                        Soon("taks_kaks", "TAKS / KAKS", "Coverage / FAR"),
                        Soon("far_emsal", "Emsal", "FAR"),
                        Soon("percent_30", "Yüzde 30 Hesabı", "30 Percent Rule"),
                        Soon("parking", "Otopark", "Parking"),
                    ]),
                ]),
                new RibbonPanelDefinition("mimari.metraj", new LocalizedText("Metraj", "Quantity"),
                [
                    RibbonGroup.Large(Soon("quantity_takeoff", "Metraj Oluştur", "Take Off")),
                    RibbonGroup.Stack(
                    [
                        Soon("door_window_quantity", "Kapı/Pencere", "Doors/Windows"),
                        Soon("room_quantity", "Mahal", "Rooms"),
                        Soon("material_quantity", "Malzeme", "Materials"),
                        Soon("quantity_schedule", "Metraj Listesi", "Quantity Schedule"),
                    ]),
                ]),
                new RibbonPanelDefinition("mimari.kontrol", new LocalizedText("Kontrol", "Check"),
                [
                    RibbonGroup.Large(Soon("project_check", "Projeyi Kontrol Et", "Check Project")),
                    RibbonGroup.Stack(
                    [
                        Soon("model_check", "Model Kontrolü", "Model Check"),
                        Soon("regulation_check", "Yönetmelik", "Regulations"),
                        Soon("find_missing", "Eksikleri Bul", "Find Missing"),
                        Soon("report", "Raporla", "Report"),
                    ]),
                ]),
                new RibbonPanelDefinition("mimari.kutuphane-cikti", new LocalizedText("Kütüphane & Çıktı", "Library & Output"),
                [
                    RibbonGroup.Large(LibraryPanel),
                    RibbonGroup.Stack(
                    [
                        WallTypes,
                        Materials,
                        ColumnTypes,
                        Soon("export_pdf", "PDF", "PDF"),
                        Soon("export_dwg", "DWG", "DWG"),
                        Soon("export_ifc", "IFC", "IFC"),
                        Soon("batch_export", "Toplu Çıktı", "Batch Export"),
                    ]),
                ]),
                new RibbonPanelDefinition("mimari.ayarlar", new LocalizedText("Ayarlar", "Settings")),
            ])
            {
                // Brand is set through an object initializer on the first tab only; the second tab
                // has none. Its list holds five ids, and UiProbe is one of them.
                Brand = new RibbonBrand(
                    "galvetec_logo_ribbon",
                    new LocalizedText("GalveTec", "GalveTec"),
                    new LocalizedText("GalveTec — ayarlar, lisans ve sürüm bilgisi", "GalveTec — settings, license and version"),
                    [OfficeProfile, InterfaceLanguage, License, About, UiProbe]),
            },
            new RibbonTabDefinition("galvetec.statik", new LocalizedText("GalveTec Statik", "GalveTec Structure"),
            [
                new RibbonPanelDefinition("statik.elemanlar", new LocalizedText("Elemanlar", "Elements")),
                new RibbonPanelDefinition("statik.donati", new LocalizedText("Donatı", "Rebar")),
                new RibbonPanelDefinition("statik.celik", new LocalizedText("Çelik & Birleşimler", "Steel & Connections")),
                new RibbonPanelDefinition("statik.detaylar", new LocalizedText("Detaylar", "Details")),
                new RibbonPanelDefinition("statik.listeler", new LocalizedText("Listeler", "Schedules")),
                new RibbonPanelDefinition("statik.kontrol", new LocalizedText("Kontrol", "Audit")),
            ]),
        ];
    }
}
