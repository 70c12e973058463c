// Revit stand-in (RevitAPI): application and document event arguments.
namespace Autodesk.Revit.DB.Events
{
    public class ApplicationInitializedEventArgs : EventArgs { }
}
