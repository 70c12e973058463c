/*
 * Declares the two operations on a Revit document that the workflow view model calls.
 */
using Autodesk.Revit.DB;

namespace Command_QaV_workflow
{
    public interface IQaVWorkflowService
    {
        void WriteParameters(Document doc, QaVWorkflowParameters parameters);
        void CreateRoomsFromFloors(Document doc);
    }
}
