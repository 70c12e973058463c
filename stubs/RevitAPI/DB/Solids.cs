// Revit stand-in (RevitAPI): solid geometry as axis-aligned boxes. An element's geometry is the box of its extent
// (a family instance's comes inside a geometry instance); volumes, faces and intersections are computed from the boxes.
using System.Collections;

namespace Autodesk.Revit.DB
{
    public partial class XYZ
    {
        public static readonly XYZ BasisZ = new XYZ(0, 0, 1);
        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator *(XYZ a, double f) => new XYZ(a.X * f, a.Y * f, a.Z * f);
        public double DotProduct(XYZ other) => X * other.X + Y * other.Y + Z * other.Z;
        public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        public double GetLength() => Math.Sqrt(DotProduct(this));
        public XYZ Normalize() => this * (1 / GetLength());

        internal static XYZ Pick(XYZ a, XYZ b, Func<double, double, double> f) => new XYZ(f(a.X, b.X), f(a.Y, b.Y), f(a.Z, b.Z));
    }

    public enum ViewDetailLevel { Undefined, Coarse, Medium, Fine }

    public class Options
    {
        public bool ComputeReferences { get; set; }
        public bool IncludeNonVisibleObjects { get; set; }
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Medium;
    }

    public abstract class GeometryObject { }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly GeometryObject[] _objects;
        internal GeometryElement(params GeometryObject[] objects) { _objects = objects; }
        public IEnumerator<GeometryObject> GetEnumerator() => ((IEnumerable<GeometryObject>)_objects).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GeometryInstance : GeometryObject
    {
        private readonly GeometryElement _geometry;
        internal GeometryInstance(GeometryElement geometry) { _geometry = geometry; }
        public GeometryElement GetInstanceGeometry() => _geometry;
    }

    /// <summary>The box from Min to Max; an empty intersection is a solid of no volume and no faces.</summary>
    public class Solid : GeometryObject
    {
        internal Solid(XYZ min, XYZ max) { Min = min; Max = max; }
        internal XYZ Min { get; }
        internal XYZ Max { get; }
        private bool IsEmpty => !(Max.X > Min.X && Max.Y > Min.Y && Max.Z > Min.Z);

        public double Volume => IsEmpty ? 0 : (Max.X - Min.X) * (Max.Y - Min.Y) * (Max.Z - Min.Z);

        /// <summary>Top, bottom and the four sides, each facing out.</summary>
        public IList<Face> Faces
        {
            get
            {
                if (IsEmpty) return new List<Face>();
                XYZ x = new XYZ(1, 0, 0), y = new XYZ(0, 1, 0), z = XYZ.BasisZ, s = Max - Min;
                return new List<Face>
                {
                    new PlanarFace(new XYZ(Min.X, Min.Y, Max.Z), x, y, s.X, s.Y), new PlanarFace(Min, y, x, s.Y, s.X),
                    new PlanarFace(Min, x, z, s.X, s.Z), new PlanarFace(new XYZ(Min.X, Max.Y, Min.Z), z, x, s.Z, s.X),
                    new PlanarFace(Min, z, y, s.Z, s.Y), new PlanarFace(new XYZ(Max.X, Min.Y, Min.Z), y, z, s.Y, s.Z),
                };
            }
        }

        internal static Solid Bounding(IEnumerable<XYZ> points) =>
            new Solid(points.Aggregate((a, b) => XYZ.Pick(a, b, Math.Min)), points.Aggregate((a, b) => XYZ.Pick(a, b, Math.Max)));
    }

    public abstract class Face : GeometryObject { }

    /// <summary>A rectangle from Origin, Width along XVector and Height along YVector; its normal is XVector × YVector.</summary>
    public class PlanarFace : Face
    {
        private readonly double _width, _height;

        internal PlanarFace(XYZ origin, XYZ xVector, XYZ yVector, double width, double height)
        {
            Origin = origin;
            XVector = xVector;
            YVector = yVector;
            _width = width;
            _height = height;
        }

        public XYZ Origin { get; }
        public XYZ XVector { get; }
        public XYZ YVector { get; }
        public XYZ FaceNormal => XVector.CrossProduct(YVector);
        public double Area => _width * _height;

        public bool IsInside(UV point) => point.U >= 0 && point.U <= _width && point.V >= 0 && point.V <= _height;

        /// <summary>Two triangles over the rectangle's corners.</summary>
        public Mesh Triangulate()
        {
            XYZ a = Origin, b = a + XVector * _width, c = b + YVector * _height, d = a + YVector * _height;
            return new Mesh(new MeshTriangle(a, b, c), new MeshTriangle(a, c, d));
        }
    }

    public class Mesh
    {
        private readonly MeshTriangle[] _triangles;
        internal Mesh(params MeshTriangle[] triangles) { _triangles = triangles; }
        public int NumTriangles => _triangles.Length;
        public MeshTriangle get_Triangle(int index) => _triangles[index];
    }

    public class MeshTriangle
    {
        private readonly XYZ[] _vertices;
        internal MeshTriangle(params XYZ[] vertices) { _vertices = vertices; }
        public XYZ get_Vertex(int index) => _vertices[index];
    }

    public enum BooleanOperationsType { Intersect }

    public static class BooleanOperationsUtils
    {
        /// <summary>The overlap of the two boxes.</summary>
        public static Solid ExecuteBooleanOperation(Solid solid0, Solid solid1, BooleanOperationsType booleanType) =>
            new Solid(XYZ.Pick(solid0.Min, solid1.Min, Math.Max), XYZ.Pick(solid0.Max, solid1.Max, Math.Min));
    }

    public class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> _curves;
        private CurveLoop(IEnumerable<Curve> curves) { _curves = curves.ToList(); }
        public static CurveLoop Create(IList<Curve> curves) => new CurveLoop(curves);
        public IEnumerator<Curve> GetEnumerator() => _curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class GeometryCreationUtilities
    {
        /// <summary>The box spanned by the profile and its swept copy: exact for a rectangle swept along an axis.</summary>
        public static Solid CreateExtrusionGeometry(IList<CurveLoop> profileLoops, XYZ extrusionDir, double extrusionDist)
        {
            var points = profileLoops.SelectMany(l => l).SelectMany(c => new[] { c.GetEndPoint(0), c.GetEndPoint(1) }).ToList();
            return Solid.Bounding(points.Concat(points.Select(p => p + extrusionDir * extrusionDist)));
        }
    }

    /// <summary>Translations only.</summary>
    public class Transform
    {
        private Transform(XYZ origin) { Origin = origin; }
        public XYZ Origin { get; }
        public static Transform CreateTranslation(XYZ vector) => new Transform(vector);
        public XYZ OfPoint(XYZ point) => point + Origin;
    }

    public static class SolidUtils
    {
        public static Solid CreateTransformed(Solid solid, Transform transform) =>
            new Solid(transform.OfPoint(solid.Min), transform.OfPoint(solid.Max));
    }

    public abstract partial class Curve
    {
        /// <summary>The stand-in's curves are lines.</summary>
        public Curve CreateTransformed(Transform transform) =>
            Line.CreateBound(transform.OfPoint(GetEndPoint(0)), transform.OfPoint(GetEndPoint(1)));
    }

    public partial class Element
    {
        /// <summary>The box of the element's extent, none without one.</summary>
        public GeometryElement get_Geometry(Options options)
        {
            // options is not read, so detail level, references and hidden objects change nothing
            // here, while Revit's returned geometry varies with them.
            var box = get_BoundingBox(null);
            if (box == null) return null;
            var solid = new Solid(box.Min, box.Max);
            return this is FamilyInstance ? new GeometryElement(new GeometryInstance(new GeometryElement(solid))) : new GeometryElement(solid);
        }
    }

    public class ElementIntersectsElementFilter : ElementFilter
    {
        private readonly Element _element;
        public ElementIntersectsElementFilter(Element element) { _element = element; }

        public bool PassesFilter(Document document, ElementId elementId) => Passes(document.GetElement(elementId));

        /// <summary>Another element whose geometry (its extent's box) overlaps the element's with some volume.</summary>
        internal override bool Passes(Element element)
        {
            BoundingBoxXYZ a = _element.get_BoundingBox(null), b = element?.get_BoundingBox(null);
            return a != null && b != null && element.Id != _element.Id
                && BooleanOperationsUtils.ExecuteBooleanOperation(new Solid(a.Min, a.Max), new Solid(b.Min, b.Max), BooleanOperationsType.Intersect).Volume > 0;
        }
    }
}
