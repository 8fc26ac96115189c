/*
 * Builds a fixed, in-memory library of building material definitions, each with a prefixed name, a
 * dotted class code, a source text, display shading, a cut fill and thermal values, plus
 * structural values for the concrete grades, rebars and structural steels. Most entries go through
 * the short constructor M, which prefixes the name, falls back to the group shading and derives
 * the cut fill and its colour; the concrete grades and lean concrete are built directly. Static
 * initializers run in textual order, so the shared colours and steel thermal values are set before
 * the fourteen per-group lists, and the combined All list is filled from those lists after them.
 * Find scans All with an ordinal case-insensitive name match and returns the first hit, so
 * "wf_beton c30/37" finds the default concrete, while "Beton C30/37" without the prefix finds
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalveTec.Core.Materials;

/// <summary>The material block library catalog. Thermal values are the Turkish-standard basis
/// (TS 825 Ek E); values marked (CTE) come from the general construction reference. Each definition carries
/// its source text.</summary>
public static class MaterialCatalog
{
	/// <summary>The Revit material name prefix (WF_Category_Name).</summary>
	public const string Prefix = "WF_";

	/// <summary>
	/// Pen colour for hatched cuts: M assigns it whenever a hatch pattern is given, and Concrete
	/// and the lean concrete entry use it directly. Because static initializers run in textual
	/// order, these four fields must stay above the lists that read them, or the lists would be
	/// built while they are still unassigned.
	/// </summary>
	private static readonly Rgb HatchColor = new(0, 0, 0);
	/// <summary>
	/// Colour that M pairs with CutFill.None when an entry passes neither a hatch nor solidCut, as
	/// the glass block, float glass and the metals do. It holds the same values as HatchColor but
	/// is kept as a separate field.
	/// </summary>
	private static readonly Rgb NoCut = new(0, 0, 0);
	/// <summary>
	/// Fill colour for solid cuts, used only when no hatch is passed and solidCut is true. A hatch
	/// wins over solidCut in M, so passing both gives a hatched cut. Every rebar, structural steel
	/// and waterproofing entry ends up with this colour.
	/// </summary>
	private static readonly Rgb SolidCutColor = new(40, 40, 40);
	/// <summary>
	/// Shared thermal values (density 7850, conductivity 50, specific heat 450 as the source texts
	/// state), reused by every rebar and every structural steel. Changing this one field changes
	/// all seven steel entries at once.
	/// </summary>
	private static readonly ThermalProperties SteelThermal = new(7850, 50, 450);

	/// <summary>Short constructor: adds the name prefix, falls back to the group shading and picks the cut fill
	/// (hatch, solid or none).</summary>
	private static MaterialDefinition M(MaterialGroup group, string name, string classCode, string source,
		ThermalProperties thermal, StructuralProperties? structural = null, Rgb? shading = null,
		HatchPattern? hatch = null, bool solidCut = false) =>
		new(group, Prefix + name, classCode, source, shading ?? group.Shading,
			hatch is not null ? CutFill.Hatch : solidCut ? CutFill.SolidFill : CutFill.None,
			hatch is not null ? HatchColor : solidCut ? SolidCutColor : NoCut, thermal, structural, hatch);

	#region Concretes (TS 500 Table 3.2)

	/// <summary>
	/// Builds one concrete grade without M. It uses the name "WF_Beton " plus the grade, the group
	/// shading, the reinforced-concrete hatch and fixed thermal values, and takes structural values
	/// from the given strengths and modulus, with ν 0.2 and α 1e-5. Example: Concrete("C30/37",
	/// C30, 30, 1.9, 32000) yields "WF_Beton C30/37" with fck 30, fctk 1.9 and E 32000. The
	/// interpolated numbers use the current culture, so 1.9 may read "1,9" in the source text.
	/// DefaultConcrete reads index 3 of Concretes, so inserting or reordering grades before C30/37
	/// changes the default.
	/// </summary>
	private static MaterialDefinition Concrete(string grade, string code, double fck, double fctk, double ec) =>
		new(Groups.Concrete, Prefix + "Beton " + grade, code,
			$"TS 500 Çizelge 3.2 (fck {fck}, fctk {fctk}, Ec {ec} MPa); ν 0,2, α 1e-5 (TS 500 md. 3.3.3); " +
			"λ 2,50 TS 825 Ek E 5.1; ρ 2500 (25 kN/m³); c 1000, μ 80 CTE (geçici).",
			Groups.Concrete.Shading, CutFill.Hatch, HatchColor,
			new ThermalProperties(2500, 2.5, 1000, 80),
			new StructuralProperties(StructuralKind.Concrete, ec, 0.2, 1e-5, fck, fctk),
			HatchPatterns.ReinforcedConcrete);

	/// <summary>Concrete grades (TS 500 Table 3.2, short-term elastic modulus Ec). Default: C30/37.</summary>
	public static IReadOnlyList<MaterialDefinition> Concretes { get; } =
	[
		Concrete("C16/20", "Beton.C16", 16, 1.4, 27000),
		Concrete("C20/25", "Beton.C20", 20, 1.6, 28000),
		Concrete("C25/30", MaterialCatalog.Classes.C25, 25, 1.8, 30000),
		Concrete("C30/37", MaterialCatalog.Classes.C30, 30, 1.9, 32000),
		Concrete("C35/45", MaterialCatalog.Classes.C35, 35, 2.1, 33000),
		Concrete("C40/50", MaterialCatalog.Classes.C40, 40, 2.2, 34000),
		Concrete("C45/55", "Beton.C45", 45, 2.3, 36000),
		Concrete("C50/60", "Beton.C50", 50, 2.5, 37000),
		new(Groups.Concrete, Prefix + "Grobeton", "Beton.Grobeton",
			"Donatısız beton: ρ 2200, λ 1,65, μ 70 TS 825 Ek E 5.1; c 1000 CTE (geçici). " +
			"Taşıyıcı değildir; yapısal varlık yazılmaz.",
			new Rgb(210, 210, 210), CutFill.Hatch, HatchColor,
			new ThermalProperties(2200, 1.65, 1000, 70), null, HatchPatterns.LeanConcrete),
		M(Groups.Concrete, "Beton Hafif 1200", "Beton.Hafif",
			"Hafif agregalı beton 1200 kg/m³: λ 0,62 TS 825 Ek E 5.2.1.",
			new ThermalProperties(1200, 0.62), null, new Rgb(214, 210, 200), HatchPatterns.Pumice),
	];

	/// <summary>The default structural concrete (C30/37 — TS 500 Table 3.2, Ec = 32000 MPa).</summary>
	public static MaterialDefinition DefaultConcrete => Concretes[3];

	#endregion

	#region Rebars and steels (TS 708 steel rebar, TS 648 hot-rolled profiles)

	/// <summary>Rebar grades (TS 708; Kardemir product sheets). Steel E = 200000 MPa (TS 500 Çizelge 3.1).
	/// Thermal λ/c: generic steel (ρ 7850, λ 50, c 450).</summary>
	public static IReadOnlyList<MaterialDefinition> Rebars { get; } =
	[
		M(Groups.Rebar, "Donatı B420C", "Donati.B420C",
			"TS 708 (Kardemir): fyk 420, fuk ≥ 483 MPa; Es 200 000 TS 500 Çiz. 3.1; λ 50, c 450 CTE (geçici).",
			SteelThermal, new StructuralProperties(StructuralKind.Metal, 200000, 0.3, 1.2e-5, 420, 483),
			solidCut: true),
		M(Groups.Rebar, "Donatı B500C", "Donati.B500C",
			"TS 708 (Kardemir): fyk 500, fuk ≥ 575 MPa; Es 200 000 TS 500 Çiz. 3.1; λ 50, c 450 CTE (geçici).",
			SteelThermal, new StructuralProperties(StructuralKind.Metal, 200000, 0.3, 1.2e-5, 500, 575),
			solidCut: true),
		M(Groups.Rebar, "Donatı B500A Hasır", "Donati.B500A",
			"TS 708: fyk 500, fsu 550 MPa, A5 ≥ %5, Agt ≥ %2,5; Es 200 000; λ 50, c 450 CTE (geçici).",
			SteelThermal, new StructuralProperties(StructuralKind.Metal, 200000, 0.3, 1.2e-5, 500, 550),
			solidCut: true),
	];

	/// <summary>Structural steel grades (ÇYTHYE 2016 Table 2.1A, t ≤ 40 mm).</summary>
	public static IReadOnlyList<MaterialDefinition> Steels { get; } =
	[
		Steel("S235", 235, 360),
		Steel("S275", 275, 430),
		Steel("S355", 355, 510),
		Steel("S450", 440, 550),
	];

	/// <summary>
	/// Builds one structural steel grade through M. It sets the name "WF_Çelik " plus the grade and
	/// the class code "Celik." plus the grade, and uses the shared steel thermal values and a solid
	/// cut. Its metal structural values are E 200000, ν 0.3 and α 1.2e-5, plus the given yield and
	/// tensile strengths. Example: Steel("S355", 355, 510) gives "WF_Çelik S355" and "Celik.S355"
	/// with fy 355 and fu 510. Being a method, it can sit below the Steels list that calls it
	/// without any initialization-order concern.
	/// </summary>
	private static MaterialDefinition Steel(string grade, double fy, double fu) =>
		M(Groups.Steel, "Çelik " + grade, "Celik." + grade,
			$"ÇYTHYE 2016 Tablo 2.1A (t ≤ 40 mm): Fy {fy}, Fu {fu} MPa; E 200 000, ν 0,3, α 1,2e-5; " +
			"λ 50, c 450 CTE (geçici).",
			SteelThermal, new StructuralProperties(StructuralKind.Metal, 200000, 0.3, 1.2e-5, fy, fu), solidCut: true);

	#endregion

	#region Masonry units (TS 825 Ek E 7)

	/// <summary>
	/// Masonry units: every entry but the glass block passes a hatch and so gets a hatched cut,
	/// while the glass block gets CutFill.None. Eight entries pass only density, conductivity and
	/// the named vapour resistance, leaving the third thermal parameter at its default. The three
	/// aerated concrete blocks share one shading override, and natural stone uses 2300, a value
	/// inside the range its source text gives.
	/// </summary>
	public static IReadOnlyList<MaterialDefinition> Masonry { get; } =
	[
		M(Groups.Masonry, "Kagir Tuğla Yatay Delikli", "Kagir.TuglaYatay",
			"TS 825 Ek E 7.1.6: 700 kg/m³ → λ 0,36, μ 5. Üretici beyanı 0,13–0,19.",
			new ThermalProperties(700, 0.36, VapourResistance: 5), hatch: HatchPatterns.Brick),
		M(Groups.Masonry, "Kagir Tuğla Düşey Delikli", "Kagir.TuglaDusey",
			"TS 825 Ek E 7.1.3.1 (AB sınıfı, normal harç): 800 kg/m³ → λ 0,39, μ 5.",
			new ThermalProperties(800, 0.39, VapourResistance: 5), hatch: HatchPatterns.Brick),
		M(Groups.Masonry, "Kagir Tuğla Dolu", "Kagir.TuglaDolu",
			"TS 825 Ek E 7.1.2: 1800 kg/m³ → λ 0,81, μ 5.",
			new ThermalProperties(1800, 0.81, VapourResistance: 5), hatch: HatchPatterns.Brick),
		M(Groups.Masonry, "Kagir Gazbeton G2/04", "Kagir.GazbetonG2",
			"TS 825 Ek E 7.3.2 (ince derz): 400 kg/m³ → λ 0,13, μ 5.",
			new ThermalProperties(400, 0.13, VapourResistance: 5), shading: new Rgb(232, 232, 224),
			hatch: HatchPatterns.AeratedConcrete),
		M(Groups.Masonry, "Kagir Gazbeton G3/05", "Kagir.GazbetonG3",
			"TS 825 Ek E 7.3.2 (ince derz): 500 kg/m³ → λ 0,16, μ 5. Ytong beyanı 0,13.",
			new ThermalProperties(500, 0.16, VapourResistance: 5), shading: new Rgb(232, 232, 224),
			hatch: HatchPatterns.AeratedConcrete),
		M(Groups.Masonry, "Kagir Gazbeton G4/06", "Kagir.GazbetonG4",
			"TS 825 Ek E 7.3.2 (ince derz): 600 kg/m³ → λ 0,19, μ 5. Ytong beyanı 0,16.",
			new ThermalProperties(600, 0.19, VapourResistance: 5), shading: new Rgb(232, 232, 224),
			hatch: HatchPatterns.AeratedConcrete),
		M(Groups.Masonry, "Kagir Bims Blok", "Kagir.Bims",
			"TS 825 Ek E 7.4.2 (DDB): 600 kg/m³ → λ 0,31, μ 5.",
			new ThermalProperties(600, 0.31, VapourResistance: 5), shading: new Rgb(172, 170, 160),
			hatch: HatchPatterns.Pumice),
		M(Groups.Masonry, "Kagir Beton Briket", "Kagir.Briket",
			"TS 825 Ek E 7.5.2.1: < 1800 kg/m³ → λ 0,92, μ 20.",
			new ThermalProperties(1800, 0.92, VapourResistance: 20), shading: new Rgb(160, 160, 156),
			hatch: HatchPatterns.ConcreteBlock),
		M(Groups.Masonry, "Kagir Doğal Taş", "Kagir.Tas",
			"TS 825 Ek E 7.6 (moloz, taş 2000–2600 kg/m³): λ 1,74.",
			new ThermalProperties(2300, 1.74), shading: new Rgb(170, 160, 140), hatch: HatchPatterns.Stone),
		M(Groups.Masonry, "Kagir Cam Tuğla", "Kagir.CamTugla",
			"Şişecam LARA 19×19×8: U 2,8 W/m²K → eşdeğer λ 0,43 (hesap), ρ blok ağırlığından (hesap); " +
			"c 750 CTE (geçici).",
			new ThermalProperties(850, 0.43, 750), shading: new Rgb(190, 220, 230)),
	];

	#endregion

	#region Plasters, screeds (TS 825 Ek E 4, Ek E 5.2)

	/// <summary>
	/// Plasters and mortars: every entry is hatched with the plaster pattern and none overrides
	/// shading, so all show the Plaster group colour. Lime-cement and lime plaster carry identical
	/// values and differ only in name and class code.
	/// </summary>
	public static IReadOnlyList<MaterialDefinition> Plasters { get; } =
	[
		M(Groups.Plaster, "Harç Çimento", "Harc.Cimento", "TS 825 Ek E 4.2: 2000 kg/m³, λ 1,60, μ 15.",
			new ThermalProperties(2000, 1.6, VapourResistance: 15), hatch: HatchPatterns.Plaster),
		M(Groups.Plaster, "Sıva Kireç-Çimento", "Siva.KirecCimento",
			"TS 825 Ek E 4.1: 1800 kg/m³, λ 1,00, μ 15.",
			new ThermalProperties(1800, 1.0, VapourResistance: 15), hatch: HatchPatterns.Plaster),
		M(Groups.Plaster, "Sıva Kireç", "Siva.Kirec", "TS 825 Ek E 4.1: 1800 kg/m³, λ 1,00, μ 15.",
			new ThermalProperties(1800, 1.0, VapourResistance: 15), hatch: HatchPatterns.Plaster),
		M(Groups.Plaster, "Sıva Alçı", "Siva.Alci", "TS 825 Ek E 4.4: 1200 kg/m³, λ 0,51, μ 10.",
			new ThermalProperties(1200, 0.51, VapourResistance: 10), hatch: HatchPatterns.Plaster),
		M(Groups.Plaster, "Sıva Perlitli", "Siva.Perlitli", "TS 825 Ek E 4.9: 600 kg/m³, λ 0,20.",
			new ThermalProperties(600, 0.20), hatch: HatchPatterns.Plaster),
		M(Groups.Plaster, "Sıva Isı Yalıtımlı", "Siva.IsiYalitim",
			"Hasgin ISILSIVA (perlitli, TS EN 998-1 T1, A1): 324 kg/m³, λ 0,065, μ 15.",
			new ThermalProperties(324, 0.065, VapourResistance: 15), hatch: HatchPatterns.Plaster),
		M(Groups.Plaster, "Sıva Dış Cephe Mineral", "Siva.DisMineral",
			"Baumit EdelPutz Spezial föyü: ρ 1480 (kuru toz), λ 0,80, μ 15.",
			new ThermalProperties(1480, 0.80, VapourResistance: 15), hatch: HatchPatterns.Plaster),
		M(Groups.Plaster, "Sıva Dış Cephe Akrilik", "Siva.DisAkrilik",
			"Baumit GranoporTop föyü: 1800 kg/m³, λ 0,70, μ 110.",
			new ThermalProperties(1800, 0.70, VapourResistance: 110), hatch: HatchPatterns.Plaster),
	];

	/// <summary>
	/// Screeds: all are hatched and keep the group shading. The levelling concrete repeats the lean
	/// concrete values (2200, 1.65, 70) but goes through M with the LeanConcrete hatch. Anhydrite
	/// uses 2050 and 1.5, the midpoints of the 2000–2100 and 1.4–1.6 ranges in its source text, and
	/// passes no vapour resistance.
	/// </summary>
	public static IReadOnlyList<MaterialDefinition> Screeds { get; } =
	[
		M(Groups.Screed, "Şap Çimento", "Sap.Cimento", "TS 825 Ek E 4.6: 2000 kg/m³, λ 1,40, μ 15.",
			new ThermalProperties(2000, 1.4, VapourResistance: 15), hatch: HatchPatterns.Plaster),
		M(Groups.Screed, "Şap Alçı", "Sap.Alci", "TS 825 Ek E 4.5: 2100 kg/m³, λ 1,20, μ 15.",
			new ThermalProperties(2100, 1.2, VapourResistance: 15), hatch: HatchPatterns.Plaster),
		M(Groups.Screed, "Şap Perlitli", "Sap.Perlitli",
			"TS 825 Ek E 5.2.2: 500 kg/m³ → λ 0,15, μ 70. Art CLC beyanı 0,080.",
			new ThermalProperties(500, 0.15, VapourResistance: 70), hatch: HatchPatterns.Plaster),
		M(Groups.Screed, "Tesviye Betonu", "Sap.Tesviye",
			"TS 825 Ek E 5.1 (donatısız beton): 2200 kg/m³, λ 1,65, μ 70.",
			new ThermalProperties(2200, 1.65, VapourResistance: 70), hatch: HatchPatterns.LeanConcrete),
		M(Groups.Screed, "Şap Anhidrit", "Sap.Anhidrit",
			"Knauf FE 50 Largo föyü: 2000–2100 kg/m³, λ 1,4–1,6; CA-C25-F5, A1fl. μ bulunamadı.",
			new ThermalProperties(2050, 1.5), hatch: HatchPatterns.Plaster),
	];

	#endregion

	#region Insulations (TS 825 Ek E 10)

	/// <summary>
	/// Thermal insulations, split between the board and wool hatches. Stone wool and glass wool
	/// keep the group colour, while the other five override shading. Only EPS passes a third
	/// thermal value (1450).
	/// </summary>
	public static IReadOnlyList<MaterialDefinition> Insulations { get; } =
	[
		M(Groups.Insulation, "Yalıtım EPS", "Yalitim.EPS",
			"TS 825 Ek E 10.3.1.1 (grup 040): λ 0,040, μ 30; c 1450 CTE (geçici). Yangın E.",
			new ThermalProperties(20, 0.040, 1450, 30), shading: new Rgb(244, 244, 240),
			hatch: HatchPatterns.BoardInsulation),
		M(Groups.Insulation, "Yalıtım EPS Grafitli", "Yalitim.EPSGrafit",
			"Teknopor Grafit / Dalmaçyalı Double Carbon beyanı: 16 kg/m³, λ 0,031, μ 20. Yangın E.",
			new ThermalProperties(16, 0.031, VapourResistance: 20), shading: new Rgb(96, 100, 108),
			hatch: HatchPatterns.BoardInsulation),
		M(Groups.Insulation, "Yalıtım XPS", "Yalitim.XPS",
			"TS 825 Ek E 10.3.2: λ 0,035, μ 80. Yangın E.",
			new ThermalProperties(30, 0.035, VapourResistance: 80), shading: new Rgb(150, 196, 226),
			hatch: HatchPatterns.BoardInsulation),
		M(Groups.Insulation, "Yalıtım Taşyünü", "Yalitim.Tasyunu",
			"TS 825 Ek E 10.5: λ 0,040, μ 1; mantolama levhası 150 kg/m³. Yangın A1.",
			new ThermalProperties(150, 0.040, VapourResistance: 1), hatch: HatchPatterns.WoolInsulation),
		M(Groups.Insulation, "Yalıtım Camyünü", "Yalitim.Camyunu",
			"TS 825 Ek E 10.5: λ 0,040, μ 1; Izocam şilte 14 kg/m³. Yangın A1.",
			new ThermalProperties(14, 0.040, VapourResistance: 1), hatch: HatchPatterns.WoolInsulation),
		M(Groups.Insulation, "Yalıtım PUR-PIR", "Yalitim.PUR",
			"TS 825 Ek E 10.3.3: λ 0,025, μ 30.",
			new ThermalProperties(35, 0.025, VapourResistance: 30), shading: new Rgb(228, 196, 110),
			hatch: HatchPatterns.BoardInsulation),
		M(Groups.Insulation, "Yalıtım Cam Köpüğü", "Yalitim.CamKopugu",
			"TS 825 Ek E 10.6 / CTE: 120 kg/m³, λ 0,050; buhar geçirmez.",
			new ThermalProperties(120, 0.050), shading: new Rgb(80, 84, 90), hatch: HatchPatterns.BoardInsulation),
	];

	#endregion

	#region Waterproofings (TS 825 Ek E 9.2)

	/// <summary>
	/// Waterproofing layers: every entry sets solidCut and no hatch, so each gets CutFill.SolidFill
	/// with the dark solid colour. The cement-based coating and the TPO sheet pass null
	/// conductivity because their source texts give none. The TPO density of 1040 follows the
	/// division its text notes: 2.6 kg/m² ÷ 0.0025 m = 1040 kg/m³.
	/// </summary>
	public static IReadOnlyList<MaterialDefinition> Waterproofings { get; } =
	[
		M(Groups.Waterproofing, "Su Yalıtım Bitümlü Membran", "SuYalitim.Membran",
			"TS 825 Ek E 9.2.2.1: λ 0,19, μ 20 000; ρ 1100, c 1000 CTE (geçici).",
			new ThermalProperties(1100, 0.19, 1000, 20000), solidCut: true),
		M(Groups.Waterproofing, "Su Yalıtım Sürme Bitüm", "SuYalitim.SurmeBitum",
			"CTE (bitüm): 1050 kg/m³, λ 0,17, c 1000, μ 50 000 — Türk üretici föyü aranacak.",
			new ThermalProperties(1050, 0.17, 1000, 50000), solidCut: true),
		M(Groups.Waterproofing, "Su Yalıtım Çimento Esaslı", "SuYalitim.Cimento",
			"SikaTop Seal-107 föyü: ~2000 kg/m³, μ 500, 20 N/mm², A2fl-s1. λ bulunamadı.",
			new ThermalProperties(2000, null, VapourResistance: 500), shading: new Rgb(190, 190, 186), solidCut: true),
		M(Groups.Waterproofing, "Su Yalıtım PVC Membran", "SuYalitim.PVC",
			"TS 825 Ek E 9.2.3: 1200 kg/m³, λ 0,19, μ 42 000; c 900 CTE (geçici).",
			new ThermalProperties(1200, 0.19, 900, 42000), shading: new Rgb(120, 124, 130), solidCut: true),
		M(Groups.Waterproofing, "Su Yalıtım EPDM", "SuYalitim.EPDM",
			"TS 825 Ek E: 1200 kg/m³, λ 0,30, μ 100 000 (üretici ≈73 600); c 1000 CTE (geçici).",
			new ThermalProperties(1200, 0.30, 1000, 100000), solidCut: true),
		M(Groups.Waterproofing, "Su Yalıtım TPO", "SuYalitim.TPO",
			"Sika Sarnafil AT-25 föyü: μ 190 000; ρ 2,6 kg/m² ÷ 2,5 mm (hesap). λ bulunamadı.",
			new ThermalProperties(1040, null, VapourResistance: 190000), shading: new Rgb(200, 200, 196), solidCut: true),
		M(Groups.Waterproofing, "Buhar Kesici PE", "SuYalitim.BuharKesici",
			"TS 825 Ek E 9.2.3: 1000 kg/m³, λ 0,19, μ 80 000; c 2200 CTE (geçici).",
			new ThermalProperties(1000, 0.19, 2200, 80000), shading: new Rgb(210, 214, 220), solidCut: true),
	];

	#endregion

	#region Finishes and boards

	/// <summary>Finish materials. Natural stone specific heat (c 1000) comes from CTE (geçici); each finish
	/// carries its own source.</summary>
	public static IReadOnlyList<MaterialDefinition> Finishes { get; } =
	[
		M(Groups.Finish, "Kaplama Seramik", "Kaplama.Seramik", "CTE: 2000 kg/m³, λ 1,00, c 800, μ 30.",
			new ThermalProperties(2000, 1.0, 800, 30)),
		M(Groups.Finish, "Kaplama Granit Seramik", "Kaplama.GranitSeramik",
			"CTE (porselen): 2300 kg/m³, λ 1,30, c 840, μ 30.",
			new ThermalProperties(2300, 1.3, 840, 30)),
		M(Groups.Finish, "Kaplama Mermer", "Kaplama.Mermer",
			"TS 825 Ek E 1.6: 2800 kg/m³, λ 3,5, μ 10 000; c 1000 CTE (geçici).",
			new ThermalProperties(2800, 3.5, 1000, 10000), shading: new Rgb(236, 234, 228)),
		M(Groups.Finish, "Kaplama Granit", "Kaplama.Granit",
			"TS 825 Ek E 1.4: 2600 kg/m³, λ 2,8, μ 10 000; c 1000 CTE (geçici).",
			new ThermalProperties(2600, 2.8, 1000, 10000), shading: new Rgb(150, 150, 150)),
		M(Groups.Finish, "Kaplama Traverten", "Kaplama.Traverten",
			"TS 825 Ek E 1.2: 2600 kg/m³, λ 2,3, μ 200; c 1000 CTE (geçici).",
			new ThermalProperties(2600, 2.3, 1000, 200), shading: new Rgb(222, 206, 176)),
		M(Groups.Finish, "Kaplama Andezit", "Kaplama.Andezit", "CTE: 2350 kg/m³, λ 1,10, c 1000, μ 15.",
			new ThermalProperties(2350, 1.1, 1000, 15), shading: new Rgb(130, 128, 124)),
		M(Groups.Finish, "Kaplama Masif Parke", "Kaplama.MasifParke",
			"TS 825 Ek E 8.1.2 (meşe): 800 kg/m³, λ 0,20, μ 40; c 1600 CTE (geçici).",
			new ThermalProperties(800, 0.20, 1600, 40), shading: new Rgb(170, 120, 74)),
		M(Groups.Finish, "Kaplama Laminat Parke", "Kaplama.Laminat",
			"Kronospan EPD (6,91 kg/m² @ 7 mm, hesap); λ 0,17, μ 70 TS 825 sert lif levha (HDF).",
			new ThermalProperties(990, 0.17, VapourResistance: 70), shading: new Rgb(190, 150, 104)),
		M(Groups.Finish, "Kaplama PVC", "Kaplama.PVC", "TS 825 Ek E 9.1.3: 1500 kg/m³, λ 0,23; c 900 CTE (geçici).",
			new ThermalProperties(1500, 0.23, 900)),
		M(Groups.Finish, "Kaplama Halı", "Kaplama.Hali", "TS 825 Ek E 9.1.4: 200 kg/m³, λ 0,06, μ 5; c 1300 CTE (geçici).",
			new ThermalProperties(200, 0.06, 1300, 5), shading: new Rgb(150, 110, 110)),
	];

	/// <summary>
	/// Boards: all but fibercement are hatched, with the plaster pattern for gypsum and cement
	/// boards and the timber pattern for wood-based ones. The three gypsum boards share identical
	/// thermal values and differ only in shading and class code. Fibercement rounds the 0.407 in
	/// its text to 0.41.
	/// </summary>
	public static IReadOnlyList<MaterialDefinition> Boards { get; } =
	[
		M(Groups.Board, "Levha Alçı", "Levha.Alci",
			"TS 825 Ek E 6.5: 800 kg/m³, λ 0,25, μ 8; c 1000 CTE (geçici). A2-s1,d0.",
			new ThermalProperties(800, 0.25, 1000, 8), hatch: HatchPatterns.Plaster),
		M(Groups.Board, "Levha Alçı Suya Dayanıklı", "Levha.AlciYesil",
			"Standart alçı levha değerleri (TS 825 Ek E 6.5); ayrı değer bulunamadı.",
			new ThermalProperties(800, 0.25, 1000, 8), shading: new Rgb(196, 226, 196),
			hatch: HatchPatterns.Plaster),
		M(Groups.Board, "Levha Alçı Yangına Dayanıklı", "Levha.AlciKirmizi",
			"Standart alçı levha değerleri (TS 825 Ek E 6.5); ayrı değer bulunamadı.",
			new ThermalProperties(800, 0.25, 1000, 8), shading: new Rgb(236, 196, 196),
			hatch: HatchPatterns.Plaster),
		M(Groups.Board, "Levha Çimento Esaslı", "Levha.Cimento",
			"CTE (çimento bağlı yonga levha): 1200 kg/m³, λ 0,23, c 1500, μ 30.",
			new ThermalProperties(1200, 0.23, 1500, 30), shading: new Rgb(186, 186, 182),
			hatch: HatchPatterns.Plaster),
		M(Groups.Board, "Levha OSB", "Levha.OSB", "CTE: 650 kg/m³, λ 0,13, c 1700, μ 30.",
			new ThermalProperties(650, 0.13, 1700, 30), shading: new Rgb(206, 166, 106),
			hatch: HatchPatterns.Timber),
		M(Groups.Board, "Levha Kontrplak", "Levha.Kontrplak",
			"TS 825 Ek E 8.2.1: 800 kg/m³, λ 0,13, μ 50; c 1600 CTE (geçici).",
			new ThermalProperties(800, 0.13, 1600, 50), shading: new Rgb(214, 176, 124),
			hatch: HatchPatterns.Timber),
		M(Groups.Board, "Levha MDF", "Levha.MDF", "CTE: 650 kg/m³, λ 0,18, c 1700, μ 20.",
			new ThermalProperties(650, 0.18, 1700, 20), shading: new Rgb(176, 136, 96), hatch: HatchPatterns.Timber),
		M(Groups.Board, "Levha Fibercement", "Levha.Fibercement",
			"Equitone natura EPD: ≥ 1650 kg/m³, λ 0,407, μ 140. A2-s1,d0.",
			new ThermalProperties(1650, 0.41, VapourResistance: 140), shading: new Rgb(150, 154, 156)),
	];

	#endregion

	#region Timbers, glass and metal, fills, roofs

	/// <summary>
	/// Timbers, all hatched with the timber pattern, and none passes structural values. The
	/// glue-laminated entry reuses the pine conductivity 0.13 with its own density 420, and its
	/// source text states that structural data are left out.
	/// </summary>
	public static IReadOnlyList<MaterialDefinition> Timbers { get; } =
	[
		M(Groups.Timber, "Ahşap Çam", "Ahsap.Cam", "TS 825 Ek E 8.1.1: 600 kg/m³, λ 0,13, μ 40; c 1600 CTE (geçici).",
			new ThermalProperties(600, 0.13, 1600, 40), shading: new Rgb(214, 176, 124), hatch: HatchPatterns.Timber),
		M(Groups.Timber, "Ahşap Meşe", "Ahsap.Mese", "TS 825 Ek E 8.1.2: 800 kg/m³, λ 0,20, μ 40; c 1600 CTE (geçici).",
			new ThermalProperties(800, 0.20, 1600, 40), hatch: HatchPatterns.Timber),
		M(Groups.Timber, "Ahşap Lamine GL24h", "Ahsap.GL24h",
			"EN 14080 Tablo 5: ρmean 420, E0,g,mean 11 500 MPa, fm,k 24 MPa; λ çam (TS 825 8.1.1); " +
			"c 1600 CTE (geçici). Yapısal varlık yazılmaz: ν ve α için kaynak yok.",
			new ThermalProperties(420, 0.13, 1600), hatch: HatchPatterns.Timber),
	];

	/// <summary>
	/// Glass and metals: none passes a hatch or solidCut, so each cut is CutFill.None with the
	/// NoCut colour, and none carries structural values or vapour resistance. Float glass keeps the
	/// group colour, while the four metals override it.
	/// </summary>
	public static IReadOnlyList<MaterialDefinition> GlassMetals { get; } =
	[
		M(Groups.GlassMetal, "Cam Float", "Cam.Float", "CTE: 2500 kg/m³, λ 1,00, c 750; E 70 000 MPa (genel referans).",
			new ThermalProperties(2500, 1.0, 750)),
		M(Groups.GlassMetal, "Metal Alüminyum", "Metal.Aluminyum", "CTE (alaşım): 2800 kg/m³, λ 160, c 880.",
			new ThermalProperties(2800, 160, 880), shading: new Rgb(196, 200, 204)),
		M(Groups.GlassMetal, "Metal Bakır", "Metal.Bakir", "CTE: 8900 kg/m³, λ 380, c 380.",
			new ThermalProperties(8900, 380, 380), shading: new Rgb(186, 110, 70)),
		M(Groups.GlassMetal, "Metal Çinko", "Metal.Cinko", "CTE: 7200 kg/m³, λ 110, c 380.",
			new ThermalProperties(7200, 110, 380), shading: new Rgb(160, 166, 170)),
		M(Groups.GlassMetal, "Metal Paslanmaz Çelik", "Metal.Paslanmaz", "CTE: 7900 kg/m³, λ 17, c 460.",
			new ThermalProperties(7900, 17, 460), shading: new Rgb(206, 208, 210)),
	];

	/// <summary>
	/// Fill and ground layers, all hatched with either the gravel or the earth pattern. Where the
	/// source text gives a range, a single value inside it is used, e.g. 2000 for 1700–2200 and
	/// 1500 for 1200–1800.
	/// </summary>
	public static IReadOnlyList<MaterialDefinition> Fills { get; } =
	[
		M(Groups.Fill, "Dolgu Kum-Çakıl", "Dolgu.KumCakil",
			"TS 825 Ek E 2.1: 1700–2200 kg/m³, λ 2,0, μ 50.",
			new ThermalProperties(2000, 2.0, VapourResistance: 50), shading: new Rgb(206, 186, 146), hatch: HatchPatterns.Gravel),
		M(Groups.Fill, "Dolgu Toprak", "Dolgu.Toprak", "TS 825 Ek E 2.2 (kil, alüvyon): 1200–1800 kg/m³, λ 1,5, μ 50.",
			new ThermalProperties(1500, 1.5, VapourResistance: 50), hatch: HatchPatterns.Earth),
		M(Groups.Fill, "Dolgu Stabilize", "Dolgu.Stabilize",
			"ρ KTŞ'ye göre arazi deneyleri 2018–2172 (Ç.Ü. 2019); λ 2,0, μ 50 TS 825 Ek E 2.1.",
			new ThermalProperties(2100, 2.0, VapourResistance: 50), shading: new Rgb(176, 166, 150), hatch: HatchPatterns.Gravel),
		M(Groups.Fill, "Dolgu Blokaj", "Dolgu.Blokaj",
			"TS 825 Ek E 3.1 (dökme kırma taş): 1800 kg/m³, λ 0,70, μ 3.",
			new ThermalProperties(1800, 0.70, VapourResistance: 3), shading: new Rgb(140, 136, 128), hatch: HatchPatterns.Gravel),
	];

	/// <summary>Roof materials. The shingle has no density/λ basis — its thermal slot is empty; the sandwich
	/// panels carry only their core's thermal properties.</summary>
	public static IReadOnlyList<MaterialDefinition> Roofs { get; } =
	[
		M(Groups.Roof, "Çatı Kil Kiremit", "Cati.KilKiremit", "CTE: 2000 kg/m³, λ 1,00, c 800, μ 30.",
			new ThermalProperties(2000, 1.0, 800, 30)),
		M(Groups.Roof, "Çatı Beton Kiremit", "Cati.BetonKiremit", "CTE: 2100 kg/m³, λ 1,50, c 1000, μ 60.",
			new ThermalProperties(2100, 1.5, 1000, 60), shading: new Rgb(120, 110, 104)),
		M(Groups.Roof, "Çatı Shingle", "Cati.Shingle",
			"Onduline Bardoline: 8–10,7 kg/m², 2,9–3,3 mm, BROOF(t1). ρ ve λ bulunamadı.",
			new ThermalProperties(null, null), shading: new Rgb(70, 70, 76)),
		M(Groups.Roof, "Çatı Sandviç Panel PUR", "Cati.SandvicPUR",
			"CTE (yalnız çekirdek): 35–50 kg/m³, λ 0,022–0,037.",
			new ThermalProperties(40, 0.025), shading: new Rgb(170, 176, 182), hatch: HatchPatterns.BoardInsulation),
		M(Groups.Roof, "Çatı Sandviç Panel Taşyünü", "Cati.SandvicTasyunu",
			"CTE (yalnız çekirdek): 100–175 kg/m³, λ 0,040–0,046.",
			new ThermalProperties(125, 0.043), shading: new Rgb(170, 176, 182), hatch: HatchPatterns.WoolInsulation),
	];

	#endregion

	/// <summary>All material groups / library folders.</summary>
	public static class Groups
	{
		/// <summary>
		/// Each group is built from a lower-case ASCII string, a display name and a default
		/// shading, and M uses that shading whenever an entry passes none. Concrete grades also
		/// read Groups.Concrete.Shading directly, so this grey shows on every grade except lean
		/// concrete, which sets its own. Groups is a nested static class, so it is initialized on
		/// first access from the catalog's list initializers.
		/// </summary>
		public static MaterialGroup Concrete { get; } = new("beton", "Beton", new Rgb(192, 192, 192));
		/// <summary>
		/// Shown by all three rebars, none of which overrides shading.
		/// </summary>
		public static MaterialGroup Rebar { get; } = new("donati", "Donatı Çeliği", new Rgb(90, 90, 90));
		/// <summary>
		/// Shown by all four steel grades, since Steel passes no shading.
		/// </summary>
		public static MaterialGroup Steel { get; } = new("celik", "Yapı Çeliği", new Rgb(120, 128, 138));
		/// <summary>
		/// Shown by the three brick entries only; the other masonry units override it.
		/// </summary>
		public static MaterialGroup Masonry { get; } = new("kagir", "Kagir", new Rgb(196, 120, 88));
		/// <summary>
		/// Shown by every plaster entry, since none overrides shading.
		/// </summary>
		public static MaterialGroup Plaster { get; } = new("siva", "Harç ve Sıva", new Rgb(236, 230, 218));
		/// <summary>
		/// Shown by every screed entry, since none overrides shading.
		/// </summary>
		public static MaterialGroup Screed { get; } = new("sap", "Şap", new Rgb(204, 198, 186));
		/// <summary>
		/// Shown only by stone wool and glass wool; the other insulations override it.
		/// </summary>
		public static MaterialGroup Insulation { get; } = new("yalitim", "Isı Yalıtımı", new Rgb(236, 214, 120));
		/// <summary>
		/// Shown by the bituminous membrane, the liquid bitumen and EPDM; the other four
		/// waterproofings override it.
		/// </summary>
		public static MaterialGroup Waterproofing { get; } = new("suyalitim", "Su Yalıtımı", new Rgb(64, 64, 64));
		/// <summary>
		/// Shown by the ceramic, porcelain-ceramic and PVC finishes; the other finishes override
		/// it.
		/// </summary>
		public static MaterialGroup Finish { get; } = new("kaplama", "Kaplama", new Rgb(214, 208, 198));
		/// <summary>
		/// Shown by the standard gypsum board only; every other board overrides it.
		/// </summary>
		public static MaterialGroup Board { get; } = new("levha", "Levha", new Rgb(238, 238, 236));
		/// <summary>
		/// Shown by oak and the glue-laminated entry; pine overrides it.
		/// </summary>
		public static MaterialGroup Timber { get; } = new("ahsap", "Ahşap", new Rgb(186, 138, 88));
		/// <summary>
		/// Shown by float glass only; the four metals override it.
		/// </summary>
		public static MaterialGroup GlassMetal { get; } = new("cammetal", "Cam ve Metal", new Rgb(184, 204, 214));
		/// <summary>
		/// Shown by the earth fill only; the other fills override it.
		/// </summary>
		public static MaterialGroup Fill { get; } = new("dolgu", "Dolgu ve Zemin", new Rgb(150, 122, 92));
		/// <summary>
		/// Shown by the clay tile only; the other roof entries override it.
		/// </summary>
		public static MaterialGroup Roof { get; } = new("cati", "Çatı", new Rgb(178, 86, 58));

		/// <summary>
		/// Lists the groups in the same order as the per-group lists in the catalog's All. It sits
		/// after the group properties so that each one is already set when this list is filled.
		/// </summary>
		public static IReadOnlyList<MaterialGroup> All { get; } =
		[
			Concrete, Rebar, Steel, Masonry, Plaster, Screed, Insulation, Waterproofing, Finish, Board,
			Timber, GlassMetal, Fill, Roof,
		];
	}

	/// <summary>Well-known material class codes for engine consumers (stable identifiers).</summary>
	public static class Classes
	{
		/// <summary>
		/// Matches the text before the dot in every concrete class code, and also the Concrete
		/// group's display name.
		/// </summary>
		public const string ConcreteGroup = "Beton";
		/// <summary>
		/// Referenced by the C25/30 entry in Concretes, so changing this value changes that entry's
		/// class code too. C16, C20, C45 and C50 use literal codes instead.
		/// </summary>
		public const string C25 = "Beton.C25";
		/// <summary>
		/// Class code of the default concrete, the entry at index 3 of Concretes.
		/// </summary>
		public const string C30 = "Beton.C30";
		/// <summary>
		/// Referenced by the C35/45 entry in Concretes.
		/// </summary>
		public const string C35 = "Beton.C35";
		/// <summary>
		/// Referenced by the C40/50 entry in Concretes.
		/// </summary>
		public const string C40 = "Beton.C40";
		/// <summary>
		/// Equals the literal class code of the lean concrete entry, which does not reference this
		/// constant, so the two must be kept in step by hand.
		/// </summary>
		public const string LeanConcrete = "Beton.Grobeton";
	}

	/// <summary>All material definitions across all groups.</summary>
	public static IReadOnlyList<MaterialDefinition> All { get; } =
	[
		.. Concretes, .. Rebars, .. Steels, .. Masonry, .. Plasters, .. Screeds,
		.. Insulations, .. Waterproofings, .. Finishes, .. Boards,
		.. Timbers, .. GlassMetals, .. Fills, .. Roofs,
	];

	/// <summary>Finds a definition by Revit material name; null when unknown.</summary>
	public static MaterialDefinition? Find(string name) =>
		All.FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
}
