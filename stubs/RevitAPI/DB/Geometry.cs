// Revit stand-in (RevitAPI): points, boxes, curves and references, as plain values (feet).
namespace Autodesk.Revit.DB
{
    public partial class XYZ
    {
        public static readonly XYZ Zero = new XYZ(0, 0, 0);
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    public class UV
    {
        public UV(double u, double v) { U = u; V = v; }
        public double U { get; }
        public double V { get; }
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
    }

    public abstract partial class Curve
    {
        public abstract XYZ GetEndPoint(int index);
    }

    public class Line : Curve
    {
        private readonly XYZ[] _ends;
        private Line(XYZ start, XYZ end) { _ends = new[] { start, end }; }
        /// <summary>
        /// There is no length check here; Revit throws when the two points are closer than its
        /// short-curve tolerance.
        /// </summary>
        public static Line CreateBound(XYZ start, XYZ end) => new Line(start, end);
        public override XYZ GetEndPoint(int index) => _ends[index];
    }

    public class Reference
    {
        public Reference(Element element) { ElementId = element.Id; }
        public ElementId ElementId { get; }
    }

    public partial class Document
    {
        public Element GetElement(Reference reference) => GetElement(reference?.ElementId);
    }

    public partial class Element
    {
        /// <summary>Stand-in only: the element's extent, set while a test builds its document.</summary>
        public BoundingBoxXYZ Extent { get; set; }

        public virtual BoundingBoxXYZ get_BoundingBox(View view) => Extent;
    }
}
