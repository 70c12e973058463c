/*
 * Declares a contract for creating objects by type, optionally supplying a Revit document,
 * application and path.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace VELDELIA.Infrastructure
{
    public interface IViewModelFactory
    {
        T Create<T>() where T : class;
        T Create<T>(Document doc, UIApplication uiApp) where T : class;
        T Create<T>(Document doc, UIApplication uiApp,string path) where T : class;
    }
}
