// Revit stand-in (RevitAPI): a collector over a stand-in Document's elements; each call narrows the set.
namespace Autodesk.Revit.DB
{
    public abstract class ElementFilter
    {
        internal abstract bool Passes(Element element);
    }

    public class ElementMulticategoryFilter : ElementFilter
    {
        private readonly HashSet<BuiltInCategory> _categories;
        public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories) { _categories = categories.ToHashSet(); }
        internal override bool Passes(Element element) => element.Category != null && _categories.Contains(element.Category.BuiltInCategory);
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> _elements;

        public FilteredElementCollector(Document document) { _elements = document.Elements; }

        /// <summary>The elements the view owns (its annotations; a sheet's title blocks and viewports).</summary>
        public FilteredElementCollector(Document document, ElementId viewId) { _elements = document.Elements.Where(e => e.OwnerViewId == viewId); }

        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds)
        {
            var ids = elementIds.ToHashSet();
            _elements = document.Elements.Where(e => ids.Contains(e.Id));
        }

        public FilteredElementCollector OfClass(Type type) => Narrow(type.IsInstanceOfType);
        public FilteredElementCollector OfCategory(BuiltInCategory category) => Narrow(e => e.Category?.BuiltInCategory == category);
        public FilteredElementCollector WhereElementIsElementType() => Narrow(e => e is ElementType);
        public FilteredElementCollector WhereElementIsNotElementType() => Narrow(e => e is not ElementType);
        public FilteredElementCollector WherePasses(ElementFilter filter) => Narrow(filter.Passes);
        /// <summary>
        /// With no filter applied this returns every element, and so does enumerating; Revit throws
        /// InvalidOperationException until a filter has been applied.
        /// </summary>
        public IList<Element> ToElements() => _elements.ToList();

        public IEnumerator<Element> GetEnumerator() => _elements.ToList().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        private FilteredElementCollector Narrow(Func<Element, bool> predicate)
        {
            var previous = _elements;
            _elements = previous.Where(predicate);
            return this;
        }
    }
}
