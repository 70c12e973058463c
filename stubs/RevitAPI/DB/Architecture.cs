// Revit stand-in (RevitAPI): levels, floors with their sketch and slab shape, walls, rooms, design options, element
// locations, sketch planes and room-separation lines. A floor is a box; its sketch profile is the box's top outline.
using System.Collections;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB
{
    public class Location { }

    public class LocationPoint : Location
    {
        public LocationPoint(XYZ point) { Point = point; }
        public XYZ Point { get; }
    }

    public partial class Element
    {
        /// <summary>Stand-in only: set while a test builds its document.</summary>
        public Location Location { get; set; }
        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
        public DesignOption DesignOption { get; set; }

        /// <summary>The elements deleted with this one, or members of this design option, that pass the filter.</summary>
        public IList<ElementId> GetDependentElements(ElementFilter filter) =>
            Document.Elements.Where(e => (e.DependsOn(this) || e.DesignOption == this) && (filter == null || filter.Passes(e)))
                .Select(e => e.Id).ToList();
    }

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly BuiltInCategory _category;
        public ElementCategoryFilter(BuiltInCategory category) { _category = category; }
        internal override bool Passes(Element element) => element.Category?.BuiltInCategory == _category;
    }

    public class DesignOption : Element
    {
        private readonly Element _optionSet;

        /// <summary>Stand-in only: an option of <paramref name="optionSet"/> (an element of the design option sets category).</summary>
        public DesignOption(Document document, Element optionSet) : base(document)
        {
            _optionSet = optionSet;
            Category = Category.Of(BuiltInCategory.OST_DesignOptions);
        }

        internal override bool DependsOn(Element other) => other == _optionSet;
    }

    public class Level : Element
    {
        /// <summary>Stand-in only: a level at <paramref name="elevation"/> feet.</summary>
        public Level(Document document, string name, double elevation) : base(document)
        {
            Category = Category.Of(BuiltInCategory.OST_Levels);
            Name = name;
            ProjectElevation = elevation;
        }

        public double ProjectElevation { get; }
    }

    public class CurveArray : IEnumerable<Curve>
    {
        private readonly List<Curve> _curves = new();
        public void Append(Curve curve) => _curves.Add(curve);
        public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CurveArrArray : IEnumerable<CurveArray>
    {
        private readonly CurveArray[] _loops;
        internal CurveArrArray(params CurveArray[] loops) { _loops = loops; }
        public IEnumerator<CurveArray> GetEnumerator() => ((IEnumerable<CurveArray>)_loops).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Sketch : Element
    {
        internal Sketch(Document document, CurveArrArray profile) : base(document) { Profile = profile; }
        public CurveArrArray Profile { get; }
    }

    public class Floor : Element
    {
        private readonly SlabShapeEditor _shape;

        /// <summary>Stand-in only: a floor on <paramref name="level"/> filling the box from min to max, its "Area" the box's plan area.</summary>
        public Floor(Document document, Level level, XYZ min, XYZ max) : base(document)
        {
            Category = Category.Of(BuiltInCategory.OST_Floors);
            LevelId = level.Id;
            Extent = new BoundingBoxXYZ { Min = min, Max = max };
            var outline = new CurveArray();
            var corners = new[] { new XYZ(min.X, min.Y, max.Z), new XYZ(max.X, min.Y, max.Z), max, new XYZ(min.X, max.Y, max.Z) };
            for (int i = 0; i < 4; i++) outline.Append(Line.CreateBound(corners[i], corners[(i + 1) % 4]));
            SketchId = new Sketch(document, new CurveArrArray(outline)).Id;
            AddParameter(new Parameter("Area", StorageType.Double, (max.X - min.X) * (max.Y - min.Y), isReadOnly: true));
            _shape = new SlabShapeEditor(this);
        }

        public ElementId SketchId { get; }
        public SlabShapeEditor GetSlabShapeEditor() => _shape;
    }

    public class SlabShapeEditor
    {
        private readonly Floor _floor;
        internal SlabShapeEditor(Floor floor) { _floor = floor; }

        /// <summary>True once the slab's shape is edited (stand-in only: a test sets it).</summary>
        public bool IsEnabled { get; set; }

        public void ResetSlabShape()
        {
            _floor.Document.RequireTransaction();
            var old = IsEnabled;
            _floor.Document.Record(() => IsEnabled = old);
            IsEnabled = false;
        }
    }

    public class Wall : Element
    {
        /// <summary>Stand-in only: a wall, room-bounding as new walls are.</summary>
        public Wall(Document document) : base(document)
        {
            Category = Category.Of(BuiltInCategory.OST_Walls);
            AddParameter(new Parameter(BuiltInParameter.WALL_ATTR_ROOM_BOUNDING, "Room Bounding", StorageType.Integer, 1, SpecTypeId.Boolean.YesNo));
        }
    }

    public class SketchPlane : Element
    {
        private SketchPlane(Document document, ElementId levelId) : base(document) { LevelId = levelId; }

        /// <summary>A horizontal plane at the level.</summary>
        public static SketchPlane Create(Document document, ElementId levelId)
        {
            document.RequireTransaction();
            if (document.GetElement(levelId) is not Level) throw new Exceptions.ArgumentException("The id is not a level.");
            return new SketchPlane(document, levelId);
        }
    }

    /// <summary>A room-separation line; the curves created together form one loop.</summary>
    public class ModelCurve : CurveElement
    {
        internal ModelCurve(Document document, Curve curve, SketchPlane sketchPlane, CurveArray loop) : base(document, curve, null)
        {
            Category = Category.Of(BuiltInCategory.OST_RoomSeparationLines);
            SketchPlane = sketchPlane;
            Loop = loop;
        }

        public SketchPlane SketchPlane { get; }
        internal CurveArray Loop { get; }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    /// <summary>A room spans its plan outline from its level's elevation up by its "Limit Offset"; without an outline it
    /// is not enclosed and holds no point.</summary>
    public class Room : SpatialElement
    {
        private readonly UV _min, _max;

        /// <summary>Stand-in only: a room on <paramref name="level"/> over the outline from min to max (feet).</summary>
        public Room(Document document, Level level, UV min, UV max, double limitOffset = 10.0)
            : base(document, min == null ? 0 : (max.U - min.U) * (max.V - min.V))
        {
            Category = Category.Of(BuiltInCategory.OST_Rooms);
            LevelId = level.Id;
            _min = min;
            _max = max;
            AddParameter(new Parameter("Limit Offset", StorageType.Double, limitOffset, SpecTypeId.Length));
        }

        public override BoundingBoxXYZ get_BoundingBox(View view)
        {
            if (_min == null) return null;
            var z = ((Level)Document.GetElement(LevelId)).ProjectElevation;
            return new BoundingBoxXYZ { Min = new XYZ(_min.U, _min.V, z), Max = new XYZ(_max.U, _max.V, z + LookupParameter("Limit Offset").AsDouble()) };
        }

        public bool IsPointInRoom(XYZ point) => get_BoundingBox(null) is { } b
            && b.Min.X <= point.X && point.X <= b.Max.X && b.Min.Y <= point.Y && point.Y <= b.Max.Y && b.Min.Z <= point.Z && point.Z <= b.Max.Z;
    }
}
