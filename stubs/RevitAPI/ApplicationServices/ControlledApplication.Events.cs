// Revit stand-in (RevitAPI): the ApplicationInitialized event; whoever plays Revit's part raises it once Revit has
// started, through RaiseApplicationInitialized.
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public partial class ControlledApplication
    {
        public event EventHandler<ApplicationInitializedEventArgs> ApplicationInitialized;

        public void RaiseApplicationInitialized() => ApplicationInitialized?.Invoke(this, new ApplicationInitializedEventArgs());
    }
}
