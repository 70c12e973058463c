/*
 * Applies flip-state settings to a Revit document and reports the result.
 */
using Autodesk.Revit.DB;
using VELDELIA.Infrastructure;

namespace VELDELIA.RevitServices
{
    public interface IFlipStateService : IRegisterAsService
    {
        FlipStateResult FlipStates(Document doc, FlipStateSettings settings);
    }
}
