/*
 * Gathers regulation-engine input from a Revit document: parcel values from project information,
 * placed rooms with their largest boundary ring and a gross offset per edge, levels with optional
 * gross areas taken from floors, and a parking count. Collect is the entry point. It reads the
 * room boundary location once and passes it to OuterLoop and OffsetOf, so one setting decides both
 * how segments are extracted and how wall share is computed. A single notes list goes through
 * every helper, so unmatched area kinds, unreadable boundaries and levels without floors are
 * reported instead of dropped. Rooms and levels are keyed by their element id as text, so a room's
 * LevelKey equals the Key of its RegulationLevel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using GalveTec.Contracts;
using GalveTec.Contracts.Geometry;
using GalveTec.Core.ProjectInfo;
using GalveTec.Core.Regulation;

namespace GalveTec.Revit.Adapter.Services;

/// <summary>
/// Regülasyon motoru girdilerini Revit'ten toplar: parsel, mahaller + brüt duvar payı,
/// döşeme alanları, katlar ve otopark sayısı. Mahal sınırı konumu
/// (<c>RoomBoundaryLocation</c>) projeden okunup <b>açıkça</b> geçilir.
/// Ofset geometriden: segmentin öbür yanındaki mahal <c>GetRoomAtPoint</c> ile bulunur.
/// </summary>
public static class RegulationCollector
{
    /// <summary>
    /// Exact square feet to square metre factor. Revit reports both room.Area and
    /// HOST_AREA_COMPUTED in square feet, and both are converted with it.
    /// </summary>
    private const double SquareFeetToM2 = 0.09290304;

    /// <summary>
    /// Levels are collected before the room loop because the room loop uses the level keys to drop
    /// rooms whose level was not collected.
    /// </summary>
    public static Collected Collect(Document document, RegulationProfile profile, LevelGrossSource grossSource)
    {
        var notes = new List<string>();

        // Taban parametreleri yazma sözlüğüyle aynı adlardan okunur.
        var information = document.ProjectInformation;
        // Missing or non-text parameters reach the parsers as empty strings through Shared, never
        // as null.
        var parcel = new RegulationParcel(
            AreaText.Parse(Shared(information, ParcelParameters.Alan)),
            AreaText.ParseRatio(Shared(information, ParcelParameters.Taks)),
            AreaText.Parse(Shared(information, ParcelParameters.Kaks)));

        // Read once per collection, so each room's outer loop uses the same location, and any
        // caveat for it is noted only once.
        var boundary = RoomBoundary(document, notes);

        var rooms = PlacedRooms(document).ToList();

        var levels = CollectLevels(document, grossSource, rooms, notes);
        var levelKeys = levels.Select(l => l.Key).ToHashSet();

        var regulationRooms = new List<RegulationRoom>();
        var roomsByKey = new Dictionary<string, Room>();
        foreach (var room in rooms)
        {
            string levelKey = room.LevelId.Value.ToString();
            // When at least one level is marked as a building storey, rooms on unmarked levels are
            // skipped here. They appear neither in the engine input nor in roomsByKey.
            if (!levelKeys.Contains(levelKey)) continue;

            string key = room.Id.Value.ToString();
            // Lets callers map engine results back to Revit rooms through the same key given to
            // RegulationRoom.
            roomsByKey[key] = room;

            string kindText = UnitParameters.Text(room, UnitParameters.AreaKind);
            string? kindKey = KindKey(profile, kindText);
            // A note is added only when non-empty kind text fails to match the profile. Empty text
            // gives a null kind key without a note.
            if (kindText.Length > 0 && kindKey == null)
                notes.Add($"{RoomLabel(room)}: '{kindText}' alan türü profilde yok; adına göre değerlendirildi.");

            // Zero or negative bedroom values mean no override.
            int bedrooms = UnitParameters.Integer(room, UnitParameters.Bedrooms);

            regulationRooms.Add(new RegulationRoom(
                Key: key,
                Name: room.get_Parameter(BuiltInParameter.ROOM_NAME)?.AsString() ?? room.Name,
                LevelKey: levelKey,
                UnitNo: NullIfEmpty(UnitParameters.Text(room, UnitParameters.UnitNo)),
                UnitKind: UnitKinds.KeyOf(UnitParameters.Text(room, UnitParameters.UnitKind)),
                KindKey: kindKey,
                NetAreaM2: room.Area * SquareFeetToM2,
                OuterLoop: OuterLoop(document, room, boundary, notes),
                BedroomOverride: bedrooms > 0 ? bedrooms : null,
                Block: NullIfEmpty(UnitParameters.Text(room, UnitParameters.Block)),
                Entrance: NullIfEmpty(UnitParameters.Text(room, UnitParameters.Entrance))));
        }

        // Counts parking instances, not types. A count of zero is passed as null.
        int parkingCount = new FilteredElementCollector(document)
            .OfCategory(BuiltInCategory.OST_Parking).WhereElementIsNotElementType().GetElementCount();

        return new Collected(
            new RegulationInput(parcel, levels, regulationRooms, parkingCount > 0 ? parkingCount : null),
            roomsByKey, notes);
    }

    /// <summary>Alan türü anahtarı: anahtarla (<c>veranda</c>) ya da etiketle
    /// (<c>VERANDA</c>) eşleşir.</summary>
    public static string? KindKey(RegulationProfile profile, string? text)
    {
        // Null, empty or whitespace text has no kind. The key is compared ordinally ignoring case,
        // and the label with current-culture case folding. For example, " veranda " is trimmed and
        // matches the key, and "VERANDA" matches the label. The first kind in profile order wins.
        if (string.IsNullOrWhiteSpace(text)) return null;
        string trimmed = text!.Trim();
        return profile.Kinds.FirstOrDefault(k =>
            string.Equals(k.Key, trimmed, StringComparison.OrdinalIgnoreCase)
            || string.Equals(k.Label, trimmed, StringComparison.CurrentCultureIgnoreCase))
            ?.Key;
    }

    /// <summary>
    /// Rooms with no location (unplaced) or zero area are filtered out, so every room later has a
    /// point and an area.
    /// </summary>
    public static IEnumerable<Room> PlacedRooms(Document document) =>
        new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Rooms)
            .WhereElementIsNotElementType().OfType<Room>()
            .Where(room => room.Area > 0 && room.Location != null);

    /// <summary>Mahal numarası + adı; numara yoksa yalnız ad.</summary>
    public static string RoomLabel(Room room)
    {
        string? number = room.get_Parameter(BuiltInParameter.ROOM_NUMBER)?.AsString();
        string name = room.get_Parameter(BuiltInParameter.ROOM_NAME)?.AsString() ?? room.Name;
        // For example, number "101" and name "Salon" give "101 Salon". A blank number gives just
        // "Salon".
        return !string.IsNullOrWhiteSpace(number) ? $"{number} {name}" : name;
    }

    private static List<RegulationLevel> CollectLevels(
        Document document, LevelGrossSource grossSource, List<Room> rooms, List<string> notes)
    {
        // Sorted by elevation, so the Order ordinal assigned below rises from the lowest level.
        var allLevels = new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Levels)
            .WhereElementIsNotElementType().Cast<Level>().OrderBy(level => level.Elevation).ToList();

        // Bina katı olarak işaretli level'lar; hiçbiri yoksa hepsi kat sayılır.
        var buildingStoreys = allLevels.Where(IsBuildingStorey).ToList();
        var levels = buildingStoreys.Count > 0 ? buildingStoreys : allLevels;

        // Checks every placed room, including rooms on levels that are later excluded.
        bool hasBlocks = rooms.Any(r => UnitParameters.Text(r, UnitParameters.Block).Length > 0);
        // With any other gross source the dictionary stays empty, so every GrossAreaM2 is null and
        // no per-level note is written.
        var floorAreas = grossSource == LevelGrossSource.Floors
            ? FloorAreasByLevel(document, rooms, hasBlocks, notes)
            : new Dictionary<ElementId, Dictionary<string, double>>();

        var result = new List<RegulationLevel>();
        int ordinal = 0;
        foreach (var level in levels)
        {
            double elevationMm = UnitConversion.FeetToMm(level.Elevation);
            var blocksOnLevel = floorAreas.GetValueOrDefault(level.Id);
            // Sums all blocks on the level, including the "" entry for floors not tied to a single
            // block.
            double? grossM2 = blocksOnLevel is { Count: > 0 } ? blocksOnLevel.Values.Sum() : null;
            if (grossSource == LevelGrossSource.Floors && grossM2 == null)
                notes.Add($"{level.Name}: kata bağlı döşeme yok; kat brütü mahal toplamından alındı.");

            result.Add(new RegulationLevel(
                Key: level.Id.Value.ToString(),
                Name: level.Name,
                Kind: LevelKindDetector.Detect(level.Name, elevationMm),
                Order: ordinal++,
                GrossAreaM2: grossM2,
                GrossByBlock: hasBlocks && blocksOnLevel is { Count: > 0 } ? blocksOnLevel : null));
        }
        return result;
    }

    /// <summary>
    /// A level without the storey parameter counts as a storey, as does a value of 1. Any other
    /// value excludes it.
    /// </summary>
    private static bool IsBuildingStorey(Level level) =>
        level.get_Parameter(BuiltInParameter.LEVEL_IS_BUILDING_STORY)?.AsInteger() is null or 1;

    /// <summary>Kata (ve varsa bloğa) göre döşeme alanları; döşemesi olmayan katın
    /// brütü mahal toplamından düşer (sessizlik yok — not).</summary>
    private static Dictionary<ElementId, Dictionary<string, double>> FloorAreasByLevel(
        Document document, List<Room> rooms, bool hasBlocks, List<string> notes)
    {
        var result = new Dictionary<ElementId, Dictionary<string, double>>();
        var roomsByLevel = rooms.GroupBy(r => r.LevelId).ToDictionary(g => g.Key, g => g.ToList());

        foreach (var floor in new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_Floors)
                     .WhereElementIsNotElementType().OfType<Floor>())
        {
            // Floors with a missing or non-positive computed area add nothing.
            double areaFeet = floor.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED)?.AsDouble() ?? 0;
            if (areaFeet <= 0) continue;

            string block = hasBlocks
                ? BlockOfFloor(floor, roomsByLevel.GetValueOrDefault(floor.LevelId) ?? [], notes)
                : "";
            if (!result.TryGetValue(floor.LevelId, out var levelBlocks))
                result[floor.LevelId] = levelBlocks = new Dictionary<string, double>(StringComparer.CurrentCultureIgnoreCase);
            // Accumulates per level and block. For example, two 1000 sq ft floors in block A give
            // 2 × 92.90304 = 185.80608 m².
            levelBlocks[block] = levelBlocks.GetValueOrDefault(block) + areaFeet * SquareFeetToM2;
        }
        return result;
    }

    private static string BlockOfFloor(Floor floor, List<Room> roomsOnLevel, List<string> notes)
    {
        try
        {
            // Assigns a floor to a block by testing which rooms' location points project inside
            // one of its top faces.
            var topFaces = HostObjectUtils.GetTopFaces(floor)
                .Select(reference => floor.GetGeometryObjectFromReference(reference) as Face)
                .OfType<Face>().ToList();
            if (topFaces.Count == 0 || roomsOnLevel.Count == 0) return "";

            var blocks = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
            foreach (var room in roomsOnLevel)
            {
                if (room.Location is not LocationPoint { Point: { } point }) continue;
                // Project returns null when the point cannot be projected onto the face. Such
                // faces are not counted as containing the room.
                if (!topFaces.Any(face => face.Project(point) is { } projection
                                          && face.IsInside(projection.UVPoint))) continue;

                // A room with an empty Block adds "", so a floor holding both blocked and
                // unblocked rooms has two values.
                blocks.Add(UnitParameters.Text(room, UnitParameters.Block));
            }
            // Exactly one distinct block assigns the floor to it. No matching rooms, or rooms from
            // several blocks, make it a common floor ("").
            return blocks.Count == 1 ? blocks.First() : "";
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException exception)
        {
            // A Revit error during the geometry query is noted, and the floor falls back to
            // common.
            notes.Add($"Döşeme {floor.Id.Value}: bloğu bulunamadı ({exception.Message}); ortak döşeme sayıldı.");
            return "";
        }
    }

    /// <summary>Projenin mahal sınırı konumu; motorun uyarısı varsa notlara eklenir,
    /// sessizce kabul edilmez.</summary>
    public static RoomBoundaryLocation RoomBoundary(Document document, List<string> notes)
    {
        var revitValue = AreaVolumeSettings.GetAreaVolumeSettings(document)
            .GetSpatialElementBoundaryLocation(SpatialElementType.Room);
        // Any boundary location other than the three listed, including Finish, maps to Finish.
        var location = revitValue switch
        {
            SpatialElementBoundaryLocation.Center => RoomBoundaryLocation.Center,
            SpatialElementBoundaryLocation.CoreBoundary => RoomBoundaryLocation.CoreBoundary,
            SpatialElementBoundaryLocation.CoreCenter => RoomBoundaryLocation.CoreCenter,
            _ => RoomBoundaryLocation.Finish
        };
        // WallShare decides whether this location needs a caveat. If it returns one, it is added
        // to the notes.
        if (WallShare.Caveat(location) is { } caveat) notes.Add(caveat);
        return location;
    }

    /// <summary>
    /// Inverse of the mapping in RoomBoundary. Both fall back to Finish, so the four values
    /// round-trip unchanged.
    /// </summary>
    public static SpatialElementBoundaryLocation Revit(RoomBoundaryLocation location) =>
        location switch
        {
            RoomBoundaryLocation.Center => SpatialElementBoundaryLocation.Center,
            RoomBoundaryLocation.CoreBoundary => SpatialElementBoundaryLocation.CoreBoundary,
            RoomBoundaryLocation.CoreCenter => SpatialElementBoundaryLocation.CoreCenter,
            _ => SpatialElementBoundaryLocation.Finish
        };

    /// <summary>En büyük mahal sınırı halkasının kenarları + segment başına brüt ofseti.
    /// Sınır okunamazsa not düşülür ve boş liste döner.</summary>
    public static IReadOnlyList<RoomEdge> OuterLoop(
        Document document, Room room, RoomBoundaryLocation boundary, List<string> notes)
    {
        try
        {
            var loops = room.GetBoundarySegments(new SpatialElementBoundaryOptions
            {
                SpatialElementBoundaryLocation = Revit(boundary)
            });
            if (loops == null || loops.Count == 0) return [];

            // The ring with the largest absolute area is taken as the outer one. Rings with fewer
            // than three tessellated points cannot form a polygon and are skipped.
            var outer = loops
                .Select(loop => (loop, points: Tessellate(loop)))
                .Where(loop => loop.points.Count >= 3)
                .OrderByDescending(loop => Math.Abs(SignedArea(loop.points)))
                .FirstOrDefault();
            // If no loop has 3 or more points, the default tuple from FirstOrDefault has a null loop, and
            // an empty edge list is returned.
            if (outer.loop == null) return [];

            // With the shoelace sum in SignedArea, a positive area means the ring runs
            // counter-clockwise. OffsetOf uses this to choose the outward normal.
            bool counterClockwise = SignedArea(outer.points) > 0;
            // If the phase parameter is missing, or its element is not a Phase, phase is null and
            // OffsetOf queries rooms without a phase.
            var phase = document.GetElement(
                    room.get_Parameter(BuiltInParameter.ROOM_PHASE)?.AsElementId() ?? ElementId.InvalidElementId)
                as Phase;
            // A room without a level uses elevation 0 as the base for the probe height.
            double probeZ = (room.Level?.Elevation ?? 0) + 1; // 1 ft yukarı — tabandan ölçme yok

            var edges = new List<RoomEdge>();
            foreach (var segment in outer.loop)
            {
                // One offset is computed per boundary segment and shared by every edge tessellated
                // from that segment.
                double offset = OffsetOf(document, room, segment, counterClockwise, phase, probeZ, boundary);
                var polyline = segment.GetCurve().Tessellate();
                // A segment tessellated into n points yields n−1 edges, converted to millimetres.
                for (int i = 0; i + 1 < polyline.Count; i++)
                    edges.Add(new RoomEdge(UnitConversion.ToPoint2DMm(polyline[i]),
                        UnitConversion.ToPoint2DMm(polyline[i + 1]), offset));
            }
            return edges;
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException exception)
        {
            // With an empty edge list the room gets no wall allowance, as the note states.
            notes.Add($"{RoomLabel(room)}: sınır okunamadı ({exception.Message}); brüt = net alındı.");
            return [];
        }
    }

    /// <summary>Segmentin duvarına göre brüt ofset (mm). Duvar kalınlığının ötesinde,
    /// halkanın dış yanında bir yoklama noktası alınır; orada başka bir mahal varsa
    /// duvar paylaşılmış sayılır.</summary>
    private static double OffsetOf(Document document, Room room, BoundarySegment segment,
        bool counterClockwise, Phase? phase, double probeZ, RoomBoundaryLocation boundary)
    {
        // Boundary elements that are not walls, such as room separation lines, get no gross
        // offset.
        if (document.GetElement(segment.ElementId) is not Wall wall) return 0;
        double thicknessMm = UnitConversion.FeetToMm(wall.Width);
        // Kalınlıksız (curtain system, bozuk veri) duvar için 0 — uydurma ölçü yok.
        if (thicknessMm <= 0) return 0;

        var curve = segment.GetCurve();
        var start = curve.GetEndPoint(0);
        var direction = curve.GetEndPoint(1) - start;
        // A segment shorter than 1e-6 ft has no usable direction for a normal, so it is treated as
        // unshared.
        if (direction.GetLength() < 1e-6) return WallShare.OffsetMm(boundary, thicknessMm, false);
        direction = direction.Normalize();

        // CCW halkada iç taraf solda, CW'de sağda; dış normal öbür yana bakar.
        var outward = counterClockwise
            ? new XYZ(direction.Y, -direction.X, 0)
            : new XYZ(-direction.Y, direction.X, 0);
        // The normalized parameter 0.5 gives the curve's midpoint.
        var middle = curve.Evaluate(0.5, true);

        // The probe sits 50 mm past the wall thickness from the boundary midpoint. A 200 mm wall
        // puts it 250 mm outward, converted to feet.
        const double probeOffsetMm = 50;
        var probe = new XYZ(middle.X, middle.Y, probeZ)
                    + outward * UnitConversion.MmToFeet(thicknessMm + probeOffsetMm);
        Room? adjacent;
        // A Revit error during the lookup is treated as no room on the far side.
        try { adjacent = phase == null ? document.GetRoomAtPoint(probe) : document.GetRoomAtPoint(probe, phase); }
        catch (Autodesk.Revit.Exceptions.ApplicationException) { adjacent = null; }

        // Duvarın öbür yanında başka bir mahal varsa duvar paylaşılır.
        bool sharedWithAnotherRoom = adjacent != null && adjacent.Id != room.Id;
        // If the probe lands back in this same room, the wall counts as unshared.
        return WallShare.OffsetMm(boundary, thicknessMm, sharedWithAnotherRoom);
    }

    /// <summary>
    /// Drops the last point of each segment's polyline because it repeats the next segment's start.
    /// This leaves an open ring with no duplicate points, and SignedArea closes it.
    /// </summary>
    private static List<Point2D> Tessellate(IList<BoundarySegment> loop)
    {
        var points = new List<Point2D>();
        foreach (var segment in loop)
        {
            var polyline = segment.GetCurve().Tessellate();
            for (int i = 0; i + 1 < polyline.Count; i++)
                points.Add(UnitConversion.ToPoint2DMm(polyline[i]));
        }
        return points;
    }

    /// <summary>
    /// Shoelace formula in mm². For example, the square (0,0), (1000,0), (1000,1000), (0,1000) sums
    /// to 2e6, giving +1e6, which is counter-clockwise.
    /// </summary>
    private static double SignedArea(IReadOnlyList<Point2D> points)
    {
        double sum = 0;
        for (int i = 0; i < points.Count; i++)
        {
            var p = points[i];
            // The modulo wraps the last point back to the first, closing the ring.
            var q = points[(i + 1) % points.Count];
            sum += p.X * q.Y - q.X * p.Y;
        }
        return sum / 2;
    }

    /// <summary>
    /// Looks the parameter up by name on project information. A missing parameter or a null string
    /// gives "".
    /// </summary>
    private static string Shared(Element information, ParcelParameter parameter) =>
        information.LookupParameter(parameter.Name)?.AsString() ?? "";

    /// <summary>
    /// Does not trim, so whitespace-only text stays non-null.
    /// </summary>
    private static string? NullIfEmpty(string text) => text.Length > 0 ? text : null;

    /// <summary>
    /// RoomsByKey holds only the rooms that were added to the input, under the same keys as their
    /// RegulationRoom entries.
    /// </summary>
    public sealed record Collected(
        RegulationInput Input,
        IReadOnlyDictionary<string, Room> RoomsByKey,
        IReadOnlyList<string> Notes);
}
