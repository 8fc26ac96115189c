/*
 * Writes a material definition into a Revit document, reusing any material with the same name,
 * matched case-insensitively, or creating it. Write sets colour, class and source text, picks a
 * cut pattern, then hands off to the structural and thermal writers. Hatch definitions become
 * drafting fill patterns reused by name. Each asset is overwritten in place when the material's
 * current property set has the expected name; otherwise a new set is created under a unique name
 * and assigned. Every call modifies the document, so it needs an open Revit transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using GalveTec.Core.Materials;

namespace GalveTec.Revit.Adapter.Services;

/// <summary>
/// <see cref="MaterialDefinition"/> şemasını canlı belgeye yazar: renk, kesit deseni, yapısal ve ısıl
/// assetler. Aynı ad ikinci kez gelince mevcut Material yerinde güncellenir.
/// </summary>
public static class MaterialWriter
{
    /// <summary>Malzeme kaynağı metninin yazıldığı yerleşik parametre.</summary>
    const BuiltInParameter SourceParameter = (BuiltInParameter)(-1010103);

    /// <summary>Tanımdan Material üretir/günceller.</summary>
    public static Material Write(Document document, MaterialDefinition definition)
    {
        // Material.Create returns only an id, so the element is fetched back. A second Write with
        // the same name, even in different case, updates the found material instead of adding one.
        Material material = Find(document, definition.Name)
            ?? (Material)document.GetElement(Material.Create(document, definition.Name));

        material.Color = ToColor(definition.Shading);
        material.MaterialClass = definition.MaterialClass;
        // The null-conditional skips the source text when the material has no such parameter.
        material.get_Parameter(SourceParameter)?.Set(definition.Source);

        // The result is null for any other fill kind, for a Hatch fill with no hatch definition,
        // and for a solid fill when the document has no solid drafting pattern.
        var cutForegroundPattern = definition.Cut switch
        {
            CutFill.SolidFill => SolidDraftingFill(document),
            CutFill.Hatch when definition.Hatch is { } hatch => EnsureHatch(document, hatch),
            _ => null,
        };
        if (cutForegroundPattern is not null)
        {
            material.CutForegroundPatternId = cutForegroundPattern.Id;
            material.CutForegroundPatternColor = ToColor(definition.CutColor);
        }
        else
        {
            // Clearing here matters on re-writes: a material that earlier had a cut pattern loses
            // it when the new definition yields none.
            material.CutForegroundPatternId = ElementId.InvalidElementId;
        }

        // Both writers read the thermal density, so a given density ends up on the structural
        // asset as well as the thermal one.
        WriteStructural(document, material, definition);
        WriteThermal(document, material, definition);
        return material;
    }

    /// <summary>Adına göre (büyük/küçük harf duyarsız) mevcut malzeme.</summary>
    public static Material? Find(Document document, string name) =>
        new FilteredElementCollector(document).OfClass(typeof(Material)).Cast<Material>()
            .FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Çizim (Drafting-target) katı dolgu deseni; yoksa null.
    /// Kesilmiş yüzeyi renkle boyamanın Revit karşılığı budur: CutForegroundPatternColor bunun içindir.
    /// </summary>
    public static FillPatternElement? SolidDraftingFill(Document document) =>
        new FilteredElementCollector(document).OfClass(typeof(FillPatternElement)).Cast<FillPatternElement>()
            .FirstOrDefault(f => f.GetFillPattern() is { } p && p.IsSolidFill
                && p.Target == FillPatternTarget.Drafting);

    /// <summary>
    /// Hatch tanımından Drafting hedefli çizgi deseni üretir/günceller. Uzunluklar mm'den feet'e,
    /// açılar dereceden radyana çevrilir.
    /// </summary>
    public static FillPatternElement EnsureHatch(Document document, HatchPattern hatch)
    {
        // The pattern is built before the lookup so that an existing pattern is replaced whole
        // with the new grids. The lookup matches only drafting patterns, so a model pattern with
        // the same name is not touched.
        FillPattern pattern = BuildPattern(hatch);
        FillPatternElement? existing = FillPatternElement.GetFillPatternElementByName(
            document, FillPatternTarget.Drafting, hatch.Name);
        if (existing is not null)
        {
            existing.SetFillPattern(pattern);
            return existing;
        }

        return FillPatternElement.Create(document, pattern);
    }

    /// <summary>Çizgi ailelerinden Drafting hedefli tek desen kurar; her aile bir ızgaradır.</summary>
    static FillPattern BuildPattern(HatchPattern hatch)
    {
        var grids = new List<FillGrid>();
        foreach (HatchLine line in hatch.Lines)
        {
            // Each grid is placed by rotating the perpendicular offset: (-sin, cos) is the unit
            // normal to the line direction (cos, sin). At 90 degrees the lines run along V and the
            // origin moves to (-offset, 0).
            double angle = line.AngleDegrees * Math.PI / 180d;
            double originOffset = UnitConversion.MmToFeet(line.OffsetMm);
            var grid = new FillGrid
            {
                Angle = angle,
                Origin = new UV(-Math.Sin(angle) * originOffset, Math.Cos(angle) * originOffset),
                Offset = UnitConversion.MmToFeet(line.SpacingMm),
                Shift = UnitConversion.MmToFeet(line.ShiftMm),
            };
            // A family with no dashes gets no segments and draws continuous lines.
            if (line.DashesMm.Count > 0)
            {
                grid.SetSegments(line.DashesMm.Select(UnitConversion.MmToFeet).ToList());
            }

            grids.Add(grid);
        }

        // ToView keeps the hatch aligned to the view rather than to the host face.
        var pattern = new FillPattern(hatch.Name, FillPatternTarget.Drafting, FillPatternHostOrientation.ToView);
        pattern.SetFillGrids(grids);
        return pattern;
    }

    static void WriteStructural(Document document, Material material, MaterialDefinition definition)
    {
        StructuralProperties? structural = definition.Structural;
        // A definition without structural data leaves whatever structural asset the material
        // already has.
        if (structural is null)
        {
            return;
        }

        // Concrete maps to the concrete asset class; every other kind is written as metal.
        var asset = new StructuralAsset(
            AssetName(definition, "Fiziksel"),
            structural.Kind == StructuralKind.Concrete
                ? StructuralAssetClass.Concrete
                : StructuralAssetClass.Metal)
        {
            Behavior = StructuralBehavior.Isotropic,
        };
        asset.SetYoungModulus(Mpa(structural.YoungModulus));
        asset.SetPoissonRatio(structural.Poisson);
        asset.SetShearModulus(Mpa(structural.ShearModulus));
        asset.SetThermalExpansionCoefficient(UnitUtils.ConvertToInternalUnits(
            structural.ThermalExpansion, UnitTypeId.InverseDegreesCelsius));

        if (definition.Thermal.Density is { } density)
        {
            asset.Density = UnitUtils.ConvertToInternalUnits(density, UnitTypeId.KilogramsPerCubicMeter);
        }

        // For concrete, Strength is the compressive strength and TensileStrength is ignored. For
        // other kinds, Strength is the yield stress, and the tensile strength is set only if
        // present.
        if (structural.Kind == StructuralKind.Concrete)
        {
            if (structural.Strength is { } fcu)
            {
                asset.ConcreteCompression = Mpa(fcu);
            }
        }
        else
        {
            if (structural.Strength is { } fy)
            {
                asset.MinimumYieldStress = Mpa(fy);
            }

            if (structural.TensileStrength is { } fu)
            {
                asset.MinimumTensileStrength = Mpa(fu);
            }
        }

        // The set is overwritten only when its name equals the computed "Name (Fiziksel)" exactly,
        // case included. Otherwise a new property set is created and assigned, and the previously
        // assigned set stays in the document.
        if (document.GetElement(material.StructuralAssetId) is PropertySetElement properties
            && properties.Name == asset.Name)
        {
            properties.SetStructuralAsset(asset);
            return;
        }

        asset.Name = UniqueAssetName(document, asset.Name);
        PropertySetElement created = PropertySetElement.Create(document, asset);
        material.SetMaterialAspectByPropertySet(MaterialAspect.Structural, created.Id);
    }

    static void WriteThermal(Document document, Material material, MaterialDefinition definition)
    {
        ThermalProperties thermal = definition.Thermal;
        // With no thermal values at all, any existing thermal asset on the material is left as it
        // is.
        if (thermal.Density is null && thermal.Conductivity is null && thermal.SpecificHeat is null)
        {
            return;
        }

        var asset = new ThermalAsset(
            AssetName(definition, "Isıl"),
            ThermalMaterialType.Solid)
        {
            Behavior = StructuralBehavior.Isotropic,
        };
        if (thermal.Conductivity is { } conductivity)
        {
            asset.ThermalConductivity = UnitUtils.ConvertToInternalUnits(
                conductivity, UnitTypeId.WattsPerMeterKelvin);
        }

        if (thermal.SpecificHeat is { } specificHeat)
        {
            asset.SpecificHeat = UnitUtils.ConvertToInternalUnits(
                specificHeat, UnitTypeId.JoulesPerKilogramDegreeCelsius);
        }

        if (thermal.Density is { } density)
        {
            asset.Density = UnitUtils.ConvertToInternalUnits(density, UnitTypeId.KilogramsPerCubicMeter);
        }

        // Same rule as for the structural asset: an exact name match updates in place, anything
        // else creates and assigns a new set.
        if (document.GetElement(material.ThermalAssetId) is PropertySetElement properties
            && properties.Name == asset.Name)
        {
            properties.SetThermalAsset(asset);
            return;
        }

        asset.Name = UniqueAssetName(document, asset.Name);
        PropertySetElement created = PropertySetElement.Create(document, asset);
        material.SetMaterialAspectByPropertySet(MaterialAspect.Thermal, created.Id);
    }

    /// <summary>
    /// Asset adı belgedeki property set'lerle çakışırsa sonuna sıradaki boş numara eklenir.
    /// </summary>
    static string UniqueAssetName(Document document, string name)
    {
        // Names are collected once and compared ignoring case, matching how the document treats
        // property set names here.
        HashSet<string> taken = new FilteredElementCollector(document)
            .OfClass(typeof(PropertySetElement))
            .Select(e => e.Name)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (!taken.Contains(name))
        {
            return name;
        }

        // Numbering starts at 2. If "Steel (Isıl)" and "Steel (Isıl) 2" are taken, the result is
        // "Steel (Isıl) 3". The loop ends because the set of taken names is finite.
        for (int suffix = 2; ; suffix++)
        {
            string candidate = $"{name} {suffix}";
            if (!taken.Contains(candidate))
            {
                return candidate;
            }
        }
    }

    /// <summary>Asset adı ayrı property set namespace'i de taşır (Fiziksel/Isıl).</summary>
    static string AssetName(MaterialDefinition definition, string aspect) =>
        $"{definition.Name} ({aspect})";

    /// <summary>
    /// Converts megapascals to Revit internal units; every stress and modulus goes through here.
    /// </summary>
    static double Mpa(double value) => UnitUtils.ConvertToInternalUnits(value, UnitTypeId.Megapascals);

    static Color ToColor(Rgb rgb) => new(rgb.R, rgb.G, rgb.B);
}
