// Stand-in for the Revit API (Autodesk.Revit.Creation.Document, FamilyItemFactory, ItemFactoryBase and the
// Document members that load families and import drawings): plain in-memory model, not Revit.
// Loading a family (.rfa: a model file saved from a family document) adds a Family named after the file, in the
// family document's category, with one (inactive) type of the same name; the family's drawing extent sizes its
// instances (title blocks).
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using DbDocument = Autodesk.Revit.DB.Document;

namespace Autodesk.Revit.Creation
{
    public class ItemFactoryBase
    {
        private protected readonly DbDocument Db;
        private protected ItemFactoryBase(DbDocument document) { Db = document; }

        public DetailCurve NewDetailCurve(View view, Curve geometryCurve)
        {
            if (view is null || view.IsTemplate || view.ViewType is ViewType.ThreeD or ViewType.Schedule)
                throw new Exceptions.ArgumentException("Detail curves cannot be drawn in this view.");
            DetailCurve curve = geometryCurve is Line ? new DetailLine(Db) : new DetailCurve(Db);
            curve.Init(geometryCurve);
            curve.OwnerViewIdValue = view.Id;
            return Db.Add(curve);
        }

        private protected ModelCurve NewModelCurve(Curve geometryCurve, SketchPlane sketchPlane)
        {
            ModelCurve curve = geometryCurve is Line ? new ModelLine(Db) : new ModelCurve(Db);
            curve.Init(geometryCurve);
            curve.SketchPlaneId = sketchPlane.Id;
            curve.LevelIdValue = sketchPlane.LevelIdValue;
            return Db.Add(curve);
        }

        public Dimension NewDimension(View view, Line line, ReferenceArray references) =>
            Dimension.Create(Db, view, line, references, null);

        public Dimension NewDimension(View view, Line line, ReferenceArray references, DimensionType dimensionType) =>
            Dimension.Create(Db, view, line, references, dimensionType);

        // A view-specific instance (title block on a sheet, annotation symbol).
        public FamilyInstance NewFamilyInstance(XYZ origin, FamilySymbol symbol, View specView) =>
            FamilyInstance.Place(Db, symbol, origin, null, ElementId.InvalidElementId, specView.Id);
    }

    public class FamilyItemFactory : ItemFactoryBase
    {
        internal FamilyItemFactory(DbDocument document) : base(document) { }
    }

    public class Document : ItemFactoryBase
    {
        internal Document(DbDocument document) : base(document) { }

        // An area at the point in the area plan's scheme and level; its size comes from the boundary lines around it.
        public Area NewArea(ViewPlan areaView, UV point)
        {
            if (areaView is null || areaView.ViewType != ViewType.AreaPlan || areaView.GenLevel is not { } level)
                throw new Exceptions.ArgumentException("Areas can only be placed in area plans.");
            var area = new Area(Db) { LevelIdValue = level.Id, AreaSchemeIdValue = areaView.AreaSchemeIdValue };
            area.Place(new XYZ(point.U, point.V, level.Elevation));
            area.get_Parameter(BuiltInParameter.ROOM_NAME)!.StoredValue = "Area";
            area.get_Parameter(BuiltInParameter.ROOM_NUMBER)!.StoredValue = SpatialElement.NextNumber<Area>(Db);
            return Db.Add(area);
        }

        // Needs an area tag type (a loaded family of the area tags category), as in Revit.
        public AreaTag NewAreaTag(ViewPlan areaView, Area area, UV point)
        {
            if (areaView is null || areaView.ViewType != ViewType.AreaPlan) throw new Exceptions.ArgumentException("Area tags can only be placed in area plans.");
            var type = Db.GetDefaultElementTypeId(ElementTypeGroup.AreaTagType) is { } id && Db.GetElement(id) is FamilySymbol s
                ? s : Db.AllElements.OfType<FamilySymbol>().FirstOrDefault(t => t.CategoryId.Value == (long)BuiltInCategory.OST_AreaTags)
                      ?? throw new Exceptions.InvalidOperationException("No area tag family is loaded in the project.");
            var tag = new AreaTag(Db) { TypeId = type.Id, TaggedId = area.Id, OwnerViewIdValue = areaView.Id, LevelIdValue = area.LevelIdValue };
            tag.Init(new XYZ(point.U, point.V, areaView.GenLevel?.Elevation ?? 0));
            return Db.Add(tag);
        }

        public ModelCurve NewAreaBoundaryLine(SketchPlane sketchPlane, Curve geometryCurve, ViewPlan areaView)
        {
            if (areaView is null || areaView.ViewType != ViewType.AreaPlan)
                throw new Exceptions.ArgumentException("Area boundary lines can only be drawn in area plans.");
            var line = NewModelCurve(geometryCurve, sketchPlane);
            line.CategoryId = new ElementId(BuiltInCategory.OST_AreaSchemeLines);
            line.AreaSchemeId = areaView.AreaSchemeIdValue;
            line.LevelIdValue = areaView.LevelIdValue;
            return line;
        }
    }
}

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        public bool LoadFamily(string filename) => LoadFamily(filename, out _);

        // False (with the loaded family) when a family of that name is already in the project.
        public bool LoadFamily(string filename, out Family family)
        {
            CheckModifiable();
            var name = Path.GetFileNameWithoutExtension(filename);
            if (AllElements.OfType<Family>().FirstOrDefault(f => f.NameValue == name) is { } existing)
            {
                family = existing;
                return false;
            }
            using var json = ModelFile.ReadFile(filename);
            var source = ModelFile.Open(Application, filename, family: true, json.RootElement);
            try
            {
                var points = source.AllElements.Select(e => e.get_BoundingBox(null)).OfType<BoundingBoxXYZ>()
                    .SelectMany(b => new[] { b.Min, b.Max }).ToList();
                family = Add(new Family(this)
                {
                    NameValue = name,
                    Extent = points.Count == 0 ? null
                        : new BoundingBoxUV(points.Min(p => p.X), points.Min(p => p.Y), points.Max(p => p.X), points.Max(p => p.Y)),
                    Content = json.RootElement.Clone(),
                });
                var symbol = new FamilySymbol(this) { NameValue = name, FamilyId = family.Id, CategoryId = source.FamilyCategoryId };
                symbol.Deactivate();
                Add(symbol);
                return true;
            }
            finally { source.Close(false); }
        }

        public bool Import(string file, DWGImportOptions options, View pDBView, out ElementId elementId)
        {
            CheckModifiable();
            var instance = ImportInstance.Import(this, file, options, pDBView);
            elementId = instance?.Id ?? ElementId.InvalidElementId;
            return instance is not null;
        }
    }
}
