// Revit stand-in (RevitAPI): family types and instances, detail curves with their line style, and tags.
namespace Autodesk.Revit.DB
{
    public class FamilySymbol : ElementType
    {
        /// <summary>Stand-in only: a family type in a category.</summary>
        public FamilySymbol(Document document, BuiltInCategory category, string familyName, string name) : base(document)
        {
            Category = Category.Of(category);
            FamilyName = familyName;
            Name = name;
        }
    }

    public class FamilyInstance : Element
    {
        /// <summary>Stand-in only: an instance of <paramref name="symbol"/>, in its category.</summary>
        public FamilyInstance(Document document, FamilySymbol symbol) : base(document)
        {
            Category = symbol.Category;
            SetTypeId(symbol.Id);
            Name = symbol.Name;
        }

        public FamilySymbol Symbol => Document.GetElement(GetTypeId()) as FamilySymbol;
        public bool Mirrored { get; set; }

        /// <summary>Placed at the origin, an instance spans its type's extent.</summary>
        public override BoundingBoxXYZ get_BoundingBox(View view) => Extent ?? Symbol?.Extent;
    }

    public class GraphicsStyle : Element
    {
        public GraphicsStyle(Document document, string name) : base(document) { Name = name; }
    }

    public class CurveElement : Element
    {
        public CurveElement(Document document, Curve curve, GraphicsStyle lineStyle) : base(document)
        {
            GeometryCurve = curve;
            LineStyle = lineStyle;
            Category = Category.Of(BuiltInCategory.OST_Lines);
        }

        public Curve GeometryCurve { get; }
        public Element LineStyle { get; }
    }

    public class DetailCurve : CurveElement
    {
        /// <summary>Stand-in only: a detail line drawn in a view with a line style.</summary>
        public DetailCurve(Document document, Curve curve, GraphicsStyle lineStyle) : base(document, curve, lineStyle) { }
    }

    public class IndependentTag : Element
    {
        private readonly HashSet<ElementId> _tagged;

        /// <summary>Stand-in only: a tag of <paramref name="category"/> owned by a view, tagging local elements.</summary>
        public IndependentTag(Document document, ElementId ownerViewId, BuiltInCategory category, params ElementId[] taggedIds) : base(document)
        {
            OwnerViewId = ownerViewId;
            Category = Category.Of(category);
            _tagged = taggedIds.ToHashSet();
        }

        public ISet<ElementId> GetTaggedLocalElementIds() => _tagged.Where(id => Document.GetElement(id) != null).ToHashSet();
        public ISet<Element> GetTaggedLocalElements() => GetTaggedLocalElementIds().Select(Document.GetElement).ToHashSet();

        internal override bool DependsOn(Element other) => _tagged.Contains(other.Id);
    }
}
