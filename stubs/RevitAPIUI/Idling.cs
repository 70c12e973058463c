// Revit stand-in (RevitAPIUI): the Idling event of the startup application. Revit raises it whenever it waits for
// the user, with the session's UIApplication as sender; whoever plays Revit's part raises it through RaiseIdling.
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
    public partial class UIControlledApplication
    {
        public event EventHandler<IdlingEventArgs> Idling;

        public void RaiseIdling(UIApplication session) => Idling?.Invoke(session, new IdlingEventArgs());
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs { }
}
