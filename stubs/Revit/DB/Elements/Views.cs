// Stand-in for the Revit API (Autodesk.Revit.DB View, ViewPlan, ViewSection, View3D, ViewDrafting, ViewSheet,
// Viewport, ViewSchedule, ViewFamilyType, PlanViewRange, OverrideGraphicSettings, ColorFillScheme): plain in-memory
// model, not Revit.
//
// Views keep their settings (scale, detail level, crop box, category visibility and overrides, colour fill schemes).
// A view with a template reads every setting the template controls from the template and refuses to change it;
// a template controls all its template parameters except the non-controlled ones. Template parameters: view scale
// (VIEW_SCALE_PULLDOWN_METRIC, VIEW_SCALE), detail level (VIEW_DETAIL_LEVEL), model and annotation visibility
// (ids -1006963, -1006964) and the colour scheme (-1006965).
// What a view shows (view-scoped collectors): its own annotation; in plans the model elements whose height range
// meets the level's view range (level + bottom offset up to the cut plane) inside the active crop; all model elements
// in sections, elevations and 3D views; nothing else in drafting views, sheets and schedules.
// View.Outline is the printed size (feet on paper): the crop box when cropping is on, else the extent of what the
// view shows, divided by the scale; sheets take their title block's size.
// JSON: View "viewType", "scale", "detailLevel", "template" (bool), "viewTemplate", "crop" {min, max, origin, x, y, z},
// "cropActive", "cropVisible", "hidden" [category ids], "overrides" {category: {halftone}}, "colorSchemes" {category: id},
// "nonControlled" [ids], "viewDirection", "areaScheme", "viewRange" {plane: [levelId, offset]}; ViewSheet
// "sheetNumber"; Viewport "view", "center"; ViewSchedule "schedule" {...}; ViewFamilyType "viewFamily",
// "defaultTemplate"; ColorFillScheme "categoryId", "areaScheme", "title", "parameter", "entries".
using System.Globalization;
using System.Text.Json;

namespace Autodesk.Revit.DB;

/// <summary>
/// An in-memory imitation of Revit views. Each View stores its own scale, detail level, crop and
/// per-category settings. Getters read a setting from the template instead whenever that template
/// controls the matching parameter, and setters throw in that case. Plans choose the model elements
/// they show from their view range and crop. Schedules keep their fields, order, filters and sorts
/// in one state object, edited through ScheduleDefinition. All of these classes save and load
/// themselves through WriteJson and ReadJson.
/// </summary>
public enum ViewType
{
    Undefined = 0, FloorPlan = 1, CeilingPlan = 2, Elevation = 3, ThreeD = 4, Schedule = 5, DrawingSheet = 6,
    ProjectBrowser = 7, Report = 8, DraftingView = 10, Legend = 11, SystemBrowser = 12, EngineeringPlan = 115,
    AreaPlan = 116, Section = 117, Detail = 118, CostReport = 119, LoadsReport = 120, PresureLossReport = 121,
    ColumnSchedule = 122, PanelSchedule = 123, Walkthrough = 124, Rendering = 125, Internal = 214,
}

public enum ViewFamily
{
    Invalid = 0, ThreeDimensional = 1, Walkthrough = 2, ImageView = 3, Schedule = 4, CostReport = 5, LoadsReport = 6,
    PressureLossReport = 7, PanelSchedule = 8, GraphicalColumnSchedule = 9, StructuralPlan = 10, Elevation = 11,
    Section = 12, Detail = 13, FloorPlan = 14, CeilingPlan = 15, AreaPlan = 16, Drafting = 17, Sheet = 18, Legend = 19,
}

public class ViewFamilyType : ElementType
{
    ViewFamily _family = ViewFamily.FloorPlan;
    ElementId _defaultTemplate = ElementId.InvalidElementId;

    internal ViewFamilyType(Document document) : base(document) { }

    public ViewFamily ViewFamily => _family;
    public override string FamilyName => BuiltInParameters.Words(_family.ToString());

    public ElementId DefaultTemplateId => _defaultTemplate;

    internal static ViewFamilyType? First(Document document, ViewFamily family) =>
        document.AllElements.OfType<ViewFamilyType>().FirstOrDefault(t => t._family == family);

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        writer.WriteString("viewFamily", _family.ToString());
        if (_defaultTemplate != ElementId.InvalidElementId) writer.WriteNumber("defaultTemplate", _defaultTemplate.Value);
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        _family = GeometryJson.Enum(json, "viewFamily", ViewFamily.FloorPlan);
        _defaultTemplate = Json.Id(json, "defaultTemplate", ElementId.InvalidElementId);
    }
}

/// <summary>
/// Only the halftone setting is kept here. The Revit class also carries projection and cut line
/// colours, line weights, patterns and transparency, none of which this stub has.
/// </summary>
public class OverrideGraphicSettings
{
    public OverrideGraphicSettings() { }
    public OverrideGraphicSettings(OverrideGraphicSettings other) { Halftone = other.Halftone; }

    public bool Halftone { get; private set; }

    public OverrideGraphicSettings SetHalftone(bool halftone) { Halftone = halftone; return this; }
}

public enum PlanViewPlane { TopClipPlane = 0, CutPlane = 1, BottomClipPlane = 2, UnderlayBottom = 3, ViewDepthPlane = 4 }

public class PlanViewRange
{
    // The view's own level.
    internal static readonly ElementId Current = new(-2L);

    internal readonly Dictionary<PlanViewPlane, (ElementId Level, double Offset)> Planes = new()
    {
        [PlanViewPlane.TopClipPlane] = (Current, 2300 / 304.8),
        [PlanViewPlane.CutPlane] = (Current, 1200 / 304.8),
        [PlanViewPlane.BottomClipPlane] = (Current, 0),
        [PlanViewPlane.ViewDepthPlane] = (Current, 0),
        [PlanViewPlane.UnderlayBottom] = (Current, 0),
    };

    internal ElementId GenLevel { get; set; } = ElementId.InvalidElementId;

    // Current (the view's own level) is reported as the level id, as Revit does.
    public ElementId GetLevelId(PlanViewPlane plane) =>
        Planes[plane].Level == Current ? GenLevel : Planes[plane].Level;

    public double GetOffset(PlanViewPlane plane) => Planes[plane].Offset;

    internal PlanViewRange Copy()
    {
        var copy = new PlanViewRange { GenLevel = GenLevel };
        foreach (var (k, v) in Planes) copy.Planes[k] = v;
        return copy;
    }
}

public class View : Element
{
    internal static readonly ElementId VisibilityModel = new(-1006963L);
    internal static readonly ElementId VisibilityAnnotation = new(-1006964L);
    internal static readonly ElementId ColorScheme = new(-1006965L);

    ViewType _viewType;
    int _scale = 100;
    ViewDetailLevel _detail = ViewDetailLevel.Coarse;
    bool _isTemplate;
    ElementId _template = ElementId.InvalidElementId;
    BoundingBoxXYZ? _crop;
    bool _cropActive, _cropVisible;
    Dictionary<long, bool> _hidden = [];
    Dictionary<long, OverrideGraphicSettings> _overrides = [];
    Dictionary<long, ElementId> _colorSchemes = [];
    HashSet<long> _nonControlled = [];
    XYZ _viewDirection = XYZ.BasisZ;

    private protected View(Document document, ViewType viewType) : base(document)
    {
        _viewType = viewType;
        CategoryId = new ElementId(BuiltInCategory.OST_Views);
        AddParameter(BuiltInParameter.VIEW_SCALE, StorageType.Integer, () => Scale, v => Scale = Convert.ToInt32(v));
        AddParameter(BuiltInParameter.VIEW_SCALE_PULLDOWN_METRIC, StorageType.Integer, () => Scale, v => Scale = Convert.ToInt32(v));
        AddParameter(BuiltInParameter.VIEW_DETAIL_LEVEL, StorageType.Integer, () => (int)DetailLevel, v => DetailLevel = (ViewDetailLevel)Convert.ToInt32(v));
        AddParameter(BuiltInParameter.VIEW_TEMPLATE, StorageType.ElementId, () => ViewTemplateId, v => ViewTemplateId = (ElementId)v!);
        AddParameter(BuiltInParameter.VIEWER_CROP_REGION, StorageType.Integer, () => CropBoxActive ? 1 : 0, v => CropBoxActive = Convert.ToInt32(v) != 0);
        AddParameter(BuiltInParameter.VIEWER_CROP_REGION_VISIBLE, StorageType.Integer, () => CropBoxVisible ? 1 : 0, v => CropBoxVisible = Convert.ToInt32(v) != 0);
        AddParameter(BuiltInParameter.VIEW_NAME, StorageType.String, () => NameValue, v => Name = (string)v!);
    }

    protected internal override bool NamesMustBeUnique => true;

    public ViewType ViewType => _viewType;
    public bool IsTemplate => _isTemplate;
    public Level? GenLevel => Document.GetElement(LevelIdValue) as Level;
    internal XYZ ViewDirection => _viewDirection;

    internal void SetViewDirection(XYZ direction) => _viewDirection = direction.Normalize();
    private protected void SetViewType(ViewType viewType) => _viewType = viewType;

    // New views take their view type's default template.
    private protected void ApplyDefaultTemplate()
    {
        if (Document.GetElement(TypeId) is ViewFamilyType type && IsValidViewTemplate(type.DefaultTemplateId)) _template = type.DefaultTemplateId;
    }

    // ---- template control ----

    View? Template => Document.GetElement(_template) as View;

    // Whether this view's template controls the template parameter `id`.
    internal bool Controlled(ElementId id) =>
        Template is { } t && t.TemplateParameterIds.Contains(id) && !t._nonControlled.Contains(id.Value);

    private protected virtual IReadOnlyList<ElementId> TemplateParameterIds =>
        _viewType is ViewType.DrawingSheet or ViewType.Schedule
            ? []
            : [new ElementId(BuiltInParameter.VIEW_SCALE_PULLDOWN_METRIC), new ElementId(BuiltInParameter.VIEW_SCALE),
               new ElementId(BuiltInParameter.VIEW_DETAIL_LEVEL), VisibilityModel, VisibilityAnnotation, ColorScheme];

    public ICollection<ElementId> GetTemplateParameterIds()
    {
        if (!_isTemplate) throw new Exceptions.InvalidOperationException("The view is not a template.");
        return TemplateParameterIds.ToList();
    }

    public ICollection<ElementId> GetNonControlledTemplateParameterIds()
    {
        if (!_isTemplate) throw new Exceptions.InvalidOperationException("The view is not a template.");
        return _nonControlled.Select(v => new ElementId(v)).ToList();
    }

    void Settable(params ElementId[] ids)
    {
        if (ids.Any(Controlled)) throw new Exceptions.InvalidOperationException("The setting is controlled by the view template.");
        Document.CheckModifiable();
    }

    public ElementId ViewTemplateId
    {
        get => _template;
        set
        {
            if (value is null || value == ElementId.InvalidElementId) { Document.CheckModifiable(); _template = ElementId.InvalidElementId; Document.Changed(Id); return; }
            if (_isTemplate || !IsValidViewTemplate(value))
                throw new Exceptions.ArgumentException("The view template is not valid for this view.");
            Document.CheckModifiable();
            _template = value;
            Document.Changed(Id);
        }
    }

    // A template of the same kind of view (an area plan takes area plan templates).
    public bool IsValidViewTemplate(ElementId templateId) =>
        Document.GetElement(templateId) is View { IsTemplate: true } t && t._viewType == _viewType && !_isTemplate;

    public View CreateViewTemplate()
    {
        if (_isTemplate || _viewType is ViewType.DrawingSheet or ViewType.Schedule)
            throw new Exceptions.InvalidOperationException("A template cannot be created from this view.");
        var template = (View)Document.CopyOf(this);
        template._isTemplate = true;
        template._template = ElementId.InvalidElementId;
        template.LevelIdValue = ElementId.InvalidElementId;
        template._crop = null;
        template._nonControlled = [];
        if (Template is { } own)
        {
            template._scale = Scale;
            template._detail = DetailLevel;
            template._hidden = Effective(own._hidden, _hidden, VisibilityModel);
            template._overrides = Effective(own._overrides, _overrides, VisibilityModel);
            template._colorSchemes = Effective(own._colorSchemes, _colorSchemes, ColorScheme);
        }
        for (var i = 0; ; i++)
        {
            var name = i == 0 ? $"{NameValue} Template" : $"{NameValue} Template {i}";
            if (!Document.NameTaken(template, name)) { template.NameValue = name; break; }
        }
        return template;
    }

    Dictionary<long, T> Effective<T>(Dictionary<long, T> fromTemplate, Dictionary<long, T> own, ElementId parameter) =>
        Controlled(parameter) ? new Dictionary<long, T>(fromTemplate) : new Dictionary<long, T>(own);

    // ---- settings ----

    public int Scale
    {
        get => Controlled(new ElementId(BuiltInParameter.VIEW_SCALE)) ? Template!._scale : _scale;
        set
        {
            if (value <= 0 || value > 24000) throw new Exceptions.ArgumentOutOfRangeException(nameof(value));
            if (_viewType is ViewType.DrawingSheet or ViewType.Schedule) throw new Exceptions.InvalidOperationException("This view has no scale.");
            Settable(new ElementId(BuiltInParameter.VIEW_SCALE), new ElementId(BuiltInParameter.VIEW_SCALE_PULLDOWN_METRIC));
            _scale = value;
            Document.Changed(Id);
        }
    }

    public ViewDetailLevel DetailLevel
    {
        get => Controlled(new ElementId(BuiltInParameter.VIEW_DETAIL_LEVEL)) ? Template!._detail : _detail;
        set
        {
            Settable(new ElementId(BuiltInParameter.VIEW_DETAIL_LEVEL));
            _detail = value;
            Document.Changed(Id);
        }
    }

    public bool CanCategoryBeHidden(ElementId categoryId) =>
        Category.GetCategory(Document, categoryId) is { CategoryType: CategoryType.Model or CategoryType.Annotation };

    ElementId VisibilityOf(ElementId categoryId) =>
        Category.GetCategory(Document, categoryId)?.CategoryType == CategoryType.Annotation ? VisibilityAnnotation : VisibilityModel;

    public bool GetCategoryHidden(ElementId categoryId)
    {
        var source = Controlled(VisibilityOf(categoryId)) ? Template! : this;
        return source._hidden.TryGetValue(categoryId.Value, out var hidden) && hidden;
    }

    public void SetCategoryHidden(ElementId categoryId, bool hide)
    {
        if (!CanCategoryBeHidden(categoryId)) throw new Exceptions.ArgumentException("The category cannot be hidden in this view.");
        Settable(VisibilityOf(categoryId));
        _hidden[categoryId.Value] = hide;
        Document.Changed(Id);
    }

    public OverrideGraphicSettings GetCategoryOverrides(ElementId categoryId)
    {
        var source = Controlled(VisibilityOf(categoryId)) ? Template! : this;
        return source._overrides.TryGetValue(categoryId.Value, out var o) ? new OverrideGraphicSettings(o) : new OverrideGraphicSettings();
    }

    public void SetCategoryOverrides(ElementId categoryId, OverrideGraphicSettings overrideGraphicSettings)
    {
        if (!CanCategoryBeHidden(categoryId)) throw new Exceptions.ArgumentException("The category cannot be overridden in this view.");
        Settable(VisibilityOf(categoryId));
        _overrides[categoryId.Value] = new OverrideGraphicSettings(overrideGraphicSettings);
        Document.Changed(Id);
    }

    public ElementId GetColorFillSchemeId(ElementId categoryId)
    {
        var source = Controlled(ColorScheme) ? Template! : this;
        return source._colorSchemes.TryGetValue(categoryId.Value, out var id) && Document.GetElement(id) is ColorFillScheme ? id : ElementId.InvalidElementId;
    }

    public void SetColorFillSchemeId(ElementId categoryId, ElementId schemeId)
    {
        if (schemeId != ElementId.InvalidElementId && (Document.GetElement(schemeId) is not ColorFillScheme scheme || scheme.CategoryId != categoryId))
            throw new Exceptions.ArgumentException("The colour fill scheme does not belong to this category.");
        if (!_isTemplate && _viewType is not (ViewType.FloorPlan or ViewType.CeilingPlan or ViewType.EngineeringPlan or ViewType.AreaPlan or ViewType.Section or ViewType.Elevation))
            throw new Exceptions.InvalidOperationException("This view cannot show colour fills.");
        Settable(ColorScheme);
        _colorSchemes[categoryId.Value] = schemeId;
        Document.Changed(Id);
    }

    // ---- crop and outline ----

    public BoundingBoxXYZ CropBox
    {
        get => (_crop ?? DefaultCrop()).Copy();
        set
        {
            Document.CheckModifiable();
            _crop = value.Copy();
            Document.Changed(Id);
        }
    }

    BoundingBoxXYZ DefaultCrop()
    {
        var extent = ShownExtent();
        var margin = 5.0;
        return extent is null
            ? new BoundingBoxXYZ(new XYZ(-50, -50, -10), new XYZ(50, 50, 10))
            : new BoundingBoxXYZ(new XYZ(extent.Min.X - margin, extent.Min.Y - margin, -10), new XYZ(extent.Max.X + margin, extent.Max.Y + margin, 10));
    }

    public bool CropBoxActive
    {
        get => _cropActive;
        set { Document.CheckModifiable(); _cropActive = value; Document.Changed(Id); }
    }

    public bool CropBoxVisible
    {
        get => _cropVisible;
        set { Document.CheckModifiable(); _cropVisible = value; Document.Changed(Id); }
    }

    // Extent (model, in the crop frame) of what the view shows; null when it shows nothing.
    BoundingBoxXYZ? ShownExtent()
    {
        var inverse = (_crop?.Transform ?? Transform.Identity).Inverse;
        var points = new List<XYZ>();
        foreach (var element in Document.AllElements.ToList())
        {
            if (element is View or ElementType || !element.VisibleIn(this)) continue;
            if (element.get_BoundingBox(this) is { } box) points.AddRange([inverse.OfPoint(box.Min), inverse.OfPoint(box.Max)]);
        }
        return BoundingBoxXYZ.Of(points);
    }

    public virtual BoundingBoxUV Outline
    {
        get
        {
            var box = _cropActive ? CropBox : ShownExtent();
            if (box is null) return new BoundingBoxUV();
            var scale = Math.Max(1, Scale);
            return new BoundingBoxUV(box.Min.X / scale, box.Min.Y / scale, box.Max.X / scale, box.Max.Y / scale);
        }
    }

    // ---- visibility of model elements ----

    // Whether a model element (no owner view) shows in this view.
    internal virtual bool ShowsModel(Element element)
    {
        if (_isTemplate || GetCategoryHidden(element.CategoryId)) return false;
        switch (_viewType)
        {
            case ViewType.FloorPlan or ViewType.CeilingPlan or ViewType.EngineeringPlan or ViewType.AreaPlan:
                if (this is not ViewPlan plan || plan.GenLevel is not { } level) return false;
                var box = element.get_BoundingBox(null);
                if (box is null) return element.LevelId == level.Id;
                var range = plan.Range;
                double Elevation(PlanViewPlane p) => (Document.GetElement(range.GetLevelId(p)) as Level)?.Elevation ?? level.Elevation;
                var bottom = Math.Min(Elevation(PlanViewPlane.BottomClipPlane) + range.GetOffset(PlanViewPlane.BottomClipPlane),
                    Elevation(PlanViewPlane.ViewDepthPlane) + range.GetOffset(PlanViewPlane.ViewDepthPlane));
                var cut = Elevation(PlanViewPlane.CutPlane) + range.GetOffset(PlanViewPlane.CutPlane);
                if (box.Max.Z < bottom - 1e-6 || box.Min.Z > cut + 1e-6) return false;
                if (!_cropActive || _crop is null) return true;
                var inverse = _crop.Transform.Inverse;
                var a = inverse.OfPoint(box.Min);
                var b = inverse.OfPoint(box.Max);
                return Math.Max(a.X, b.X) >= _crop.Min.X && Math.Min(a.X, b.X) <= _crop.Max.X
                       && Math.Max(a.Y, b.Y) >= _crop.Min.Y && Math.Min(a.Y, b.Y) <= _crop.Max.Y;
            case ViewType.Section or ViewType.Elevation or ViewType.Detail or ViewType.ThreeD:
                return true;
            default:
                return false;
        }
    }

    internal override bool VisibleIn(View view) => false;

    // A view's type can change to another type of the same view family.
    public override ICollection<ElementId> GetValidTypes() =>
        Document.GetElement(TypeId) is ViewFamilyType current
            ? Document.AllElements.OfType<ViewFamilyType>().Where(t => t.ViewFamily == current.ViewFamily).Select(t => t.Id).ToList()
            : [];

    // ---- model file ----

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        writer.WriteString("viewType", _viewType.ToString());
        writer.WriteNumber("scale", _scale);
        writer.WriteString("detailLevel", _detail.ToString());
        if (_isTemplate) writer.WriteBoolean("template", true);
        if (_template != ElementId.InvalidElementId) writer.WriteNumber("viewTemplate", _template.Value);
        if (_crop is not null)
        {
            writer.WriteStartObject("crop");
            GeometryJson.WriteXyz(writer, "min", _crop.Min);
            GeometryJson.WriteXyz(writer, "max", _crop.Max);
            GeometryJson.WriteXyz(writer, "origin", _crop.Transform.Origin);
            GeometryJson.WriteXyz(writer, "x", _crop.Transform.BasisX);
            GeometryJson.WriteXyz(writer, "y", _crop.Transform.BasisY);
            GeometryJson.WriteXyz(writer, "z", _crop.Transform.BasisZ);
            writer.WriteEndObject();
        }
        if (_cropActive) writer.WriteBoolean("cropActive", true);
        if (_cropVisible) writer.WriteBoolean("cropVisible", true);
        GeometryJson.WriteIds(writer, "hidden", _hidden.Where(h => h.Value).Select(h => new ElementId(h.Key)));
        writer.WriteStartObject("overrides");
        foreach (var (category, o) in _overrides)
        {
            writer.WriteStartObject(category.ToString(CultureInfo.InvariantCulture));
            writer.WriteBoolean("halftone", o.Halftone);
            writer.WriteEndObject();
        }
        writer.WriteEndObject();
        writer.WriteStartObject("colorSchemes");
        foreach (var (category, scheme) in _colorSchemes) writer.WriteNumber(category.ToString(CultureInfo.InvariantCulture), scheme.Value);
        writer.WriteEndObject();
        if (_nonControlled.Count > 0) GeometryJson.WriteIds(writer, "nonControlled", _nonControlled.Select(v => new ElementId(v)));
        if (!_viewDirection.IsAlmostEqualTo(XYZ.BasisZ)) GeometryJson.WriteXyz(writer, "viewDirection", _viewDirection);
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        _viewType = GeometryJson.Enum(json, "viewType", _viewType);
        _scale = GeometryJson.Int(json, "scale", 100);
        _detail = GeometryJson.Enum(json, "detailLevel", ViewDetailLevel.Coarse);
        _isTemplate = GeometryJson.Bool(json, "template");
        _template = Json.Id(json, "viewTemplate", ElementId.InvalidElementId);
        _crop = null;
        if (json.TryGetProperty("crop", out var crop) && crop.ValueKind == JsonValueKind.Object)
        {
            var t = Transform.Identity;
            t.Origin = GeometryJson.ReadXyz(crop, "origin", XYZ.Zero)!;
            t.BasisX = GeometryJson.ReadXyz(crop, "x", XYZ.BasisX)!;
            t.BasisY = GeometryJson.ReadXyz(crop, "y", XYZ.BasisY)!;
            t.BasisZ = GeometryJson.ReadXyz(crop, "z", XYZ.BasisZ)!;
            _crop = new BoundingBoxXYZ(GeometryJson.ReadXyz(crop, "min", XYZ.Zero)!, GeometryJson.ReadXyz(crop, "max", XYZ.Zero)!) { Transform = t };
        }
        _cropActive = GeometryJson.Bool(json, "cropActive");
        _cropVisible = GeometryJson.Bool(json, "cropVisible");
        _hidden = GeometryJson.Ids(json, "hidden").ToDictionary(i => i.Value, _ => true);
        _overrides = [];
        if (json.TryGetProperty("overrides", out var overrides) && overrides.ValueKind == JsonValueKind.Object)
            foreach (var p in overrides.EnumerateObject())
                _overrides[long.Parse(p.Name, CultureInfo.InvariantCulture)] = new OverrideGraphicSettings().SetHalftone(GeometryJson.Bool(p.Value, "halftone"));
        _colorSchemes = [];
        if (json.TryGetProperty("colorSchemes", out var schemes) && schemes.ValueKind == JsonValueKind.Object)
            foreach (var p in schemes.EnumerateObject())
                _colorSchemes[long.Parse(p.Name, CultureInfo.InvariantCulture)] = new ElementId(p.Value.GetInt64());
        _nonControlled = GeometryJson.Ids(json, "nonControlled").Select(i => i.Value).ToHashSet();
        _viewDirection = GeometryJson.ReadXyz(json, "viewDirection", XYZ.BasisZ)!;
    }

    // A unique name from a base ("Level 1", "Level 1 (1)", ...).
    internal static void NameAfter(View view, string baseName)
    {
        for (var i = 0; ; i++)
        {
            var name = i == 0 ? baseName : $"{baseName} ({i})";
            if (!view.Document.NameTaken(view, name)) { view.NameValue = name; return; }
        }
    }

    internal static ElementId TypeOf(Document document, ElementId viewFamilyTypeId, params ViewFamily[] families)
    {
        if (document.GetElement(viewFamilyTypeId) is not ViewFamilyType type || !families.Contains(type.ViewFamily))
            throw new Exceptions.ArgumentException("The view family type does not fit this kind of view.");
        return type.Id;
    }
}

public class ViewPlan : View
{
    PlanViewRange _range = new();

    internal ViewPlan(Document document) : base(document, ViewType.FloorPlan) { }

    internal ElementId AreaSchemeIdValue { get; set; } = ElementId.InvalidElementId;
    public AreaScheme? AreaScheme => Document.GetElement(AreaSchemeIdValue) as AreaScheme;

    internal PlanViewRange Range { get { _range.GenLevel = LevelIdValue; return _range; } }

    public PlanViewRange GetViewRange() => Range.Copy();

    public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId)
    {
        var typeId = TypeOf(document, viewFamilyTypeId, ViewFamily.FloorPlan, ViewFamily.CeilingPlan, ViewFamily.StructuralPlan);
        if (document.GetElement(levelId) is not Level level) throw new Exceptions.ArgumentException("The id is not a level.");
        var family = ((ViewFamilyType)document.GetElement(typeId)!).ViewFamily;
        var plan = new ViewPlan(document) { TypeId = typeId, LevelIdValue = levelId };
        plan.SetViewType(family switch { ViewFamily.CeilingPlan => ViewType.CeilingPlan, ViewFamily.StructuralPlan => ViewType.EngineeringPlan, _ => ViewType.FloorPlan });
        NameAfter(plan, level.NameValue);
        plan.ApplyDefaultTemplate();
        return document.Add(plan);
    }

    public static ViewPlan CreateAreaPlan(Document document, ElementId areaSchemeId, ElementId levelId)
    {
        if (document.GetElement(areaSchemeId) is not AreaScheme scheme) throw new Exceptions.ArgumentException("The id is not an area scheme.");
        if (document.GetElement(levelId) is not Level level) throw new Exceptions.ArgumentException("The id is not a level.");
        var plan = new ViewPlan(document)
        {
            LevelIdValue = levelId, AreaSchemeIdValue = areaSchemeId,
            TypeId = ViewFamilyType.First(document, ViewFamily.AreaPlan)?.Id ?? ElementId.InvalidElementId,
        };
        plan.SetViewType(ViewType.AreaPlan);
        NameAfter(plan, $"{level.NameValue} ({scheme.NameValue})");
        plan.ApplyDefaultTemplate();
        return document.Add(plan);
    }

    internal override bool DependsOn(ElementId id) => base.DependsOn(id) || AreaSchemeIdValue == id;

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        if (AreaSchemeIdValue != ElementId.InvalidElementId) writer.WriteNumber("areaScheme", AreaSchemeIdValue.Value);
        writer.WriteStartObject("viewRange");
        foreach (var (plane, (level, offset)) in _range.Planes)
        {
            writer.WriteStartArray(plane.ToString());
            writer.WriteNumberValue(level.Value);
            writer.WriteNumberValue(offset);
            writer.WriteEndArray();
        }
        writer.WriteEndObject();
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        AreaSchemeIdValue = Json.Id(json, "areaScheme", ElementId.InvalidElementId);
        _range = new PlanViewRange();
        if (json.TryGetProperty("viewRange", out var range) && range.ValueKind == JsonValueKind.Object)
            foreach (var p in range.EnumerateObject())
                if (Enum.TryParse<PlanViewPlane>(p.Name, out var plane))
                    _range.Planes[plane] = (new ElementId(p.Value[0].GetInt64()), p.Value[1].GetDouble());
    }
}

public class ViewSection : View
{
    internal ViewSection(Document document) : base(document, ViewType.Section) { }
}

public class View3D : View
{
    internal View3D(Document document) : base(document, ViewType.ThreeD) { }
}

public class ViewDrafting : View
{
    internal ViewDrafting(Document document) : base(document, ViewType.DraftingView) { }

    public static ViewDrafting Create(Document document, ElementId viewFamilyTypeId)
    {
        var view = new ViewDrafting(document) { TypeId = TypeOf(document, viewFamilyTypeId, ViewFamily.Drafting) };
        NameAfter(view, "Drafting 1");
        return document.Add(view);
    }
}

public class ViewSheet : View
{
    internal ViewSheet(Document document) : base(document, ViewType.DrawingSheet)
    {
        CategoryId = new ElementId(BuiltInCategory.OST_Sheets);
        AddParameter(BuiltInParameter.SHEET_NUMBER, StorageType.String, () => SheetNumber, v => SheetNumber = (string)v!);
        AddParameter(BuiltInParameter.SHEET_NAME, StorageType.String, () => NameValue, v => Name = (string)v!);
    }

    string _number = "";

    // Sheet names may repeat; sheet numbers are unique in the project.
    protected internal override bool NamesMustBeUnique => false;

    public string SheetNumber
    {
        get => _number;
        set
        {
            if (string.IsNullOrWhiteSpace(value)) throw new Exceptions.ArgumentException("The sheet number is empty.");
            if (Document.AllElements.OfType<ViewSheet>().Any(s => s != this && s._number == value))
                throw new Exceptions.ArgumentException($"The sheet number \"{value}\" is already in use.");
            Document.CheckModifiable();
            _number = value;
            Document.Changed(Id);
        }
    }

    // A new sheet with an instance of the title block type at the origin (no title block for InvalidElementId).
    public static ViewSheet Create(Document document, ElementId titleBlockTypeId)
    {
        var titleBlock = titleBlockTypeId == ElementId.InvalidElementId ? null
            : document.GetElement(titleBlockTypeId) as FamilySymbol is { } symbol && symbol.CategoryId.Value == (long)BuiltInCategory.OST_TitleBlocks ? symbol
            : throw new Exceptions.ArgumentException("The id is not a title block type.");
        var sheet = new ViewSheet(document) { TypeId = ViewFamilyType.First(document, ViewFamily.Sheet)?.Id ?? ElementId.InvalidElementId };
        var numbers = document.AllElements.OfType<ViewSheet>().Select(s => s._number).ToHashSet();
        for (var i = 101; ; i++)
            if (!numbers.Contains($"A{i}")) { sheet._number = $"A{i}"; break; }
        NameAfter(sheet, "Unnamed");
        document.Add(sheet);
        if (titleBlock is { IsActive: false }) titleBlock.Activate();
        if (titleBlock is not null) FamilyInstance.Place(document, titleBlock, XYZ.Zero, null, ElementId.InvalidElementId, sheet.Id);
        return sheet;
    }

    public ISet<ElementId> GetAllViewports() =>
        Document.AllElements.OfType<Viewport>().Where(v => v.OwnerViewIdValue == Id).Select(v => v.Id).ToHashSet();

    // Sheet size: the title blocks' extent, or an A1 sheet.
    public override BoundingBoxUV Outline
    {
        get
        {
            var boxes = Document.AllElements.OfType<FamilyInstance>()
                .Where(f => f.OwnerViewIdValue == Id && f.CategoryId.Value == (long)BuiltInCategory.OST_TitleBlocks)
                .Select(f => f.get_BoundingBox(this)).OfType<BoundingBoxXYZ>().ToList();
            if (boxes.Count == 0) return new BoundingBoxUV(0, 0, 841 / 304.8, 594 / 304.8);
            return new BoundingBoxUV(boxes.Min(b => b.Min.X), boxes.Min(b => b.Min.Y), boxes.Max(b => b.Max.X), boxes.Max(b => b.Max.Y));
        }
    }

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        writer.WriteString("sheetNumber", _number);
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        _number = GeometryJson.String(json, "sheetNumber", "")!;
    }
}

public class Viewport : Element, ITransformable
{
    XYZ _center = XYZ.Zero;

    internal Viewport(Document document) : base(document) { CategoryId = new ElementId(BuiltInCategory.OST_Viewports); }

    internal ElementId ViewIdValue { get; set; } = ElementId.InvalidElementId;
    public ElementId SheetId => OwnerViewIdValue;
    public ElementId ViewId => ViewIdValue;

    internal static bool CanAddViewToSheet(Document document, ElementId viewSheetId, ElementId viewId) =>
        document.GetElement(viewSheetId) is ViewSheet
        && document.GetElement(viewId) is View { IsTemplate: false } view
        && view is not ViewSheet && view.ViewType is not (ViewType.Schedule or ViewType.ProjectBrowser or ViewType.SystemBrowser)
        && !document.AllElements.OfType<Viewport>().Any(v => v.ViewIdValue == viewId);

    // The view is placed with its outline centred at `point` on the sheet.
    public static Viewport Create(Document document, ElementId viewSheetId, ElementId viewId, XYZ point)
    {
        if (!CanAddViewToSheet(document, viewSheetId, viewId))
            throw new Exceptions.ArgumentException("The view cannot be added to the sheet (it may already be on a sheet).");
        var viewport = new Viewport(document) { OwnerViewIdValue = viewSheetId, ViewIdValue = viewId, _center = point };
        var view = (View)document.GetElement(viewId)!;
        viewport.NameValue = view.NameValue;
        return document.Add(viewport);
    }

    internal void SetBoxCenter(XYZ point)
    {
        Document.CheckModifiable();
        _center = point;
        Document.Changed(Id);
    }

    internal Outline GetBoxOutline()
    {
        var outline = (Document.GetElement(ViewIdValue) as View)?.Outline ?? new BoundingBoxUV();
        var half = new XYZ((outline.Max.U - outline.Min.U) / 2, (outline.Max.V - outline.Min.V) / 2, 0);
        return new Outline(_center - half, _center + half);
    }

    public override Location Location => new LocationPoint(() => _center, SetBoxCenter);

    public override BoundingBoxXYZ? get_BoundingBox(View? view)
    {
        var outline = GetBoxOutline();
        return new BoundingBoxXYZ(outline.MinimumPoint, outline.MaximumPoint);
    }

    public void TransformBy(Transform transform) => _center = transform.OfPoint(_center);

    internal override bool DependsOn(ElementId id) => base.DependsOn(id) || ViewIdValue == id;

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        writer.WriteNumber("view", ViewIdValue.Value);
        GeometryJson.WriteXyz(writer, "center", _center);
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        ViewIdValue = Json.Id(json, "view", ElementId.InvalidElementId);
        _center = GeometryJson.ReadXyz(json, "center", XYZ.Zero)!;
    }
}

// ---- schedules ----

public enum ScheduleFieldType { Instance = 0, ElementType = 1, Count = 2, ViewBased = 3, Formula = 4, Percentage = 5 }
public enum ScheduleFieldDisplayType { Standard = 0, Totals = 1, MinMax = 2, Max = 3, Min = 4 }
public enum ScheduleHorizontalAlignment { Left = 0, Center = 1, Right = 2 }
public enum ScheduleFilterType { Equal = 0, NotEqual = 1, GreaterThan = 2, GreaterThanOrEqual = 3, LessThan = 4, LessThanOrEqual = 5, Contains = 6, NotContains = 7, BeginsWith = 8, NotBeginsWith = 9, EndsWith = 10, NotEndsWith = 11, HasParameter = 12, HasValue = 13, HasNoValue = 14 }
public enum ScheduleSortOrder { Ascending = 0, Descending = 1 }

public class ScheduleFieldId : IEquatable<ScheduleFieldId>
{
    public ScheduleFieldId(int id) { IntegerValue = id; }
    public int IntegerValue { get; }
    public bool Equals(ScheduleFieldId? other) => other is not null && other.IntegerValue == IntegerValue;
    public override bool Equals(object? obj) => obj is ScheduleFieldId other && Equals(other);
    public override int GetHashCode() => IntegerValue;
    public static bool operator ==(ScheduleFieldId? a, ScheduleFieldId? b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(ScheduleFieldId? a, ScheduleFieldId? b) => !(a == b);
    public override string ToString() => IntegerValue.ToString(CultureInfo.InvariantCulture);
}

public class SchedulableField
{
    public SchedulableField() : this(ScheduleFieldType.Instance, ElementId.InvalidElementId) { }
    public SchedulableField(ScheduleFieldType fieldType, ElementId parameterId) { FieldType = fieldType; ParameterId = parameterId; }

    public ScheduleFieldType FieldType { get; set; }
    public ElementId ParameterId { get; set; }
    internal string Label { get; init; } = "";
}

public class ScheduleField
{
    readonly ScheduleDefinition _definition;
    internal readonly ScheduleDefinition.FieldData Data;

    internal ScheduleField(ScheduleDefinition definition, ScheduleDefinition.FieldData data) { _definition = definition; Data = data; }

    public ScheduleFieldId FieldId => new(Data.Id);
    public ElementId ParameterId => Data.Parameter;

    public string ColumnHeading { get => Data.Heading; set => _definition.Edit(() => Data.Heading = value ?? ""); }
    public bool IsHidden { get => Data.Hidden; set => _definition.Edit(() => Data.Hidden = value); }
    public ScheduleFieldDisplayType DisplayType { get => Data.Display; set => _definition.Edit(() => Data.Display = value); }
    public ScheduleHorizontalAlignment HorizontalAlignment { get => Data.Alignment; set => _definition.Edit(() => Data.Alignment = value); }
}

/// <summary>
/// In Revit, FieldId and FilterType are public, and other constructors take the value to compare
/// against. In this stub both properties are internal, and only internal code can set Value.
/// </summary>
public class ScheduleFilter
{
    public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType) { FieldId = fieldId; FilterType = filterType; }

    internal ScheduleFieldId FieldId { get; }
    internal ScheduleFilterType FilterType { get; }
    internal string? Value { get; init; }
}

/// <summary>
/// FieldId and SortOrder are internal in this stub, whereas Revit exposes them as public
/// properties.
/// </summary>
public class ScheduleSortGroupField
{
    public ScheduleSortGroupField(ScheduleFieldId fieldId, ScheduleSortOrder sortOrder) { FieldId = fieldId; SortOrder = sortOrder; }

    internal ScheduleFieldId FieldId { get; }
    internal ScheduleSortOrder SortOrder { get; }
}

// The definition of a ViewSchedule; a live view on its state (changes need an open transaction).
public class ScheduleDefinition
{
    readonly ViewSchedule _schedule;
    internal ScheduleDefinition(ViewSchedule schedule) { _schedule = schedule; }

    internal sealed class FieldData
    {
        public int Id; public ElementId Parameter = ElementId.InvalidElementId; public ScheduleFieldType Type;
        public string Name = ""; public string Heading = ""; public bool Hidden;
        public ScheduleFieldDisplayType Display; public ScheduleHorizontalAlignment Alignment;
    }

    internal sealed class State
    {
        public ElementId Category = ElementId.InvalidElementId;
        public List<FieldData> Fields = [];
        public List<int> Order = [];
        public List<ScheduleFilter> Filters = [];
        public List<ScheduleSortGroupField> Sorts = [];
        public bool Itemized = true, GrandTotal, GrandTotalTitle = true, GrandTotalCount;
        public string GrandTotalTitleText = "Grand total";
        public int NextId;
    }

    State S => _schedule.Schedule;
    internal List<int> Order => S.Order;

    internal void Edit(Action change)
    {
        _schedule.Document.CheckModifiable();
        change();
        _schedule.Document.Changed(_schedule.Id);
    }

    public bool IsItemized { get => S.Itemized; set => Edit(() => S.Itemized = value); }
    public bool ShowGrandTotal { get => S.GrandTotal; set => Edit(() => S.GrandTotal = value); }
    public bool ShowGrandTotalTitle { get => S.GrandTotalTitle; set => Edit(() => S.GrandTotalTitle = value); }
    public bool ShowGrandTotalCount { get => S.GrandTotalCount; set => Edit(() => S.GrandTotalCount = value); }
    public string GrandTotalTitle { get => S.GrandTotalTitleText; set => Edit(() => S.GrandTotalTitleText = value ?? ""); }

    // Built-in fields of the category plus the shared parameters bound to it.
    public IList<SchedulableField> GetSchedulableFields()
    {
        var document = _schedule.Document;
        var fields = new List<SchedulableField>();
        // This stub offers only a fixed few built-in parameters: one list for rooms, one for areas
        // and one for every other category. It adds a Count field and the shared parameters bound
        // to the category. Revit lists every schedulable parameter of the category, so AddField
        // here refuses fields that Revit would accept.
        BuiltInParameter[] builtIns = S.Category.Value switch
        {
            (long)BuiltInCategory.OST_Rooms =>
            [
                BuiltInParameter.ROOM_NAME, BuiltInParameter.ROOM_NUMBER, BuiltInParameter.ROOM_AREA, BuiltInParameter.ROOM_PERIMETER,
                BuiltInParameter.ROOM_LEVEL_ID, BuiltInParameter.ROOM_DEPARTMENT, BuiltInParameter.ROOM_VOLUME, BuiltInParameter.ROOM_PHASE,
                BuiltInParameter.ROOM_FINISH_FLOOR, BuiltInParameter.ROOM_FINISH_WALL, BuiltInParameter.ROOM_FINISH_CEILING,
                BuiltInParameter.ROOM_FINISH_BASE, BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS,
            ],
            (long)BuiltInCategory.OST_Areas =>
            [
                BuiltInParameter.ROOM_NAME, BuiltInParameter.ROOM_NUMBER, BuiltInParameter.ROOM_AREA, BuiltInParameter.ROOM_PERIMETER,
                BuiltInParameter.ROOM_LEVEL_ID, BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS,
            ],
            _ => [BuiltInParameter.ALL_MODEL_MARK, BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, BuiltInParameter.ALL_MODEL_TYPE_MARK],
        };
        fields.AddRange(builtIns.Select(b => new SchedulableField(ScheduleFieldType.Instance, new ElementId(b)) { Label = BuiltInParameters.Label(b) }));
        fields.Add(new SchedulableField(ScheduleFieldType.Count, ElementId.InvalidElementId) { Label = "Count" });
        foreach (var entry in document.ParameterBindings.Entries.Values)
            if (entry.Binding.Categories.Contains(S.Category) && SharedParameterElement.Lookup(document, entry.Definition.GUID) is { } shared)
                fields.Add(new SchedulableField(entry.Binding is TypeBinding ? ScheduleFieldType.ElementType : ScheduleFieldType.Instance, shared.Id)
                    { Label = entry.Definition.Name });
        return fields;
    }

    public ScheduleField AddField(SchedulableField schedulableField)
    {
        var known = GetSchedulableFields().FirstOrDefault(f => f.ParameterId == schedulableField.ParameterId && f.FieldType == schedulableField.FieldType)
                    ?? throw new Exceptions.ArgumentException("The field cannot be added to this schedule.");
        FieldData? data = null;
        Edit(() =>
        {
            data = new FieldData { Id = S.NextId++, Parameter = known.ParameterId, Type = known.FieldType, Name = known.Label, Heading = known.Label };
            S.Fields.Add(data);
            S.Order.Add(data.Id);
        });
        return new ScheduleField(this, data!);
    }

    FieldData Field(ScheduleFieldId fieldId) =>
        S.Fields.FirstOrDefault(f => f.Id == fieldId.IntegerValue) ?? throw new Exceptions.ArgumentException("The field id is not in this schedule.");

    public ScheduleField GetField(ScheduleFieldId fieldId) => new(this, Field(fieldId));
    public IList<ScheduleFieldId> GetFieldOrder() => S.Order.Select(i => new ScheduleFieldId(i)).ToList();

    public void SetFieldOrder(IList<ScheduleFieldId> fieldIds)
    {
        var ids = fieldIds.Select(f => f.IntegerValue).ToList();
        if (ids.Count != S.Order.Count || ids.Distinct().Count() != ids.Count || ids.Except(S.Order).Any())
            throw new Exceptions.ArgumentException("The field order must list every field of the schedule once.");
        Edit(() => S.Order = ids);
    }

    public void RemoveField(ScheduleFieldId fieldId)
    {
        var data = Field(fieldId);
        Edit(() =>
        {
            S.Fields.Remove(data);
            S.Order.Remove(data.Id);
            S.Filters.RemoveAll(f => f.FieldId.IntegerValue == data.Id);
            S.Sorts.RemoveAll(f => f.FieldId.IntegerValue == data.Id);
        });
    }

    public void AddFilter(ScheduleFilter filter)
    {
        Field(filter.FieldId);
        Edit(() => S.Filters.Add(new ScheduleFilter(filter.FieldId, filter.FilterType) { Value = filter.Value }));
    }

    public void AddSortGroupField(ScheduleSortGroupField sortGroupField)
    {
        Field(sortGroupField.FieldId);
        Edit(() => S.Sorts.Add(new ScheduleSortGroupField(sortGroupField.FieldId, sortGroupField.SortOrder)));
    }

    internal static void Write(Utf8JsonWriter writer, State s)
    {
        writer.WriteStartObject("schedule");
        writer.WriteNumber("category", s.Category.Value);
        writer.WriteBoolean("itemized", s.Itemized);
        writer.WriteBoolean("grandTotal", s.GrandTotal);
        writer.WriteBoolean("grandTotalTitle", s.GrandTotalTitle);
        writer.WriteBoolean("grandTotalCount", s.GrandTotalCount);
        writer.WriteString("grandTotalTitleText", s.GrandTotalTitleText);
        writer.WriteNumber("nextId", s.NextId);
        writer.WriteStartArray("fields");
        foreach (var f in s.Fields)
        {
            writer.WriteStartObject();
            writer.WriteNumber("id", f.Id);
            writer.WriteNumber("parameter", f.Parameter.Value);
            writer.WriteString("type", f.Type.ToString());
            writer.WriteString("name", f.Name);
            writer.WriteString("heading", f.Heading);
            writer.WriteBoolean("hidden", f.Hidden);
            writer.WriteString("display", f.Display.ToString());
            writer.WriteString("alignment", f.Alignment.ToString());
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
        writer.WriteStartArray("order");
        foreach (var i in s.Order) writer.WriteNumberValue(i);
        writer.WriteEndArray();
        writer.WriteStartArray("filters");
        foreach (var f in s.Filters)
        {
            writer.WriteStartObject();
            writer.WriteNumber("field", f.FieldId.IntegerValue);
            writer.WriteString("type", f.FilterType.ToString());
            if (f.Value is not null) writer.WriteString("value", f.Value);
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
        writer.WriteStartArray("sorts");
        foreach (var f in s.Sorts)
        {
            writer.WriteStartObject();
            writer.WriteNumber("field", f.FieldId.IntegerValue);
            writer.WriteString("order", f.SortOrder.ToString());
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
        writer.WriteEndObject();
    }

    internal static State Read(JsonElement json)
    {
        var s = new State
        {
            Category = Json.Id(json, "category", ElementId.InvalidElementId),
            Itemized = GeometryJson.Bool(json, "itemized", true),
            GrandTotal = GeometryJson.Bool(json, "grandTotal"),
            GrandTotalTitle = GeometryJson.Bool(json, "grandTotalTitle", true),
            GrandTotalCount = GeometryJson.Bool(json, "grandTotalCount"),
            GrandTotalTitleText = GeometryJson.String(json, "grandTotalTitleText", "Grand total")!,
            NextId = GeometryJson.Int(json, "nextId"),
        };
        if (json.TryGetProperty("fields", out var fields))
            foreach (var f in fields.EnumerateArray())
                s.Fields.Add(new FieldData
                {
                    Id = GeometryJson.Int(f, "id"), Parameter = Json.Id(f, "parameter", ElementId.InvalidElementId),
                    Type = GeometryJson.Enum(f, "type", ScheduleFieldType.Instance), Name = GeometryJson.String(f, "name", "")!,
                    Heading = GeometryJson.String(f, "heading", "")!, Hidden = GeometryJson.Bool(f, "hidden"),
                    Display = GeometryJson.Enum(f, "display", ScheduleFieldDisplayType.Standard),
                    Alignment = GeometryJson.Enum(f, "alignment", ScheduleHorizontalAlignment.Left),
                });
        s.Order = json.TryGetProperty("order", out var order) ? order.EnumerateArray().Select(v => v.GetInt32()).ToList() : s.Fields.Select(f => f.Id).ToList();
        if (json.TryGetProperty("filters", out var filters))
            foreach (var f in filters.EnumerateArray())
                s.Filters.Add(new ScheduleFilter(new ScheduleFieldId(GeometryJson.Int(f, "field")), GeometryJson.Enum(f, "type", ScheduleFilterType.HasValue))
                    { Value = GeometryJson.String(f, "value") });
        if (json.TryGetProperty("sorts", out var sorts))
            foreach (var f in sorts.EnumerateArray())
                s.Sorts.Add(new ScheduleSortGroupField(new ScheduleFieldId(GeometryJson.Int(f, "field")), GeometryJson.Enum(f, "order", ScheduleSortOrder.Ascending)));
        s.NextId = Math.Max(s.NextId, s.Fields.Select(f => f.Id + 1).DefaultIfEmpty(0).Max());
        return s;
    }
}

public class ViewSchedule : View
{
    internal ViewSchedule(Document document) : base(document, ViewType.Schedule) { CategoryId = new ElementId(BuiltInCategory.OST_Schedules); }

    internal ScheduleDefinition.State Schedule { get; private set; } = new();

    public ScheduleDefinition Definition => new(this);

    public static ViewSchedule CreateSchedule(Document document, ElementId categoryId)
    {
        // Any category found by Category.GetCategory is accepted here, while Revit throws for a
        // category that cannot be scheduled.
        var category = Category.GetCategory(document, categoryId)
                       ?? throw new Exceptions.ArgumentException("The category cannot be scheduled.");
        var schedule = new ViewSchedule(document) { TypeId = ViewFamilyType.First(document, ViewFamily.Schedule)?.Id ?? ElementId.InvalidElementId };
        schedule.Schedule.Category = categoryId;
        NameAfter(schedule, $"{category.Name} Schedule");
        return document.Add(schedule);
    }

    public override BoundingBoxUV Outline => new(0, 0, Math.Max(1, Schedule.Order.Count) * 25 / 304.8, 100 / 304.8);

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        ScheduleDefinition.Write(writer, Schedule);
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        Schedule = json.TryGetProperty("schedule", out var s) && s.ValueKind == JsonValueKind.Object ? ScheduleDefinition.Read(s) : new ScheduleDefinition.State();
    }
}

// ---- colour fill schemes ----

public class ColorFillSchemeEntry
{
    /// <summary>
    /// Only string values can be set in this stub. Revit entries also take integer, double and
    /// element-id values through their own setters; here an entry of another storage type can be
    /// built but never given a value.
    /// </summary>
    public ColorFillSchemeEntry(StorageType storageType) { StorageType = storageType; }

    public StorageType StorageType { get; }
    public Color Color { get; set; } = new(128, 128, 128);
    public ElementId FillPatternId { get; set; } = ElementId.InvalidElementId;
    public bool IsVisible { get; set; } = true;
    public string Caption { get; set; } = "";
    internal object? Value { get; set; }

    public void SetStringValue(string value) { CheckStorage(StorageType.String); Value = value; if (Caption.Length == 0) Caption = value; }
    public string GetStringValue() => Value as string ?? "";

    void CheckStorage(StorageType storage)
    {
        if (StorageType != storage) throw new Exceptions.InvalidOperationException("The entry has another storage type.");
    }

    internal bool SameValue(ColorFillSchemeEntry other) => Equals(Value, other.Value);

    internal ColorFillSchemeEntry Copy() =>
        new(StorageType) { Color = new Color(Color.Red, Color.Green, Color.Blue), FillPatternId = FillPatternId, IsVisible = IsVisible, Caption = Caption, Value = Value };
}

public class ColorFillScheme : Element
{
    ElementId _categoryId = ElementId.InvalidElementId;
    ElementId _areaScheme = ElementId.InvalidElementId;
    ElementId _parameter = ElementId.InvalidElementId;
    string _title = "";
    List<ColorFillSchemeEntry> _entries = [];

    internal ColorFillScheme(Document document) : base(document) { base.CategoryId = new ElementId(BuiltInCategory.OST_ColorFillSchema); }

    protected internal override bool NamesMustBeUnique => true;

    public new ElementId CategoryId { get => _categoryId; internal set => _categoryId = value; }
    public ElementId AreaSchemeId => _areaScheme;

    public string Title
    {
        get => _title;
        set { Document.CheckModifiable(); _title = value ?? ""; Document.Changed(Id); }
    }

    // The parameter the scheme colours by (a built-in parameter id or a shared parameter element id).
    public ElementId ParameterDefinition
    {
        get => _parameter;
        set
        {
            Document.CheckModifiable();
            if (value != _parameter) _entries.Clear();
            _parameter = value;
            Document.Changed(Id);
        }
    }

    public ElementId Duplicate(string name)
    {
        if (string.IsNullOrWhiteSpace(name) || Document.NameTaken(this, name))
            throw new Exceptions.ArgumentException($"The name \"{name}\" is empty or already in use.");
        var copy = Document.CopyOf(this);
        copy.NameValue = name;
        return copy.Id;
    }

    public IList<ColorFillSchemeEntry> GetEntries() => _entries.Select(e => e.Copy()).ToList();

    public void SetEntries(IList<ColorFillSchemeEntry> entries)
    {
        Document.CheckModifiable();
        _entries = entries.Select(e => e.Copy()).ToList();
        Document.Changed(Id);
    }

    public void AddEntry(ColorFillSchemeEntry entry)
    {
        if (_entries.Any(e => e.SameValue(entry))) throw new Exceptions.ArgumentException("An entry with this value already exists.");
        Document.CheckModifiable();
        _entries.Add(entry.Copy());
        Document.Changed(Id);
    }

    public void UpdateEntry(ColorFillSchemeEntry entry)
    {
        var index = _entries.FindIndex(e => e.SameValue(entry));
        if (index < 0) throw new Exceptions.ArgumentException("No entry has this value.");
        Document.CheckModifiable();
        _entries[index] = entry.Copy();
        Document.Changed(Id);
    }

    internal override bool VisibleIn(View view) => false;
    internal override bool DependsOn(ElementId id) => base.DependsOn(id) || _areaScheme == id;

    internal override void WriteJson(Utf8JsonWriter writer)
    {
        base.WriteJson(writer);
        writer.WriteNumber("categoryId", _categoryId.Value);
        if (_areaScheme != ElementId.InvalidElementId) writer.WriteNumber("areaScheme", _areaScheme.Value);
        writer.WriteString("title", _title);
        writer.WriteNumber("parameter", _parameter.Value);
        writer.WriteStartArray("entries");
        foreach (var e in _entries)
        {
            writer.WriteStartObject();
            writer.WriteString("storage", e.StorageType.ToString());
            writer.WritePropertyName("value");
            Json.WriteValue(writer, e.Value);
            writer.WriteStartArray("color");
            writer.WriteNumberValue(e.Color.Red); writer.WriteNumberValue(e.Color.Green); writer.WriteNumberValue(e.Color.Blue);
            writer.WriteEndArray();
            writer.WriteNumber("fillPattern", e.FillPatternId.Value);
            writer.WriteBoolean("visible", e.IsVisible);
            writer.WriteString("caption", e.Caption);
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
    }

    internal override void ReadJson(JsonElement json)
    {
        base.ReadJson(json);
        _categoryId = Json.Id(json, "categoryId", ElementId.InvalidElementId);
        _areaScheme = Json.Id(json, "areaScheme", ElementId.InvalidElementId);
        _title = GeometryJson.String(json, "title", "")!;
        _parameter = Json.Id(json, "parameter", ElementId.InvalidElementId);
        _entries = [];
        if (json.TryGetProperty("entries", out var entries))
            foreach (var e in entries.EnumerateArray())
            {
                var storage = GeometryJson.Enum(e, "storage", StorageType.String);
                var color = e.TryGetProperty("color", out var c) ? new Color(c[0].GetByte(), c[1].GetByte(), c[2].GetByte()) : new Color(128, 128, 128);
                _entries.Add(new ColorFillSchemeEntry(storage)
                {
                    Value = e.TryGetProperty("value", out var v) ? Json.ReadValue(v, storage) : null, Color = color,
                    FillPatternId = Json.Id(e, "fillPattern", ElementId.InvalidElementId),
                    IsVisible = GeometryJson.Bool(e, "visible", true), Caption = GeometryJson.String(e, "caption", "")!,
                });
            }
    }
}
