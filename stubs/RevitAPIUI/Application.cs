// Revit stand-in (RevitAPIUI): the add-in entry points and the UI session objects that whoever plays
// Revit's part (the example or a test) creates and hands to the add-in.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public partial class UIControlledApplication
    {
        public UIControlledApplication(ApplicationServices.ControlledApplication controlledApplication)
        {
            ControlledApplication = controlledApplication;
        }

        public ApplicationServices.ControlledApplication ControlledApplication { get; }
    }

    public partial class UIApplication
    {
        public UIApplication(ApplicationServices.Application application) { Application = application; Current = this; }

        public ApplicationServices.Application Application { get; }
        /// <summary>
        /// Settable here, unlike Revit, where it is read-only.
        /// </summary>
        public UIDocument ActiveUIDocument { get; set; }
    }

    public partial class UIDocument
    {
        public UIDocument(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }
}
