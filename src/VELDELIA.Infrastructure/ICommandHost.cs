/*
 * Declares a contract for launching a command by its view model type, given the Revit application
 * and document.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using VELDELIA.IO;
using VELDELIA.MVVM;
using System.Threading.Tasks;

namespace VELDELIA.Infrastructure
{
    public interface ICommandHost
    {
        Task Launch<TViewModel>(UIApplication app, Document doc) where TViewModel : BaseCommandViewModel;

    }
}
