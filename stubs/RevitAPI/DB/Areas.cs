// Revit stand-in (RevitAPI): area schemes and areas. An area's size (square feet) is given when a test builds it.
namespace Autodesk.Revit.DB
{
    public class AreaScheme : Element
    {
        public AreaScheme(Document document, string name) : base(document) { Name = name; }
    }

    public class SpatialElement : Element
    {
        public SpatialElement(Document document, double area) : base(document) { Area = area; }
        public double Area { get; }
    }

    public class Area : SpatialElement
    {
        /// <summary>Stand-in only: an area of <paramref name="scheme"/> measuring <paramref name="area"/> square feet.</summary>
        public Area(Document document, AreaScheme scheme, double area) : base(document, area)
        {
            AreaScheme = scheme;
            Category = Category.Of(BuiltInCategory.OST_Areas);
        }

        public AreaScheme AreaScheme { get; }
    }
}
