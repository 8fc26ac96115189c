/*
 * Builds an editable finish table with one row per normalized room name and keeps it in step with
 * the settings. The table plans the scoped rooms, resolves each row's floor, wall and ceiling,
 * counts that row's rooms the plan changes, picks a floor hatch and rebuilds the dropdown choices.
 * A row's setters store nothing themselves: they call Edit, which writes an override into the
 * shared settings and runs Refresh, and Refresh pushes the new values back through
 * RoomFinishRow.Update, which raises PropertyChanged. The Changed event fires once at the end of
 * every Refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace GalveTec.Core.RoomFinishes
{
    public sealed class RoomFinishRow : INotifyPropertyChanged
    {
        internal RoomFinishRow(RoomFinishTable table, string name, int count)
        {
            _table = table;
            Name = name;
            Count = count;
        }

        private readonly RoomFinishTable _table;
        private FinishSource _source;
        private int _changes;
        private FinishHatch? _floorHatch;
        private string _floor = "";
        private string _wall = "";
        private string _ceiling = "";
        private IReadOnlyList<string> _ruleKeywords = Array.Empty<string>();

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; }
        public int Count { get; }

        public string Floor
        {
            get => _floor;
            // The displayed value changes only after the table's Refresh calls Update; a value
            // that canonicalizes to the current one does nothing.
            set => _table.Edit(this, FinishField.Floor, value);
        }

        public string Wall
        {
            get => _wall;
            set => _table.Edit(this, FinishField.Wall, value);
        }

        public string Ceiling
        {
            get => _ceiling;
            set => _table.Edit(this, FinishField.Ceiling, value);
        }

        public FinishSource Source => _source;

        public bool IsManual => _source == FinishSource.Override;

        public bool IsUnmatched => _source == FinishSource.None;

        public IReadOnlyList<string> RuleKeywords => _ruleKeywords;

        public int Changes => _changes;

        public FinishHatch? FloorHatch => _floorHatch;

        /// <summary>
        /// Any field other than Floor or Wall reads as Ceiling.
        /// </summary>
        public string Get(FinishField field) => field switch
        {
            FinishField.Floor => _floor,
            FinishField.Wall => _wall,
            _ => _ceiling
        };

        /// <summary>
        /// Null finish values become "" so the UI never binds to null, and notifications are raised
        /// only for values that really differ.
        /// </summary>
        internal void Update(FinishResolution target, int changes, FinishHatch? floorHatch)
        {
            Set(ref _floor, target.Floor ?? "", nameof(Floor));
            Set(ref _wall, target.Wall ?? "", nameof(Wall));
            Set(ref _ceiling, target.Ceiling ?? "", nameof(Ceiling));

            if (_source != target.Source)
            {
                _source = target.Source;
                Raise(nameof(Source));
                Raise(nameof(IsManual));
                Raise(nameof(IsUnmatched));
            }

            // RuleKeywords is always re-raised, even when the same rule matched again.
            _ruleKeywords = target.Rule?.Keywords ?? Array.Empty<string>();
            Raise(nameof(RuleKeywords));

            if (_changes != changes)
            {
                _changes = changes;
                Raise(nameof(Changes));
            }

            if (_floorHatch != floorHatch)
            {
                _floorHatch = floorHatch;
                Raise(nameof(FloorHatch));
            }
        }

        private void Set(ref string field, string value, string property)
        {
            if (field == value)
            {
                return;
            }

            field = value;
            Raise(property);
        }

        private void Raise(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }

    public sealed class RoomFinishTable
    {
        private readonly RoomFinishSettings _settings;
        private readonly RoomFinishProject _project;

        /// <summary>
        /// Keyed by row instance; lists every project room merged into that row, whether or not it
        /// is in scope.
        /// </summary>
        private readonly Dictionary<RoomFinishRow, List<RoomInput>> _roomsByRow;

        /// <summary>
        /// One row per room name (names equal after normalization share a row, spelled as the
        /// first room has it), sorted by name with Turkish rules; then the first Refresh.
        /// </summary>
        public RoomFinishTable(RoomFinishSettings settings, RoomFinishProject project)
        {
            _settings = settings;
            _project = project;
            _roomsByRow = new Dictionary<RoomFinishRow, List<RoomInput>>();
            Rows = new ObservableCollection<RoomFinishRow>();
            // Rooms are grouped by ordinal comparison of their normalized names and ordered by the
            // first room's spelling, using Turkish culture and ignoring case.
            var groups = project.Rooms
                .GroupBy(room => Normalize(room.RoomName), StringComparer.Ordinal)
                .OrderBy(group => group.First().RoomName, StringComparer.Create(Turkish, true));
            foreach (var group in groups)
            {
                var rooms = group.ToList();
                var row = new RoomFinishRow(this, rooms[0].RoomName, rooms.Count);
                _roomsByRow[row] = rooms;
                Rows.Add(row);
            }

            // Runs once here so Plan, HatchPlan and the choice lists are set before any caller
            // reads them.
            Refresh();
        }

        public event EventHandler Changed;

        public ObservableCollection<RoomFinishRow> Rows { get; }

        public RoomFinishPlan Plan { get; private set; }

        public FinishPatternPlan HatchPlan { get; private set; }

        public RoomFinishProject Project => _project;

        public IReadOnlyList<string> FloorChoices { get; private set; }
        public IReadOnlyList<string> WallChoices { get; private set; }
        public IReadOnlyList<string> CeilingChoices { get; private set; }

        public IReadOnlyList<string> Choices(FinishField field) => field switch
        {
            FinishField.Floor => FloorChoices,
            FinishField.Wall => WallChoices,
            _ => CeilingChoices
        };

        public int ScopedRoomCount { get; private set; }

        public void Refresh()
        {
            // Only the parsed rule list is used; the second tuple item is ignored.
            var rules = RoomFinishPlanner.ParseRules(_settings.Rules).Item1;

            // With OnlySelected, the plan covers only rooms whose key is in SelectedKeys, while
            // the hatch plan and the rows still take all project rooms.
            var scopedRooms = _settings.OnlySelected
                ? _project.Rooms.Where(room => _project.SelectedKeys.Contains(room.Key)).ToList()
                : _project.Rooms.ToList();
            Plan = RoomFinishPlanner.Plan(scopedRooms, _settings);
            HatchPlan = FinishPatternPlanner.Plan(_project.Rooms, Plan, _settings);

            ScopedRoomCount = scopedRooms.Count;

            // A row's Changes is the number of its rooms whose key appears among the plan's
            // assignments; for example, three BANYO rooms with two of them assigned give 2.
            var changedKeys = Plan.Assignments
                .Select(a => a.Key)
                .ToHashSet(StringComparer.Ordinal);

            var floorMap = _settings.Patterns
                .Where(p => Normalize(p.Material).Length > 0)
                .GroupBy(p => Normalize(p.Material), StringComparer.Ordinal)
                .ToDictionary(g => g.Key, g => g.First().Hatch, StringComparer.Ordinal);

            foreach (var row in Rows)
            {
                // The row is resolved by name, so every room merged into it shows the same target.
                var target = RoomFinishPlanner.Resolve(row.Name, _settings, rules);
                var changed = _roomsByRow[row].Count(r => changedKeys.Contains(r.Key));

                // Hatch is null when the resolved floor is null or does not match a pattern key; a
                // floor that normalizes like SERAMİK gets the Grid hatch.
                FinishHatch? hatch = target.Floor is { } floor
                    && floorMap.TryGetValue(Normalize(floor), out var found)
                        ? found
                        : null;

                row.Update(target, changed, hatch);
            }

            // Choices are rebuilt after the rows are updated, so Canonical uses the lists from the
            // previous Refresh until this point.
            FloorChoices = CollectChoices(FinishField.Floor, rules);
            WallChoices = CollectChoices(FinishField.Wall, rules);
            CeilingChoices = CollectChoices(FinishField.Ceiling, rules);

            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called only from a row's property setters. Blank input clears the field, and any other
        /// input is first matched to an existing choice spelling.
        /// </summary>
        internal void Edit(RoomFinishRow row, FinishField field, string value)
        {
            string target;
            if (System.String.IsNullOrWhiteSpace(value))
            {
                target = "";
            }
            else
            {
                target = Canonical(field, value);
            }

            if (target == row.Get(field))
            {
                return;
            }

            // When a row gets its first override, it copies all three values the row currently
            // shows, so the fields not being edited are pinned at their present rule values
            // instead of being left empty.
            var existing = FindOverride(row.Name);

            if (existing == null)
            {
                existing = new FinishOverride
                {
                    Name = row.Name,
                    Floor = row.Floor,
                    Wall = row.Wall,
                    Ceiling = row.Ceiling
                };

                _settings.Overrides.Add(existing);
            }

            switch (field)
            {
                case FinishField.Floor:
                    existing.Floor = target;
                    break;
                case FinishField.Wall:
                    existing.Wall = target;
                    break;
                default:
                    existing.Ceiling = target;
                    break;
            }

            // Refresh resolves the row again with the new override and raises the PropertyChanged
            // notifications.
            Refresh();
        }

        public void ResetToRule(RoomFinishRow row)
        {
            var key = Normalize(row.Name);

            // Every override whose name normalizes to this row's name is removed; if none match,
            // no Refresh runs and Changed is not raised.
            if (_settings.Overrides.RemoveAll(o => Normalize(o.Name) == key) > 0)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Returns the spelling of the first choice whose normalized form matches, otherwise the
        /// trimmed input upper-cased with Turkish rules; for example, "laminat" becomes "LAMİNAT"
        /// when no choice matches.
        /// </summary>
        public string Canonical(FinishField field, string value)
        {
            var clean = (value ?? string.Empty).Trim();
            if (clean.Length == 0)
            {
                return string.Empty;
            }

            var key = Normalize(clean);
            return Choices(field)
                .FirstOrDefault(choice => Normalize(choice) == key)
                ?? clean.ToUpper(Turkish);
        }

        private FinishOverride FindOverride(string name)
        {
            var key = Normalize(name);
            return _settings.Overrides.FirstOrDefault(o => Normalize(o.Name) == key);
        }

        private List<string> CollectChoices(FinishField field, IReadOnlyList<FinishRule> rules)
        {
            // Only floors draw on pattern materials. Sources are concatenated in order of
            // precedence, patterns, rules, overrides and then every project room's current value,
            // so when two values normalize alike, the earlier source's spelling is kept.
            IEnumerable<string> values = field switch
            {
                FinishField.Floor => _settings.Patterns.Select(p => p.Material)
                    .Concat(rules.Select(r => r.Floor))
                    .Concat(_settings.Overrides.Select(o => o.Floor))
                    .Concat(_project.Rooms.Select(r => r.CurrentFloor)),

                FinishField.Wall => rules.Select(r => r.Wall)
                    .Concat(_settings.Overrides.Select(o => o.Wall))
                    .Concat(_project.Rooms.Select(r => r.CurrentWall)),

                _ => rules.Select(r => r.Ceiling)
                    .Concat(_settings.Overrides.Select(o => o.Ceiling))
                    .Concat(_project.Rooms.Select(r => r.CurrentCeiling))
            };

            // Values are trimmed, blanks are dropped, one value per normalized key is kept, and
            // the rest are sorted with Turkish culture ignoring case.
            return values
                .Select(value => (value ?? string.Empty).Trim())
                .Where(value => value.Length > 0)
                .GroupBy(Normalize, StringComparer.Ordinal)
                .Select(group => group.First())
                .OrderBy(value => value, StringComparer.Create(Turkish, true))
                .ToList();
        }

        private static readonly CultureInfo Turkish = CultureInfo.GetCultureInfo("tr-TR");

        /// <summary>
        /// Rows, overrides, patterns and choices all compare through this one normalization, so
        /// they agree on which names and materials are equal.
        /// </summary>
        private static string Normalize(string text) => FinishText.Normalize(text);
    }
}
