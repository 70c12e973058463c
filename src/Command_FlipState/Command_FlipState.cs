/*
 * Starts the flip-state tool as a Revit external command with manual transactions. Execute
 * initialises the VELDELIA bootstrapper, reads the active document and starts RunAsync without
 * awaiting it. RunAsync asks the command host to launch FlipStateViewModel for that application
 * and document. Revit therefore gets Succeeded even if the launch later fails, and any such
 * failure shows only as an error box.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using VELDELIA.Infrastructure;
using VELDELIA.MVVM;
using VELDELIA.RevitServices;
using VELDELIACommandAttributes;
using FABAstyles;
using System;
using System.Threading.Tasks;
using System.Windows;
using TaskManagement;

namespace Command_FlipState
{
    [VELDELIACommand("C.005", 0, "FABAtool", "Project Utilities")]
    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class Command_FlipState : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Runs before RunAsync, which resolves the command host from this bootstrapper.
            VELDELIABootstrapper.Initialize();
            var uiApp = commandData.Application;
            var doc = uiApp.ActiveUIDocument.Document;
            // The discarded task means exceptions never reach Revit as a failed Result, so
            // RunAsync must catch them itself.
            _ = RunAsync(uiApp, doc);
            return Result.Succeeded; // fire and forget
        }

        private async Task RunAsync(UIApplication uiApp, Document doc)
        {
            try
            {
                await VELDELIABootstrapper.Get<ICommandHost>().Launch<FlipStateViewModel>(uiApp, doc);
            }
            catch (Exception ex)
            {
                // Shows the exception type name, a blank line, and then its message.
                MessageBox.Show($"{ex.GetType().Name}\n\n{ex.Message}",
                                "FABAtool Error",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }
        }
    }
}
