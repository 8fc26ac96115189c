/*
 * Moves calculation view settings between the Revit document and a CalculationViewSettings object,
 * with one view template per purpose in Purposes. Read turns each template it finds into a
 * CalculationViewStyle: scale, detail level, string category keys from CategoryMap, and wall
 * halftone. Write goes the other way. It builds a template when none is found, applies the style
 * and binds an area color fill scheme. It then applies the template to the plans whose names carry
 * the purpose's prefixes. During Write, Revit API failures are added to a notes list instead of
 * being thrown, so one rejected setting does not stop the remaining steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using GalveTec.Core.Regulation;

namespace GalveTec.Revit.Adapter.Services
{
    /// <summary>
    /// Hesap görünüm şablonlarını okur ve yazar: ölçek, ayrıntı düzeyi, kategori görünürlüğü,
    /// duvar yarım tonu ve alan renk düzeni.
    /// </summary>
    public static class CalculationViewTemplates
    {
        /// <summary>Kategori kimliği (kayıtlı anahtar, CalculationViewSettings.Categories) → yerleşik kategoriler.</summary>
        private static readonly IReadOnlyDictionary<string, BuiltInCategory[]> CategoryMap = new Dictionary<string, BuiltInCategory[]>
        {
            ["walls"] = new[] { BuiltInCategory.OST_Walls },
            ["doors"] = new[] { BuiltInCategory.OST_Doors },
            ["windows"] = new[] { BuiltInCategory.OST_Windows },
            ["stairs"] = new[] { BuiltInCategory.OST_Stairs },
            ["railings"] = new[] { BuiltInCategory.OST_StairsRailing },
            ["columns"] = new[] { BuiltInCategory.OST_Columns },
            ["structural_columns"] = new[] { BuiltInCategory.OST_StructuralColumns },
            ["floors"] = new[] { BuiltInCategory.OST_Floors },
            ["grids"] = new[] { BuiltInCategory.OST_Grids },
            ["rooms"] = new[] { BuiltInCategory.OST_Rooms },
            ["room_tags"] = new[] { BuiltInCategory.OST_RoomTags },
            ["furniture"] = new[] { BuiltInCategory.OST_Furniture, BuiltInCategory.OST_FurnitureSystems },
            ["plumbing"] = new[] { BuiltInCategory.OST_PlumbingFixtures },
            ["dimensions"] = new[] { BuiltInCategory.OST_Dimensions },
            ["spot_elevations"] = new[] { BuiltInCategory.OST_SpotElevations },
            ["sections"] = new[] { BuiltInCategory.OST_Sections },
            ["elevations"] = new[] { BuiltInCategory.OST_Elev }
        };

        /// <summary>Her zaman görünür kategoriler.</summary>
        private static readonly BuiltInCategory[] AlwaysVisible =
        {
            BuiltInCategory.OST_AreaTags,
            BuiltInCategory.OST_Levels,
            BuiltInCategory.OST_DetailComponents,
            BuiltInCategory.OST_Dimensions,
            BuiltInCategory.OST_SpecialityEquipment,
            BuiltInCategory.OST_Parts,
            BuiltInCategory.OST_CLines,
            BuiltInCategory.OST_ReferenceLines,
            BuiltInCategory.OST_ReferenceViewer,
            BuiltInCategory.OST_Areas,
            BuiltInCategory.OST_TextNotes,
            BuiltInCategory.OST_Lines,
            BuiltInCategory.OST_AreaSchemeLines
        };

        /// <summary>
        /// Read and Write both process purposes in this order; a purpose missing from this array is
        /// neither read nor written.
        /// </summary>
        private static readonly CalculationViewPurpose[] Purposes =
        {
            CalculationViewPurpose.Emsal, CalculationViewPurpose.ThirtyPercent, CalculationViewPurpose.Units
        };

        /// <summary>Şablonlardaki ölçek, ayrıntı düzeyi ve görünür kategorileri okur; şablonu
        /// olmayan amaç atlanır. Belgeye yazmaz.</summary>
        public static CalculationViewSettings Read(Document document)
        {
            // Set is called only for purposes whose template exists, so a purpose without a
            // template receives no style here.
            var settings = new CalculationViewSettings();
            foreach (var purpose in Purposes)
            {
                var template = CalculationAreas.FindTemplate(document, purpose);
                if (template == null) continue;
                // A scale of 0 or less reads as 100. Medium maps to Orta and Fine to Ince; every
                // other detail level, Coarse included, reads as Kaba.
                var style = new CalculationViewStyle
                {
                    Scale = template.Scale > 0 ? template.Scale : 100,
                    Detail = template.DetailLevel == ViewDetailLevel.Medium ? CalculationViewDetail.Orta
                        : template.DetailLevel == ViewDetailLevel.Fine ? CalculationViewDetail.Ince : CalculationViewDetail.Kaba
                };
                foreach (var entry in CategoryMap)
                {
                    // Only categories the template allows to be hidden count. For "furniture", if
                    // only OST_Furniture is hideable, the list holds one id. A key with no
                    // hideable category is skipped and never added to Visible, so it reads the
                    // same as hidden.
                    var categories = entry.Value.Select(c => new ElementId(c)).Where(id => SafeCanHide(template, id)).ToList();
                    if (categories.Count == 0) continue;
                    // Kümeden bir kategori görünürse anahtar görünür sayılır.
                    if (categories.Any(id => !template.GetCategoryHidden(id)))
                        style.Visible.Add(entry.Key);
                }
                var walls = new ElementId(BuiltInCategory.OST_Walls);
                // A template that cannot hide walls reads as not halftoned, whatever its overrides
                // hold.
                style.HalftoneWalls = SafeCanHide(template, walls) && template.GetCategoryOverrides(walls).Halftone;
                settings.Set(purpose, style);
            }
            return settings;
        }

        /// <summary>Ayarları şablonlara yazar; eksik şablonu kurar, renk düzenini bağlar ve önekli
        /// planlara şablonu uygular. Döner: bağlananlar ve notlar.</summary>
        public static (List<string> Bound, List<string> Notes) Write(Document document, CalculationViewSettings settings)
        {
            // bound receives readable summary lines and notes receives failures; the two are
            // returned together.
            var bound = new List<string>();
            var notes = new List<string>();
            // The units scheme is for the Units purpose and the gross scheme for all the others, as
            // selected below.
            var schemes = CalculationAreas.Schemes(document, notes);
            foreach (var purpose in Purposes)
            {
                var scheme = purpose == CalculationViewPurpose.Units ? schemes.units : schemes.gross;
                // CreateTemplate adds its own note and returns null on failure; the purpose is
                // then skipped entirely.
                var template = CalculationAreas.FindTemplate(document, purpose)
                               ?? CreateTemplate(document, purpose, scheme, notes);
                if (template == null) continue;
                Apply(document, template, settings.For(purpose), notes);
                BindColorScheme(document, template, purpose);
                // The scale is read back from the template after Apply, so a rejected scale shows
                // the template's previous value here.
                bound.Add($"{template.Name}: 1/{template.Scale}, {settings.For(purpose).Visible.Count} kategori görünür");
                // Önekli planlara şablon uygulanır; şablona bağlananlar listeye eklenir.
                foreach (var plan in new FilteredElementCollector(document)
                             .OfClass(typeof(ViewPlan)).Cast<ViewPlan>()
                             .Where(v => !v.IsTemplate && CalculationAreas.ViewPrefixes[purpose].Any(
                                 p => v.Name.StartsWith(p, StringComparison.Ordinal))))
                {
                    CalculationAreas.ApplyTemplate(document, plan, purpose, notes);
                    CalculationAreas.FitCrop(document, plan, notes);
                    // Only plans whose ViewTemplateId equals this template after ApplyTemplate are
                    // reported as bound.
                    if (plan.ViewTemplateId == template.Id)
                        bound.Add(plan.Name + " ← " + template.Name);
                }
            }
            return (bound, notes);
        }

        /// <summary>Ölçek ve ayrıntı düzeyi yazılır; kategori görünürlüğü ve duvar yarım tonu
        /// yalnız farklıysa değiştirilir.</summary>
        private static void Apply(Document document, View template, CalculationViewStyle style, List<string> notes)
        {
            // Each setter runs inside Try, so a rejected value becomes a note and the later steps
            // still run.
            Try(() => { template.Scale = style.Scale; }, notes, template.Name);
            Try(() => { template.DetailLevel = style.Detail == CalculationViewDetail.Orta ? ViewDetailLevel.Medium
                : style.Detail == CalculationViewDetail.Ince ? ViewDetailLevel.Fine : ViewDetailLevel.Coarse; },
                notes, template.Name);

            // Keys that CategoryMap does not know are dropped. Each known key expands to all of
            // its built-in categories; "furniture", for example, adds two ids.
            var visible = new HashSet<ElementId>(style.Visible
                .Where(CategoryMap.ContainsKey)
                .SelectMany(key => CategoryMap[key])
                .Select(c => new ElementId(c)));
            // OST_Dimensions is in both CategoryMap and AlwaysVisible, so dimensions stay shown
            // even when the "dimensions" key is absent from the style.
            var always = new HashSet<ElementId>(AlwaysVisible.Select(c => new ElementId(c)));
            foreach (Category category in document.Settings.Categories)
            {
                // Only model and annotation categories are touched; every other category type
                // keeps its current state in the template.
                if (category.CategoryType != CategoryType.Model && category.CategoryType != CategoryType.Annotation)
                    continue;
                if (!SafeCanHide(template, category.Id)) continue;
                var show = always.Contains(category.Id) || visible.Contains(category.Id);
                // A category that is already in the wanted state is not written, so an unchanged
                // template produces no set calls and no notes.
                if (template.GetCategoryHidden(category.Id) != !show)
                    Try(() => template.SetCategoryHidden(category.Id, !show), notes, template.Name);
            }
            var walls = new ElementId(BuiltInCategory.OST_Walls);
            if (SafeCanHide(template, walls))
            {
                // GetCategoryOverrides returns a settings object, and a change only takes effect
                // once it is passed back through SetCategoryOverrides. Only halftone is changed,
                // so other wall overrides are kept.
                var overrides = template.GetCategoryOverrides(walls);
                if (overrides.Halftone != style.HalftoneWalls)
                {
                    overrides.SetHalftone(style.HalftoneWalls);
                    Try(() => template.SetCategoryOverrides(walls, overrides), notes, template.Name);
                }
            }
        }

        /// <summary>Alan renk düzeni yalnız atanmamışken, amaca ait adlardan biriyle bağlanır;
        /// el ile atanan korunur.</summary>
        private static void BindColorScheme(Document document, View template, CalculationViewPurpose purpose)
        {
            var areas = new ElementId(BuiltInCategory.OST_Areas);
            // Any scheme already assigned to Areas, whoever set it, is left in place.
            if (template.GetColorFillSchemeId(areas) != ElementId.InvalidElementId)
                return;
            var names = CalculationAreas.SchemeNames[purpose];
            // Takes the first Areas color fill scheme whose name is one of the purpose's names;
            // when several match, collector order decides. If none is found the method returns
            // without a note.
            var scheme = new FilteredElementCollector(document)
                .OfClass(typeof(ColorFillScheme)).Cast<ColorFillScheme>()
                .FirstOrDefault(s => s.CategoryId == areas && names.Contains(s.Name));
            if (scheme == null)
                return;
            try { template.SetColorFillSchemeId(areas, scheme.Id); }
            catch (Autodesk.Revit.Exceptions.ApplicationException) { /* bağlanamazsa şablon olduğu gibi kalır */ }
        }

        /// <summary>Önekli bir plandan, yoksa en alçak katta kurulan geçici alan planından şablon
        /// kurar; geçici plan sonra silinir. Kurulamazsa null döner.</summary>
        private static View CreateTemplate(Document document, CalculationViewPurpose purpose, AreaScheme scheme, List<string> notes)
        {
            // A new template always takes the first configured name for the purpose.
            var templateName = CalculationAreas.TemplateNames[purpose][0];
            var prefixes = CalculationAreas.ViewPrefixes[purpose];
            // The first non-template plan whose name starts with one of the prefixes (ordinal,
            // case-sensitive comparison) becomes the source of the template's settings.
            var reference = new FilteredElementCollector(document)
                .OfClass(typeof(ViewPlan)).Cast<ViewPlan>()
                .FirstOrDefault(v => !v.IsTemplate && prefixes.Any(p => v.Name.StartsWith(p, StringComparison.Ordinal)));
            ViewPlan built = null;
            try
            {
                if (reference == null)
                {
                    // Without a reference plan, the temporary area plan is placed on the lowest
                    // level by elevation.
                    var level = new FilteredElementCollector(document)
                        .OfClass(typeof(Level)).Cast<Level>()
                        .OrderBy(l => l.Elevation).FirstOrDefault();
                    // A null scheme matters only here; when a reference plan exists, the scheme is
                    // not used.
                    if (scheme == null || level == null)
                    {
                        notes.Add($"{templateName}: alan şeması ya da kat bulunamadı; şablon kurulamadı.");
                        return null;
                    }
                    built = ViewPlan.CreateAreaPlan(document, scheme.Id, level.Id);
                    reference = built;
                }
                var template = reference.CreateViewTemplate();
                template.Name = templateName;
                return template;
            }
            catch (Autodesk.Revit.Exceptions.ApplicationException ex)
            {
                notes.Add($"{templateName}: şablon kurulamadı ({ex.Message}).");
                return null;
            }
            finally
            {
                // Runs on success, on failure and on the early null return. Only the temporary
                // area plan is deleted, never a reference plan that already existed. The
                // IsValidObject check skips a plan that is already gone.
                if (built != null && built.IsValidObject)
                    document.Delete(built.Id);
            }
        }

        /// <summary>
        /// An API exception is treated as "cannot hide", so callers skip that category instead of
        /// failing.
        /// </summary>
        private static bool SafeCanHide(View view, ElementId category)
        {
            try { return view.CanCategoryBeHidden(category); }
            catch (Autodesk.Revit.Exceptions.ApplicationException) { return false; }
        }

        /// <summary>
        /// Only Revit ApplicationException is caught, and it becomes a note of the form "owner:
        /// message"; any other exception type propagates to the caller.
        /// </summary>
        private static void Try(Action action, List<string> notes, string owner)
        {
            try { action(); }
            catch (Autodesk.Revit.Exceptions.ApplicationException ex) { notes.Add($"{owner}: {ex.Message}"); }
        }
    }
}
