// Revit stand-in (RevitAPIUI): the document's selection, reached from its UIDocument.
namespace Autodesk.Revit.UI
{
    public partial class UIDocument
    {
        private global::Autodesk.Revit.UI.Selection.Selection _selection;
        public global::Autodesk.Revit.UI.Selection.Selection Selection => _selection ??= new(Document);
    }
}
