/*
 * Creates a named pattern in a document from the UI application, with an integer precision.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using VELDELIA.Infrastructure;

namespace VELDELIA.RevitServices
{
    public interface IPatternService : IRegisterAsService
    {
        void CreatePattern(UIApplication uiApp, Document doc, string patternName, int precision);
    }
}
