/*
 * Tests MaterialLibrary and WallCatalog. Both build grouped library models from the built-in
 * catalogues and a list of names already in the project, resolve chosen keys to catalogue entries,
 * and look up wall types by name. The catalogue tests check the naming rules these lookups depend
 * on: a shared prefix, and names that are unique when case is ignored.
 */
using GalveTec.Core.Materials;
using GalveTec.Core.WallTypes;

namespace GalveTec.Tests;

public sealed class MaterialsAndWallsTests
{
    [Fact]
    public void MaterialLibrary_GroupsCatalogInFolderOrder_AndMarksProjectMaterialsIgnoringCase()
    {
        // The project name is given in lower case yet still marks the catalogue entry "WF_Beton
        // C30/37", so matching ignores case.
        var model = MaterialLibrary.Build("Malzemeler", ["wf_beton c30/37"]);

        Assert.Equal(MaterialCatalog.Groups.All.Select(g => g.Title), model.Groups.Select(g => g.Title));
        var concrete = model.Groups[0].Items.Single(i => i.Key == "WF_Beton C30/37");
        Assert.True(concrete.InProject);
        Assert.True(concrete.HasCutPattern);
        // The label drops the "WF_" prefix; the details string groups thousands with "." and uses
        // "," as the decimal sign.
        Assert.Equal("Beton C30/37", concrete.Label);
        Assert.Equal("ρ 2.500 kg/m³ · λ 2,5 W/mK · c 1.000 J/kgK · E 32.000 MPa · fck 30", concrete.Details);
        Assert.EndsWith("fy 420", model.Groups[1].Items[0].Details);
        Assert.Equal(1, model.Groups.Sum(g => g.Items.Count(i => i.InProject)));
    }

    [Fact]
    public void MaterialLibrary_ResolvesChosenKeysAndDropsUnknownOnes()
    {
        // The unknown key is dropped, and the lower-case key resolves to the catalogue's own
        // spelling.
        var resolved = MaterialLibrary.Resolve(["WF_Beton C30/37", "WF_Yok", "wf_donatı b420c"]);

        Assert.Equal(["WF_Beton C30/37", "WF_Donatı B420C"], resolved.Select(m => m.Name));
    }

    [Fact]
    public void Catalogues_NamesArePrefixedAndUnique_SoEveryKeyResolves()
    {
        Assert.All(MaterialCatalog.All, m => Assert.StartsWith(MaterialCatalog.Prefix, m.Name));
        // The count of names that stay distinct when case is ignored equals the total count, so
        // every case-insensitive lookup has one answer; the wall catalogue holds exactly 50 types.
        Assert.Equal(MaterialCatalog.All.Count, MaterialCatalog.All.Select(m => m.Name).Distinct(StringComparer.OrdinalIgnoreCase).Count());
        Assert.Equal(50, WallCatalog.All.Count);
        Assert.Equal(WallCatalog.All.Count, WallCatalog.All.Select(w => w.Name).Distinct(StringComparer.OrdinalIgnoreCase).Count());
    }

    [Fact]
    public void WallLibrary_ListsTypesByGroupWithLayerSummary_AndMarksProjectTypes()
    {
        var model = WallCatalog.BuildLibrary("Duvar Tipleri", ["wf_tuğla 13.5 - sıva 3+3"]);

        Assert.Equal(["İç Duvar", "Tuğla", "Gazbeton", "Bims", "Dış Duvar", "Perde", "Bodrum Perdesi"], model.Groups.Select(g => g.Title));
        var brick = model.Groups[1].Items.Single(i => i.InProject);
        Assert.Equal("Tuğla 13.5 - Sıva 3+3", brick.Label);
        // The total of 19.5 cm is 3 + 13.5 + 3, and the "*" marks the core layer.
        Assert.StartsWith("çekirdek 13.5 · toplam 19.5 cm · Sıva Kireç-Çimento 3 + *Kagir Tuğla Yatay Delikli 13.5 + Sıva Kireç-Çimento 3", brick.Details);
    }

    [Fact]
    public void WallCatalog_FindsLayeredExteriorAndStructuralTypes()
    {
        // Find ignores case. The insulated wall's 290 mm total is 200 mm more than 90 mm of other
        // layers, and an unknown name returns null.
        var insulated = WallCatalog.Find("WF_Gazbeton 20 - Mantolama EPS 5")!;
        var shear = WallCatalog.Find("wf_perde 25 c30")!;

        Assert.Equal((290d, 200d, WallUse.Exterior), (insulated.TotalThicknessMm, insulated.CoreThicknessMm, insulated.Use));
        Assert.Equal("WF_Beton C30/37", Assert.Single(shear.Layers).Material.Name);
        Assert.True(shear.Structural);
        Assert.Null(WallCatalog.Find("WF_Perde 25 C20"));
    }
}
