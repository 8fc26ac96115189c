/*
 * Assigns floor, wall and ceiling finish text to placed rooms by their names, then optionally
 * draws the floor finish as a plan hatch and switches room tag types. PrepareSettings fills the
 * settings with the placed rooms, the current selection, the room tag types and facts about the
 * active view, for the editor. Execute must run BuildPlan first: it stores the room lookup and
 * hatch plan in instance fields that the rest of Execute reads. Finish values are written before
 * the hatch and tags, and a single unwritable room makes Execute return a failure before any hatch
 * or tag work.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using GalveTec.Contracts.Commands;
using GalveTec.Contracts.Localization;
using GalveTec.Core.RoomFinishes;
using GalveTec.Revit.Adapter.Framework;
using GalveTec.Revit.Adapter.Services;

namespace GalveTec.Revit.Adapter.Commands
{
    /// <summary>
    /// Oda adı → kaplama eşleme komutu. Hesap rule/tabloyla Core.RoomFinishes'te;
    /// burada Room/Color-Schema yazımı, Color Fill hatch ve etiket tipi var.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public sealed class RoomFinishCommand : GalveTecExternalCommand
    {
        public override string Id => "galvetec.room-finishes";
        public override LocalizedText DisplayName => new LocalizedText("Mahal Kaplamaları", "Room Finishes");
        public override LocalizedText Description => new LocalizedText(
            "Projedeki mahal adlarına döşeme/duvar/tavan kaplaması verir ve döşeme kaplamasını planda taramayla gösterir.",
            "Assigns floor/wall/ceiling finishes to the room names in the project and shows the floor finish as a hatch in plan.");
        public override string TabKey => "galvetec.mimari";
        public override string PanelKey => "mimari.mahaller";
        public override string IconKey => "room_finishes";
        /// <summary>
        /// The editor works on a RoomFinishSettings instance, which every method here casts the
        /// settings object to.
        /// </summary>
        public override Type SettingsType => typeof(RoomFinishSettings);
        public override string? EditorKey => "room-finishes";
        public override bool PersistsEditorSettings => true;

        /// <summary>
        /// Set by BuildPlan and cleared by Execute right after reading, so one run's hatch plan is
        /// not carried into the next.
        /// </summary>
        private FinishPatternPlan? _hatchPlan;
        /// <summary>
        /// Maps a room's Key (its element id value as a string) to the room, holding only in-scope
        /// rooms; Execute looks up every assignment here.
        /// </summary>
        private Dictionary<string, Autodesk.Revit.DB.Architecture.Room>? _roomsByKey;

        public override void PrepareSettings(ICommandContext context, object settings)
        {
            var revit = (IRevitCommandContext)context;
            var document = revit.Document;
            var settingsOfCommand = (RoomFinishSettings)settings;
            var floorParameter = FloorParameterOf(settingsOfCommand);
            var inputs = new List<RoomInput>();
            var unplaced = 0;
            // Rooms without a location or with no area are only counted, so the editor can report
            // them, and are never offered as inputs.
            foreach (var room in AllRooms(document))
            {
                if (!IsPlaced(room))
                {
                    unplaced++;
                    continue;
                }

                inputs.Add(ToInput(room, floorParameter));
            }

            // Ids become strings the same way RoomInput.Key is built, so id 12345 becomes "12345"
            // and matches a room's key; without a UI document the set is empty.
            var selection = revit.UiDocument?.Selection.GetElementIds()
                .Select(id => id.Value.ToString())
                .ToHashSet(StringComparer.Ordinal) ?? new HashSet<string>();
            var activeView = revit.UiDocument?.ActiveView;
            // Tag choices are reset each time, so tag-type choices are not carried over from
            // earlier settings.
            settingsOfCommand.TagChoices = new List<RoomFinishTagChoice>();
            // Offers every room tag type keyed by UniqueId with a "Family / Type" label, sorted by
            // label regardless of case.
            settingsOfCommand.TagTypes = new FilteredElementCollector(document)
                .OfCategory(BuiltInCategory.OST_RoomTags)
                .WhereElementIsElementType()
                .OfType<ElementType>()
                .Select(type => new RoomFinishTagType(type.UniqueId, $"{type.FamilyName} / {type.Name}"))
                .OrderBy(type => type.Label, StringComparer.CurrentCultureIgnoreCase)
                .ToList();

            // The last argument is true only when the active view is a plan view of the floor-plan
            // type; with no active view the name is empty and the flag is false.
            settingsOfCommand.Project = new RoomFinishProject(
                inputs,
                selection,
                unplaced,
                activeView?.Name ?? "",
                activeView is ViewPlan && activeView.ViewType == ViewType.FloorPlan);
        }

        /// <summary>
        /// Returning null means this command gives no preview before execution.
        /// </summary>
        public override PreviewResult? Preview(ICommandContext context, object settings) => null;

        public override ExecutionResult Execute(ICommandContext context, object settings)
        {
            var settingsOfCommand = (RoomFinishSettings)settings;
            var revit = (IRevitCommandContext)context;
            // Must come before the next lines: BuildPlan fills _hatchPlan and _roomsByKey, which
            // are read here.
            var plan = BuildPlan(revit, settingsOfCommand);
            var hatchPlan = _hatchPlan;
            _hatchPlan = null;
            var roomsByKey = _roomsByKey!;
            var floorParameter = FloorParameterOf(settingsOfCommand);

            var unwritten = new List<string>();

            foreach (var assignment in plan.Assignments)
            {
                var room = roomsByKey[assignment.Key];
                // The && chain stops at the first failed write, so if the floor value cannot be
                // set the wall and ceiling values are not tried; a null value counts as success
                // and leaves that parameter as it is.
                var ok = TrySet(room, floorParameter, assignment.NewFloor)
                         && TrySet(room, (BuiltInParameter)(-1006904), assignment.NewWall)
                         && TrySet(room, (BuiltInParameter)(-1006905), assignment.NewCeiling);
                if (!ok)
                {
                    unwritten.Add(assignment.RoomName);
                }
            }

            // Any unwritten room ends the run with a failure listing the room names, and the hatch
            // and tag steps are skipped.
            if (unwritten.Count > 0)
            {
                return ExecutionResult.Fail(new LocalizedText(
                    "Kaplama parametresi yazılamadı (salt okunur/eksik): " + string.Join(", ", unwritten) + ". Hiçbir değişiklik yapılmadı.",
                    "Finish parameter could not be written (read-only/missing): " + string.Join(", ", unwritten) + ". No changes were made."), null);
            }

            // Hatch errors do not stop the command; they come back as warnings in the outcome.
            var colorOutcome = ApplyHatch(revit, settingsOfCommand, hatchPlan);

            // ApplyTags can throw when a matched tag type cannot be used; that exception is not
            // caught here and leaves Execute.
            var tagWarnings = ApplyTags(revit, settingsOfCommand);
            // Change lines list each room as "name: before → after", then the hatch changes, then
            // the tag changes.
            var changes = plan.Assignments.Select(a => $"{a.RoomName}: {a.BeforeSummary} → {a.AfterSummary}")
                .Concat(colorOutcome.Changes)
                .Concat(tagWarnings)
                .ToList();
            // With 5 assignments, 2 unchanged and 0 unmatched the English text reads "5 rooms
            // updated; 2 already correct."; Errors is set only when the hatch step returned
            // warnings.
            return ExecutionResult.Ok(
                    new LocalizedText(
                        $"{plan.Assignments.Count} mahal güncellendi; {plan.UnchangedRooms.Count} mahal zaten doğruydu"
                        + (plan.UnmatchedRooms.Count > 0 ? $", {plan.UnmatchedRooms.Count} mahal kurala uymadı." : "."),
                        $"{plan.Assignments.Count} rooms updated; {plan.UnchangedRooms.Count} already correct"
                        + (plan.UnmatchedRooms.Count > 0 ? $", {plan.UnmatchedRooms.Count} rooms matched no rule." : ".")),
                    changes,
                    plan.UnchangedRooms.ToList())
                with { Errors = colorOutcome.Warnings.Count > 0 ? colorOutcome.Warnings : null };
        }

        private static FinishColorScheme.Outcome ApplyHatch(IRevitCommandContext context, RoomFinishSettings settings, FinishPatternPlan? plan)
        {
            // With hatching off nothing is touched and an empty outcome is returned.
            if (settings.HatchMode == FinishHatchMode.Off)
            {
                return new FinishColorScheme.Outcome(Array.Empty<string>(), Array.Empty<string>());
            }

            var document = context.Document;
            // A SubTransaction can only start inside an open Revit transaction, so this relies on
            // one already being open around Execute.
            using var tx = new SubTransaction(document);
            tx.Start();
            try
            {
                var outcome = FinishColorScheme.Apply(
                    document,
                    context.UiDocument?.ActiveView,
                    FloorParameterOf(settings),
                    plan,
                    settings.HatchMode,
                    context.Language);
                tx.Commit();
                return outcome;
            }
            catch (Exception ex)
            {
                // Only the hatch work is rolled back; finish values written earlier stay, and the
                // error becomes a warning in the user's language.
                if (tx.HasStarted() && !tx.HasEnded())
                {
                    tx.RollBack();
                }

                return new FinishColorScheme.Outcome(Array.Empty<string>(),
                    [L(context,
                        "Kaplama taraması kurulamadı; kaplama değerleri yine de yazıldı. (" + ex.Message + ")",
                        "The finish hatch could not be set up; finish values were still written. (" + ex.Message + ")")]);
            }
        }

        // Aktif görünüşteki mahal etiketlerinin tipi, mahal adına göre seçilen etiket tipine çevrilir.
        private static List<string> ApplyTags(IRevitCommandContext context, RoomFinishSettings settings)
        {
            var changes = new List<string>();
            // Choices with an empty TypeKey mean no tag type was picked; if none has a key, no tag
            // is looked at.
            if (!settings.TagChoices.Any(choice => choice.TypeKey.Length > 0))
            {
                return changes;
            }

            var document = context.Document;
            var activeView = context.UiDocument?.ActiveView;
            if (activeView is null)
            {
                return changes;
            }

            // As in BuildPlan, the scope is the selected room ids, so a tag is kept by the id of
            // its room, not by the tag's own id.
            var selected = settings.OnlySelected
                ? context.UiDocument!.Selection.GetElementIds().ToHashSet()
                : null;

            // Only tags placed in the active view are collected.
            var tags = new FilteredElementCollector(document, activeView.Id)
                .OfCategory(BuiltInCategory.OST_RoomTags)
                .WhereElementIsNotElementType()
                .OfType<RoomTag>()
                .ToList();

            foreach (var tag in tags)
            {
                // Tags on linked rooms are skipped.
                if (tag.IsTaggingLink) continue;
                var room = tag.Room;
                if (room is null || !IsPlaced(room)) continue;
                if (selected != null && !selected.Contains(room.Id)) continue;

                // The room is matched by the text of the parameter cast from -1006900, the same
                // value ToInput passes as the room name.
                var name = ReadText(room, (BuiltInParameter)(-1006900));
                var matched = RoomFinishTags.TypeFor(name, settings.TagChoices);
                if (matched is null) continue;

                // TagTypes offers UniqueIds as keys, and the matched key is resolved through
                // document.GetElement; a missing type or one the tag cannot take throws rather
                // than being skipped.
                var wanted = document.GetElement(matched) as ElementType;
                if (wanted is null || !tag.IsValidType(wanted.Id))
                {
                    throw new InvalidOperationException($"Mahal etiketi tipi kullanılamıyor: {name}. İşlem geri alındı.");
                }

                // Tags already of the wanted type are not changed and are not reported.
                if (tag.GetTypeId() != wanted.Id)
                {
                    tag.ChangeTypeId(wanted.Id);
                    changes.Add(L(context, $"{name}: etiket → {wanted.FamilyName} / {wanted.Name}", $"{name}: tag → {wanted.FamilyName} / {wanted.Name}"));
                }
            }

            return changes;
        }

        private RoomFinishPlan BuildPlan(IRevitCommandContext context, RoomFinishSettings settings)
        {
            var document = context.Document;
            var floorParameter = FloorParameterOf(settings);

            // With OnlySelected off this stays null and every placed room is in scope.
            var selectedIds = settings.OnlySelected
                ? context.UiDocument!.Selection.GetElementIds().ToHashSet()
                : null;

            // Kaplama planı yalnız kapsamdaki (seçili) mahaller için, tarama planı ise
            // projedeki tüm yerleşik mahaller için kurulur.
            var allInputs = new List<RoomInput>();
            var inScope = new List<RoomInput>();
            // A new dictionary is made on each call, so rooms from an earlier run never stay in
            // the lookup.
            _roomsByKey = new Dictionary<string, Autodesk.Revit.DB.Architecture.Room>();
            foreach (var room in AllRooms(document))
            {
                if (!IsPlaced(room))
                {
                    continue;
                }

                var input = ToInput(room, floorParameter);
                allInputs.Add(input);
                if (selectedIds == null || selectedIds.Contains(room.Id))
                {
                    inScope.Add(input);
                    _roomsByKey[input.Key] = room;
                }
            }

            // The finish plan covers only in-scope rooms, while the hatch plan gets every placed
            // room together with that plan.
            var scopePlan = RoomFinishPlanner.Plan(inScope, settings);
            _hatchPlan = FinishPatternPlanner.Plan(allInputs, scopePlan, settings);
            return scopePlan;
        }

        private static IEnumerable<Autodesk.Revit.DB.Architecture.Room> AllRooms(Document document) =>
            new FilteredElementCollector(document)
                .OfCategory(BuiltInCategory.OST_Rooms)
                .WhereElementIsNotElementType()
                .OfType<Autodesk.Revit.DB.Architecture.Room>();

        /// <summary>
        /// Both a missing location and a zero or negative area mark a room as not placed.
        /// </summary>
        private static bool IsPlaced(Autodesk.Revit.DB.Architecture.Room room) => room.Location is not null && room.Area > 0;

        /// <summary>
        /// Field order is key, name, floor value, wall value, ceiling value, then the value of the
        /// parameter cast from -1006901; missing parameters read as empty strings.
        /// </summary>
        private static RoomInput ToInput(Autodesk.Revit.DB.Architecture.Room room, BuiltInParameter floorParameter) => new(
            room.Id.Value.ToString(),
            ReadText(room, (BuiltInParameter)(-1006900)),
            ReadText(room, floorParameter),
            ReadText(room, (BuiltInParameter)(-1006904)),
            ReadText(room, (BuiltInParameter)(-1006905)),
            ReadText(room, (BuiltInParameter)(-1006901)));

        /// <summary>
        /// Only the FloorFinish target uses the parameter cast from -1006903; any other target
        /// value uses the one cast from -1006906.
        /// </summary>
        private static BuiltInParameter FloorParameterOf(RoomFinishSettings settings) =>
            settings.FloorTarget != FloorFinishTarget.FloorFinish
                ? (BuiltInParameter)(-1006906)
                : (BuiltInParameter)(-1006903);

        /// <summary>
        /// A missing parameter and a parameter with no string both give "".
        /// </summary>
        private static string ReadText(Autodesk.Revit.DB.Architecture.Room room, BuiltInParameter builtInParameter) => room.get_Parameter(builtInParameter)?.AsString() ?? "";

        private static bool TrySet(Autodesk.Revit.DB.Architecture.Room room, BuiltInParameter builtInParameter, string? value)
        {
            // Null means "leave unchanged", so it counts as success without touching the
            // parameter.
            if (value is null)
            {
                return true;
            }

            var parameter = room.get_Parameter(builtInParameter);
            // A missing or read-only parameter reports failure, which makes Execute fail the whole
            // run.
            if (parameter is null || parameter.IsReadOnly)
            {
                return false;
            }

            // The result of Parameter.Set is passed back, so a rejected value also counts as a
            // failed write.
            return parameter.Set(value);
        }

        /// <summary>
        /// Only the Turkish language gives the Turkish text; any other language gives the English
        /// one.
        /// </summary>
        private static string L(ICommandContext context, string tr, string en) =>
            context.Language != AppLanguage.Turkish ? en : tr;
    }
}
