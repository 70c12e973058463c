// Revit stand-in (RevitAPIUI): the session events the add-in relays. Whoever plays Revit's part (the example or a
// test) raises them through the Raise* methods, which Revit's own API does not have.
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public partial class UIApplication
    {
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        public event EventHandler<ViewActivatedEventArgs> ViewActivated;

        public void RaiseSelectionChanged() => SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());

        /// <summary>A view of the given document became active; that document becomes the active one.</summary>
        public void RaiseViewActivated(Document document)
        {
            ActiveUIDocument = new UIDocument(document);
            ViewActivated?.Invoke(this, new ViewActivatedEventArgs(document));
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class SelectionChangedEventArgs : EventArgs { }

    public class ViewActivatedEventArgs : EventArgs
    {
        public ViewActivatedEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }
}
