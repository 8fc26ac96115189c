/*
 * Renames the grids of a Revit view or selection in the order of their position, previewing the
 * result and then applying it. BuildPlan gathers straight grids as planner inputs and every other
 * grid in the document as names to avoid, and hands both to GridNamingPlanner. It also fills a
 * shared id-keyed element map that Execute later uses to find each grid by its key. Preview stores
 * the plan it builds, and Execute consumes that plan and clears it. The renames are applied in
 * passes so that no step assigns a name another grid still holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Geometry;
using GalveTec.Contracts.Localization;
using GalveTec.Core.GridNaming;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Revit.Adapter.Commands
{
    [Transaction(TransactionMode.Manual)]
    public sealed class GridNamingCommand : GalveTecExternalCommand
    {
        /// <summary>
        /// Plan built by the last Preview, kept so Execute applies exactly what was shown; Execute
        /// sets it back to null after taking it, so a later run without a preview rebuilds it.
        /// </summary>
        private GridNamingPlan _plan;
        /// <summary>
        /// Rebuilt on every BuildPlan call and never cleared. It maps the string form of an element
        /// id to the element, for both eligible grids and all other grids, so any key the planner
        /// returns can be looked up in Execute.
        /// </summary>
        private Dictionary<string, Element> _elementsByKey;

        public override string Id => "galvetec.grid-naming";

        public override LocalizedText DisplayName =>
            new LocalizedText("Aks İsimlendirme", "Grid Naming");

        public override LocalizedText Description =>
            new LocalizedText(
                "Düşey veya yatay aksları konumlarına göre sıralayıp yeniden adlandırır.",
                "Sorts vertical or horizontal grids by position and renames them.");

        public override string TabKey => "galvetec.mimari";
        public override string PanelKey => "mimari.aks-kat";
        public override string IconKey => "axis";
        public override Type SettingsType => typeof(GridNamingSettings);

        public override CommandAvailability Availability =>
            new CommandAvailability(true, false, ViewKind.PlanLike, true, false);

        public override PreviewResult Preview(ICommandContext context, object settings)
        {
            var current = (GridNamingSettings)settings;
            var warnings = new List<string>();
            // Warnings collected while building the plan (skipped arc grids) are shown together
            // with the plan-level warnings added below.
            _plan = BuildPlan((IRevitCommandContext)context, current, warnings);

            // Normal renames are listed first, and rows whose name stays the same get an
            // "unchanged" note; conflict renames follow with their own note.
            var rows = _plan.Renames
                .Select(r => new PreviewRow(
                    L(context, "Aks " + r.CurrentName, "Grid " + r.CurrentName),
                    r.CurrentName,
                    r.NewName,
                    r.CurrentName == r.NewName ? L(context, "değişmiyor", "unchanged") : null))
                .Concat(_plan.ConflictRenames.Select(r => new PreviewRow(
                    L(context, "Aks " + r.CurrentName, "Grid " + r.CurrentName),
                    r.CurrentName,
                    r.NewName,
                    L(context, "çakışan aks, son ek verilecek", "conflicting grid, will be suffixed"))))
                .ToList();

            if (!_plan.IsValid)
            {
                warnings.Add(ErrorMessage(_plan.Error).Get(context.Language));
            }

            // A collision with no conflict renames planned means Execute will refuse to run, so
            // the user is told before applying; this is the same condition Execute checks.
            if (_plan.ConflictingNames.Count > 0 && _plan.ConflictRenames.Count == 0)
            {
                warnings.Add(L(context,
                    "Yeni adlar başka aksların mevcut adlarıyla çakışıyor: " + string.Join(", ", _plan.ConflictingNames) +
                        ". Uygulama başarısız olur; '_eski' son eki seçeneğini açın veya o aksları önce yeniden adlandırın.",
                    "New names collide with existing names of other grids: " + string.Join(", ", _plan.ConflictingNames) +
                        ". Applying will fail; enable the '_eski' suffix option or rename those grids first."));
            }

            if (_plan.ConflictRenames.Count > 0)
            {
                warnings.Add(L(context,
                    "Son ek verilen akslar, diğer grubu isimlendirdiğinizde kalıcı adlarını alır.",
                    "Suffixed grids get their final names when you rename the other group."));
            }

            // Names the grids that belong to the other orientation group and are left as they are.
            if (_plan.OtherOrientationNames.Count > 0)
            {
                warnings.Add(L(context,
                    "Diğer gruptaki akslar dokunulmadan kalacak: " + string.Join(", ", _plan.OtherOrientationNames),
                    "Grids in the other group are left untouched: " + string.Join(", ", _plan.OtherOrientationNames)));
            }

            // A null warning list is passed when nothing was collected, rather than an empty one.
            return new PreviewResult(DisplayName, rows, warnings.Count > 0 ? warnings : null);
        }

        public override ExecutionResult Execute(ICommandContext context, object settings)
        {
            var revitContext = (IRevitCommandContext)context;
            // Without a prior Preview the plan is built here, and its warnings go into a list that
            // is then dropped, so they are never shown.
            var plan = _plan ?? BuildPlan(revitContext, (GridNamingSettings)settings, new List<string>());
            _plan = null;

            if (!plan.IsValid)
            {
                return ExecutionResult.Fail(ErrorMessage(plan.Error));
            }

            // Stops before any element is touched when new names collide with existing ones and no
            // suffixed conflict renames are planned.
            if (plan.ConflictingNames.Count > 0 && plan.ConflictRenames.Count == 0)
            {
                return ExecutionResult.Fail(new LocalizedText(
                    "Yeni adlar mevcut aks adlarıyla çakışıyor: " + string.Join(", ", plan.ConflictingNames) +
                        ". Hiçbir değişiklik yapılmadı. Ayarlardan '_eski' son eki seçeneğini açabilirsiniz.",
                    "New names collide with existing grid names: " + string.Join(", ", plan.ConflictingNames) +
                        ". No changes were made. You can enable the '_eski' suffix option in settings."));
            }

            // Depends on the map filled by the same BuildPlan call that produced the plan, either
            // in Preview or just above.
            var elements = _elementsByKey;
            // Grids that already have their target name are left out of both renaming passes and
            // only counted as already correct.
            var toApply = plan.Renames.Where(r => r.NewName != r.CurrentName).ToList();
            var alreadyCorrect = plan.Renames
                .Where(r => r.NewName == r.CurrentName)
                .Select(r => r.CurrentName)
                .ToList();

            try
            {
                // Phase 1: independent names for the grids that need a "_eski" suffix.
                foreach (var rename in plan.ConflictRenames)
                {
                    elements[rename.Key].Name = rename.NewName;
                }

                // Phase 2: move every renaming grid to a unique temporary name first so none
                // holds a target name while another grid moves onto it.
                var nonce = Guid.NewGuid().ToString("N").Substring(0, 8);
                // For example, swapping A and B: setting A to "B" directly would clash with grid
                // B. Instead A becomes GalveTec_x_0 and B becomes GalveTec_x_1, and then the final
                // pass sets "B" and "A". The random 8-character nonce keeps these temporary names
                // from matching an existing grid name.
                for (var i = 0; i < toApply.Count; i++)
                {
                    elements[toApply[i].Key].Name = $"GalveTec_{nonce}_{i}";
                }

                // By this point each grid being renamed holds a temporary name, so a target can
                // only clash with grids outside the plan.
                foreach (var rename in toApply)
                {
                    elements[rename.Key].Name = rename.NewName;
                }
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException ex)
            {
                // The Revit ArgumentException thrown when a name is rejected is logged and turned
                // into a failed result instead of propagating.
                context.LogError("Aks adı uygulanamadı (ad çakışması olası).", ex);
                return ExecutionResult.Fail(new LocalizedText(
                    "Aks adları uygulanamadı: yeni adlar mevcut adlarla çakışıyor. Hiçbir değişiklik yapılmadı.",
                    "Grid names could not be applied: new names collide with existing names. No changes were made."));
            }

            // Conflict renames are listed before the normal renames, each written as "old → new".
            var changes = plan.ConflictRenames.Concat(toApply)
                .Select(r => r.CurrentName + " → " + r.NewName)
                .ToList();

            return ExecutionResult.Ok(
                new LocalizedText(
                    $"{toApply.Count} aks yeniden adlandırıldı, {alreadyCorrect.Count} aks zaten doğruydu" +
                        (plan.ConflictRenames.Count > 0 ? $", {plan.ConflictRenames.Count} çakışan aksa son ek verildi." : "."),
                    $"{toApply.Count} grids renamed, {alreadyCorrect.Count} already correct" +
                        (plan.ConflictRenames.Count > 0 ? $", {plan.ConflictRenames.Count} conflicting grids suffixed." : ".")),
                changes,
                alreadyCorrect);
        }

        private GridNamingPlan BuildPlan(IRevitCommandContext context, GridNamingSettings settings, List<string> warnings)
        {
            var document = context.Document;

            // With OnlySelected, non-grid elements in the selection are dropped by OfType;
            // otherwise the grids come from the active view only.
            IEnumerable<Grid> grids = settings.OnlySelected
                ? context.UiDocument.Selection.GetElementIds()
                    .Select(document.GetElement)
                    .OfType<Grid>()
                : new FilteredElementCollector(document, document.ActiveView.Id)
                    .OfCategory(BuiltInCategory.OST_Grids)
                    .OfClass(typeof(Grid))
                    .Cast<Grid>();

            var inputs = new List<GridInput>();
            var skipped = new List<string>();
            _elementsByKey = new Dictionary<string, Element>();

            foreach (var grid in grids)
            {
                // Only straight grids are planned, because the planner receives a two-point
                // Line2D. Arc grids and any other curve types are recorded by name for the
                // warning.
                if (!(grid.Curve is Line line))
                {
                    skipped.Add(grid.Name);
                    continue;
                }

                // The element id value in string form is the key shared by the planner inputs, the
                // planner output and the element map.
                var key = grid.Id.Value.ToString();
                _elementsByKey[key] = grid;
                inputs.Add(new GridInput(
                    key,
                    grid.Name,
                    new Line2D(
                        UnitConversion.ToPoint2DMm(line.GetEndPoint(0)),
                        UnitConversion.ToPoint2DMm(line.GetEndPoint(1)))));
            }

            // Revit does not allow a grid to be renamed onto the name of any other grid in the
            // document, so every other grid's name is passed to the planner as well.
            var allNamedElements = new List<NamedElement>();
            // Collects every grid instance in the whole document, not just the active view,
            // because a new name may collide with a grid that is not visible here.
            foreach (var element in new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Grids).WhereElementIsNotElementType())
            {
                var key = element.Id.Value.ToString();
                if (_elementsByKey.ContainsKey(key))
                {
                    continue; // Already considered above as an eligible grid.
                }

                // These grids are added to the map as well, so that renames the planner returns
                // for them (such as suffixed conflicts) can be applied.
                _elementsByKey[key] = element;
                allNamedElements.Add(new NamedElement(key, element.Name));
            }

            if (skipped.Count > 0)
            {
                warnings.Add(L(context,
                    "Yay biçimli akslar atlandı: " + string.Join(", ", skipped),
                    "Arc-shaped grids were skipped: " + string.Join(", ", skipped)));
            }

            // Planning itself, including ordering and conflict detection, happens in
            // GridNamingPlanner; this method only supplies the inputs and the names to avoid.
            return GridNamingPlanner.Plan(inputs, allNamedElements, settings);
        }

        private static LocalizedText ErrorMessage(GridNamingError error)
        {
            // Any error value not listed below falls through to a generic unknown-error message.
            switch (error)
            {
                case GridNamingError.NoTargetGrids:
                    return new LocalizedText(
                        "Seçilen grupta isimlendirilecek aks bulunamadı.",
                        "No grids to rename in the chosen group.");
                case GridNamingError.InvalidStartValue:
                    return new LocalizedText(
                        "Başlangıç değeri geçersiz: pozitif bir sayı veya atlanmayan harflerden oluşan bir değer girin.",
                        "Invalid start value: enter a positive number or letters that are not skipped.");
                default:
                    return new LocalizedText("Bilinmeyen hata.", "Unknown error.");
            }
        }

        /// <summary>
        /// Turkish text is returned only when the context language is Turkish; every other language
        /// gets the English text.
        /// </summary>
        private static string L(ICommandContext context, string tr, string en) =>
            context.Language == AppLanguage.Turkish ? tr : en;
    }
}
