// Stand-in for the Revit API (Autodesk.Revit.DB.BuiltInCategory / BuiltInParameter): plain in-memory model, not Revit.
// Values follow Revit's numbers where known (the code casts raw numbers: -1006900.. room name/finishes,
// -1010103 material source); the others are distinct negatives in Revit's ranges.
// BuiltInParameters is the stand-in's table: storage type, label, group, default value and which elements carry
// each parameter by default (see Element.cs).
namespace Autodesk.Revit.DB;

/// <summary>
/// Lists only a subset of Revit's categories and parameters, where Revit's enums have far more
/// members. The parameter table is filled once by the static constructor through Add. Add fills in
/// what a call leaves out: the spec comes from the storage type (Double becomes Length), the group
/// becomes Identity Data, and the element test becomes one that matches nothing. Info, Label,
/// Default and AppliesTo all read that table. A parameter missing from the table gets a text entry
/// whose label is built from its enum name, so INVALID reads "Invalid". DefaultsFor returns each
/// table parameter whose test accepts a given element.
/// </summary>
public enum BuiltInCategory
{
    INVALID = -1,
    OST_Walls = -2000011,
    OST_Windows = -2000014,
    OST_Doors = -2000023,
    OST_Floors = -2000032,
    OST_Ceilings = -2000038,
    OST_Roofs = -2000035,
    OST_Lines = -2000051,
    OST_CLines = -2000059,
    OST_AreaSchemeLines = -2000079,
    OST_Furniture = -2000080,
    OST_ReferenceLines = -2000083,
    OST_Columns = -2000100,
    OST_Stairs = -2000120,
    OST_StairsRailing = -2000126,
    OST_Sections = -2000200,
    OST_SpotElevations = -2000263,
    OST_Elev = -2000535,
    OST_PlumbingFixtures = -2001160,
    OST_GenericModel = -2000151,
    OST_Rooms = -2000160,
    OST_ReferenceViewer = -2000198,
    OST_Grids = -2000220,
    OST_Levels = -2000240,
    OST_Dimensions = -2000260,
    OST_Views = -2000279,
    OST_TitleBlocks = -2000280,
    OST_TextNotes = -2000300,
    OST_GenericAnnotation = -2000150,
    OST_DoorTags = -2000460,
    OST_WindowTags = -2000600,
    OST_RoomTags = -2000480,
    OST_Viewports = -2000510,
    OST_RasterImages = -2000560,
    OST_Materials = -2000700,
    OST_ColorFillSchema = -2000245,
    OST_Casework = -2001000,
    OST_FurnitureSystems = -2001100,
    OST_Parking = -2001180,
    OST_Site = -2001260,
    OST_SiteProperty = -2001266,
    OST_StructuralColumns = -2001330,
    OST_SpecialityEquipment = -2001350,
    OST_DetailComponents = -2002000,
    OST_Sheets = -2003100,
    OST_ProjectInformation = -2003101,
    OST_Areas = -2003200,
    OST_AreaSchemes = -2003201,
    OST_Mass = -2003400,
    OST_Schedules = -2000573,
    OST_Phases = -2000561,
    OST_AreaTags = -2005020,
    OST_SketchLines = -2000045,
    OST_ImportObjectStyles = -2000900,
    OST_Parts = -2023000,
}

public enum BuiltInParameter
{
    INVALID = -1,
    ELEM_TYPE_PARAM = -1002052,
    SYMBOL_NAME_PARAM = -1002002,
    ALL_MODEL_FAMILY_NAME = -1002003,
    ALL_MODEL_TYPE_NAME = -1002001,
    ALL_MODEL_MARK = -1001203,
    ALL_MODEL_MANUFACTURER = -1010101,
    ALL_MODEL_MODEL = -1010102,
    ALL_MODEL_DESCRIPTION = -1010103,
    ALL_MODEL_URL = -1010104,
    ALL_MODEL_TYPE_COMMENTS = -1010105,
    ALL_MODEL_INSTANCE_COMMENTS = -1010106,
    ALL_MODEL_TYPE_MARK = -1010108,
    ALL_MODEL_COST = -1001205,

    PROJECT_ISSUE_DATE = -1006310,
    PROJECT_STATUS = -1006311,
    CLIENT_NAME = -1006312,
    PROJECT_ADDRESS = -1006313,
    PROJECT_NAME = -1006314,
    PROJECT_NUMBER = -1006315,
    PROJECT_AUTHOR = -1006316,
    BUILDING_NAME = -1006317,
    ORGANIZATION_NAME = -1006318,
    ARCHITECT_NAME = -1006319,

    ROOM_NAME = -1006900,
    ROOM_NUMBER = -1006901,
    ROOM_AREA = -1006902,
    ROOM_FINISH_FLOOR = -1006903,
    ROOM_FINISH_WALL = -1006904,
    ROOM_FINISH_CEILING = -1006905,
    ROOM_FINISH_BASE = -1006906,
    ROOM_DEPARTMENT = -1006907,
    ROOM_PERIMETER = -1006908,
    ROOM_VOLUME = -1006909,
    ROOM_LEVEL_ID = -1006910,
    ROOM_UPPER_LEVEL = -1006911,
    ROOM_PHASE = -1006912,
    ROOM_HEIGHT = -1006913,

    LEVEL_ELEV = -1007000,
    LEVEL_IS_BUILDING_STORY = -1007111,
    DATUM_TEXT = -1002501,

    WALL_ATTR_WIDTH_PARAM = -1001003,
    WALL_BASE_CONSTRAINT = -1001107,
    WALL_BASE_OFFSET = -1001108,
    WALL_HEIGHT_TYPE = -1001109,
    WALL_TOP_OFFSET = -1001110,
    WALL_USER_HEIGHT_PARAM = -1001112,
    FUNCTION_PARAM = -1001100,
    WRAPPING_AT_INSERTS_PARAM = -1001009,
    WRAPPING_AT_ENDS_PARAM = -1001010,
    HOST_AREA_COMPUTED = -1012804,
    HOST_VOLUME_COMPUTED = -1012806,
    CURVE_ELEM_LENGTH = -1004005,
    FAMILY_LEVEL_PARAM = -1001352,
    FAMILY_BASE_LEVEL_PARAM = -1001376,
    FAMILY_TOP_LEVEL_PARAM = -1001377,
    SCHEDULE_LEVEL_PARAM = -1001360,

    DOOR_WIDTH = -1001301,
    DOOR_HEIGHT = -1001302,
    WINDOW_WIDTH = -1001303,
    WINDOW_HEIGHT = -1001304,
    GENERIC_WIDTH = -1001305,
    GENERIC_HEIGHT = -1001306,
    INSTANCE_SILL_HEIGHT_PARAM = -1001364,

    TEXT_SIZE = -1005103,
    TEXT_FONT = -1005104,
    TEXT_STYLE_BOLD = -1005107,
    TEXT_STYLE_ITALIC = -1005108,
    TEXT_STYLE_UNDERLINE = -1005109,
    TEXT_BACKGROUND = -1005112,
    TEXT_WIDTH_SCALE = -1005113,
    LINE_COLOR = -1140118,
    LINE_PEN = -1140119,

    VIEW_NAME = -1005100,
    VIEW_SCALE = -1005028,
    VIEW_SCALE_PULLDOWN_METRIC = -1005030,
    VIEW_DETAIL_LEVEL = -1005031,
    VIEW_TEMPLATE = -1005040,
    VIEWER_CROP_REGION = -1005055,
    VIEWER_CROP_REGION_VISIBLE = -1005057,
    VIEWER_ANNOTATION_CROP_ACTIVE = -1005058,
    SHEET_NUMBER = -1007400,
    SHEET_NAME = -1007401,

    RASTER_SHEETWIDTH = -1151301,
    RASTER_SHEETHEIGHT = -1151302,

    MATERIAL_NAME = -1140010,
    STRUCTURAL_MATERIAL_PARAM = -1140362,
    PHASE_CREATED = -1012101,
    PHASE_DEMOLISHED = -1012102,
}

internal static class BuiltInParameters
{
    /// <summary>
    /// Labels are fixed English text here, whereas Revit's LabelUtils gives them in the session's
    /// language.
    /// </summary>
    internal sealed record Entry(StorageType Storage, string Label, ForgeTypeId Spec, ForgeTypeId Group, object? Default, Func<Element, bool> AppliesTo);

    static readonly Dictionary<BuiltInParameter, Entry> Table = [];

    static bool Cat(Element e, params BuiltInCategory[] categories) => categories.Any(c => e.CategoryId.Value == (long)c);
    static bool Instance(Element e) => e is not ElementType;
    static bool ModelInstance(Element e) => Instance(e) && e.Category?.CategoryType == CategoryType.Model;
    static bool ModelType(Element e) => e is ElementType && e.Category?.CategoryType == CategoryType.Model;
    static bool None(Element e) => false;

    static void Add(BuiltInParameter p, StorageType storage, string label, ForgeTypeId? spec = null, ForgeTypeId? group = null,
        object? @default = null, Func<Element, bool>? appliesTo = null) =>
        Table[p] = new Entry(storage, label, spec ?? DefaultSpec(storage), group ?? GroupTypeId.IdentityData, @default, appliesTo ?? None);

    static ForgeTypeId DefaultSpec(StorageType storage) => storage switch
    {
        StorageType.String => SpecTypeId.String.Text,
        StorageType.Integer => SpecTypeId.Int.Integer,
        StorageType.ElementId => SpecTypeId.ElementReference,
        _ => SpecTypeId.Length,
    };

    static BuiltInParameters()
    {
        const StorageType S = StorageType.String, I = StorageType.Integer, D = StorageType.Double, E = StorageType.ElementId;
        var yesNo = SpecTypeId.Boolean.YesNo;
        Add(BuiltInParameter.ELEM_TYPE_PARAM, E, "Type", group: GroupTypeId.IdentityData);
        Add(BuiltInParameter.SYMBOL_NAME_PARAM, S, "Type Name");
        Add(BuiltInParameter.ALL_MODEL_FAMILY_NAME, S, "Family Name");
        Add(BuiltInParameter.ALL_MODEL_TYPE_NAME, S, "Type Name");
        Add(BuiltInParameter.ALL_MODEL_MARK, S, "Mark", appliesTo: e => ModelInstance(e) && !Cat(e, BuiltInCategory.OST_Rooms, BuiltInCategory.OST_Areas));
        Add(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, S, "Comments",
            appliesTo: e => Instance(e) && e.Category is { CategoryType: CategoryType.Model or CategoryType.Annotation } && !Cat(e, BuiltInCategory.OST_Levels, BuiltInCategory.OST_Grids, BuiltInCategory.OST_Dimensions, BuiltInCategory.OST_TextNotes)
                 || Cat(e, BuiltInCategory.OST_Areas, BuiltInCategory.OST_Rooms));
        Add(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS, S, "Type Comments", appliesTo: ModelType);
        Add(BuiltInParameter.ALL_MODEL_TYPE_MARK, S, "Type Mark", appliesTo: ModelType);
        Add(BuiltInParameter.ALL_MODEL_MANUFACTURER, S, "Manufacturer", appliesTo: e => ModelType(e) || Cat(e, BuiltInCategory.OST_Materials));
        Add(BuiltInParameter.ALL_MODEL_MODEL, S, "Model", appliesTo: e => ModelType(e) || Cat(e, BuiltInCategory.OST_Materials));
        Add(BuiltInParameter.ALL_MODEL_DESCRIPTION, S, "Description", appliesTo: e => ModelType(e) || Cat(e, BuiltInCategory.OST_Materials));
        Add(BuiltInParameter.ALL_MODEL_URL, S, "URL", appliesTo: e => ModelType(e) || Cat(e, BuiltInCategory.OST_Materials));
        Add(BuiltInParameter.ALL_MODEL_COST, D, "Cost", SpecTypeId.Number, appliesTo: ModelType);

        Func<Element, bool> project = e => Cat(e, BuiltInCategory.OST_ProjectInformation);
        Add(BuiltInParameter.PROJECT_ISSUE_DATE, S, "Project Issue Date", group: GroupTypeId.General, appliesTo: project);
        Add(BuiltInParameter.PROJECT_STATUS, S, "Project Status", group: GroupTypeId.General, appliesTo: project);
        Add(BuiltInParameter.CLIENT_NAME, S, "Client Name", group: GroupTypeId.General, appliesTo: project);
        Add(BuiltInParameter.PROJECT_ADDRESS, S, "Project Address", group: GroupTypeId.General, appliesTo: project);
        Add(BuiltInParameter.PROJECT_NAME, S, "Project Name", group: GroupTypeId.General, appliesTo: project);
        Add(BuiltInParameter.PROJECT_NUMBER, S, "Project Number", group: GroupTypeId.General, appliesTo: project);
        Add(BuiltInParameter.PROJECT_AUTHOR, S, "Author", appliesTo: project);
        Add(BuiltInParameter.BUILDING_NAME, S, "Building Name", appliesTo: project);
        Add(BuiltInParameter.ORGANIZATION_NAME, S, "Organization Name", appliesTo: project);
        Add(BuiltInParameter.ARCHITECT_NAME, S, "Architect Name", appliesTo: project);

        Func<Element, bool> room = e => Instance(e) && Cat(e, BuiltInCategory.OST_Rooms);
        Func<Element, bool> spatial = e => Instance(e) && Cat(e, BuiltInCategory.OST_Rooms, BuiltInCategory.OST_Areas);
        Add(BuiltInParameter.ROOM_NAME, S, "Name", appliesTo: spatial);
        Add(BuiltInParameter.ROOM_NUMBER, S, "Number", appliesTo: spatial);
        Add(BuiltInParameter.ROOM_AREA, D, "Area", SpecTypeId.Area, GroupTypeId.Geometry);
        Add(BuiltInParameter.ROOM_FINISH_FLOOR, S, "Floor Finish", appliesTo: room);
        Add(BuiltInParameter.ROOM_FINISH_WALL, S, "Wall Finish", appliesTo: room);
        Add(BuiltInParameter.ROOM_FINISH_CEILING, S, "Ceiling Finish", appliesTo: room);
        Add(BuiltInParameter.ROOM_FINISH_BASE, S, "Base Finish", appliesTo: room);
        Add(BuiltInParameter.ROOM_DEPARTMENT, S, "Department", appliesTo: room);
        Add(BuiltInParameter.ROOM_PERIMETER, D, "Perimeter", group: GroupTypeId.Geometry);
        Add(BuiltInParameter.ROOM_VOLUME, D, "Volume", SpecTypeId.Volume, GroupTypeId.Geometry);
        Add(BuiltInParameter.ROOM_LEVEL_ID, E, "Level", group: GroupTypeId.Constraints);
        Add(BuiltInParameter.ROOM_UPPER_LEVEL, E, "Upper Limit", group: GroupTypeId.Constraints);
        Add(BuiltInParameter.ROOM_PHASE, E, "Phase", group: GroupTypeId.Phasing, appliesTo: room);
        Add(BuiltInParameter.ROOM_HEIGHT, D, "Unbounded Height", group: GroupTypeId.Geometry);

        Add(BuiltInParameter.LEVEL_ELEV, D, "Elevation", group: GroupTypeId.Constraints);
        Add(BuiltInParameter.LEVEL_IS_BUILDING_STORY, I, "Building Story", yesNo, GroupTypeId.Constraints, 1,
            e => Instance(e) && Cat(e, BuiltInCategory.OST_Levels));
        Add(BuiltInParameter.DATUM_TEXT, S, "Name");

        Func<Element, bool> wallType = e => e is ElementType && Cat(e, BuiltInCategory.OST_Walls);
        Func<Element, bool> wall = e => Instance(e) && Cat(e, BuiltInCategory.OST_Walls);
        Add(BuiltInParameter.WALL_ATTR_WIDTH_PARAM, D, "Width", group: GroupTypeId.Construction);
        Add(BuiltInParameter.WALL_BASE_CONSTRAINT, E, "Base Constraint", group: GroupTypeId.Constraints);
        Add(BuiltInParameter.WALL_BASE_OFFSET, D, "Base Offset", group: GroupTypeId.Constraints, @default: 0.0, appliesTo: wall);
        Add(BuiltInParameter.WALL_HEIGHT_TYPE, E, "Top Constraint", group: GroupTypeId.Constraints);
        Add(BuiltInParameter.WALL_TOP_OFFSET, D, "Top Offset", group: GroupTypeId.Constraints, @default: 0.0, appliesTo: wall);
        Add(BuiltInParameter.WALL_USER_HEIGHT_PARAM, D, "Unconnected Height", group: GroupTypeId.Constraints);
        Add(BuiltInParameter.FUNCTION_PARAM, I, "Function", group: GroupTypeId.Construction, @default: 1, appliesTo: wallType);
        Add(BuiltInParameter.WRAPPING_AT_INSERTS_PARAM, I, "Wrapping at Inserts", group: GroupTypeId.Construction, @default: 0, appliesTo: wallType);
        Add(BuiltInParameter.WRAPPING_AT_ENDS_PARAM, I, "Wrapping at Ends", group: GroupTypeId.Construction, @default: 0, appliesTo: wallType);
        Add(BuiltInParameter.HOST_AREA_COMPUTED, D, "Area", SpecTypeId.Area, GroupTypeId.Geometry);
        Add(BuiltInParameter.HOST_VOLUME_COMPUTED, D, "Volume", SpecTypeId.Volume, GroupTypeId.Geometry);
        Add(BuiltInParameter.CURVE_ELEM_LENGTH, D, "Length", group: GroupTypeId.Geometry);
        Add(BuiltInParameter.FAMILY_LEVEL_PARAM, E, "Level", group: GroupTypeId.Constraints);
        Add(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM, E, "Base Level", group: GroupTypeId.Constraints);
        Add(BuiltInParameter.FAMILY_TOP_LEVEL_PARAM, E, "Top Level", group: GroupTypeId.Constraints);
        Add(BuiltInParameter.SCHEDULE_LEVEL_PARAM, E, "Level", group: GroupTypeId.Constraints);

        Add(BuiltInParameter.DOOR_WIDTH, D, "Width", group: GroupTypeId.Geometry, appliesTo: e => e is ElementType && Cat(e, BuiltInCategory.OST_Doors));
        Add(BuiltInParameter.DOOR_HEIGHT, D, "Height", group: GroupTypeId.Geometry, appliesTo: e => e is ElementType && Cat(e, BuiltInCategory.OST_Doors));
        Add(BuiltInParameter.WINDOW_WIDTH, D, "Width", group: GroupTypeId.Geometry, appliesTo: e => e is ElementType && Cat(e, BuiltInCategory.OST_Windows));
        Add(BuiltInParameter.WINDOW_HEIGHT, D, "Height", group: GroupTypeId.Geometry, appliesTo: e => e is ElementType && Cat(e, BuiltInCategory.OST_Windows));
        Add(BuiltInParameter.GENERIC_WIDTH, D, "Width", group: GroupTypeId.Geometry);
        Add(BuiltInParameter.GENERIC_HEIGHT, D, "Height", group: GroupTypeId.Geometry);
        Add(BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM, D, "Sill Height", group: GroupTypeId.Constraints);

        Func<Element, bool> textType = e => e is ElementType && Cat(e, BuiltInCategory.OST_TextNotes);
        Add(BuiltInParameter.TEXT_SIZE, D, "Text Size", group: GroupTypeId.Text, @default: 2.5 / 304.8, appliesTo: textType);
        Add(BuiltInParameter.TEXT_FONT, S, "Text Font", group: GroupTypeId.Text, @default: "Arial", appliesTo: textType);
        Add(BuiltInParameter.TEXT_STYLE_BOLD, I, "Bold", yesNo, GroupTypeId.Text, 0, textType);
        Add(BuiltInParameter.TEXT_STYLE_ITALIC, I, "Italic", yesNo, GroupTypeId.Text, 0, textType);
        Add(BuiltInParameter.TEXT_STYLE_UNDERLINE, I, "Underline", yesNo, GroupTypeId.Text, 0, textType);
        Add(BuiltInParameter.TEXT_BACKGROUND, I, "Background", group: GroupTypeId.Graphics, @default: 0, appliesTo: textType);
        Add(BuiltInParameter.TEXT_WIDTH_SCALE, D, "Width Factor", SpecTypeId.Number, GroupTypeId.Text, 1.0, textType);
        Add(BuiltInParameter.LINE_COLOR, I, "Color", group: GroupTypeId.Graphics, @default: 0, appliesTo: textType);
        Add(BuiltInParameter.LINE_PEN, I, "Line Weight", group: GroupTypeId.Graphics, @default: 1, appliesTo: textType);

        Add(BuiltInParameter.VIEW_NAME, S, "View Name");
        Add(BuiltInParameter.VIEW_SCALE, I, "View Scale", group: GroupTypeId.Graphics);
        Add(BuiltInParameter.VIEW_SCALE_PULLDOWN_METRIC, I, "View Scale", group: GroupTypeId.Graphics);
        Add(BuiltInParameter.VIEW_DETAIL_LEVEL, I, "Detail Level", group: GroupTypeId.Graphics);
        Add(BuiltInParameter.VIEW_TEMPLATE, E, "View Template");
        Add(BuiltInParameter.VIEWER_CROP_REGION, I, "Crop View", yesNo, GroupTypeId.Geometry, 0);
        Add(BuiltInParameter.VIEWER_CROP_REGION_VISIBLE, I, "Crop Region Visible", yesNo, GroupTypeId.Geometry, 0);
        Add(BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE, I, "Annotation Crop", yesNo, GroupTypeId.Geometry, 0,
            e => Instance(e) && Cat(e, BuiltInCategory.OST_Views));
        Add(BuiltInParameter.SHEET_NUMBER, S, "Sheet Number");
        Add(BuiltInParameter.SHEET_NAME, S, "Sheet Name");

        Func<Element, bool> image = e => Instance(e) && Cat(e, BuiltInCategory.OST_RasterImages);
        Add(BuiltInParameter.RASTER_SHEETWIDTH, D, "Width", group: GroupTypeId.Geometry, appliesTo: image);
        Add(BuiltInParameter.RASTER_SHEETHEIGHT, D, "Height", group: GroupTypeId.Geometry, appliesTo: image);

        Add(BuiltInParameter.MATERIAL_NAME, S, "Name");
        Add(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM, E, "Structural Material");
        Add(BuiltInParameter.PHASE_CREATED, E, "Phase Created", group: GroupTypeId.Phasing);
        Add(BuiltInParameter.PHASE_DEMOLISHED, E, "Phase Demolished", group: GroupTypeId.Phasing);
    }

    internal static Entry Info(BuiltInParameter p) =>
        Table.TryGetValue(p, out var e) ? e : new Entry(StorageType.String, Words(p.ToString()), SpecTypeId.String.Text, new ForgeTypeId(), null, None);

    internal static string Label(BuiltInParameter p) => Info(p).Label;
    internal static object? Default(BuiltInParameter p) => Info(p).Default;
    internal static bool AppliesTo(BuiltInParameter p, Element e) => Info(p).AppliesTo(e);
    internal static IEnumerable<BuiltInParameter> DefaultsFor(Element e) => Table.Where(t => t.Value.AppliesTo(e)).Select(t => t.Key);

    // "StructuralColumns" -> "Structural Columns", "PROJECT_NAME" -> "Project Name".
    internal static string Words(string name)
    {
        if (name.Contains('_') || name.All(c => !char.IsLower(c)))
            return string.Join(' ', name.Split('_', StringSplitOptions.RemoveEmptyEntries)
                .Select(w => w.Length == 0 ? w : char.ToUpperInvariant(w[0]) + w[1..].ToLowerInvariant()));
        var text = new System.Text.StringBuilder();
        foreach (var c in name)
        {
            if (char.IsUpper(c) && text.Length > 0) text.Append(' ');
            text.Append(c);
        }
        return text.ToString();
    }
}
