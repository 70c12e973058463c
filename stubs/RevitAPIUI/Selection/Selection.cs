// Revit stand-in (RevitAPIUI): the user's selection in a document. Picking hands back the selected elements
// the filter allows, as if the user had picked them; with none, the user is taken to have cancelled.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing, Element, PointOnElement, Edge, Face, LinkedElement, Subelement }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    public class Selection
    {
        private readonly Document _document;
        private List<ElementId> _ids = new();

        internal Selection(Document document) { _document = document; }

        public ICollection<ElementId> GetElementIds() => _ids.ToList();

        public void SetElementIds(ICollection<ElementId> elementIds) => _ids = elementIds.ToList();

        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            var picked = _ids.Select(_document.GetElement).Where(e => e != null && selectionFilter.AllowElement(e))
                .Select(e => new Reference(e)).ToList();
            return picked.Count > 0 ? picked : throw new Exceptions.OperationCanceledException("The user cancelled the pick.");
        }
    }
}
