/*
 * Revit entry point for the command: it initializes the bootstrapper, then asks the registered
 * ICommandHost to launch the TypeParametersViewModel for the active document. Launching is started
 * without being awaited.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using VELDELIA.Infrastructure;
using VELDELIACommandAttributes;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Command_TypeParameters
{
    [VELDELIACommandAttribute(
        commandName: "C.009",
        availability: 1,
        tabName: "FABAtool",
        panelName: "Project Utilities")]
    [Transaction(TransactionMode.Manual)]
    public class Command_TypeParameters : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            VELDELIABootstrapper.Initialize();

            var uiApp = commandData.Application;
            var doc = uiApp.ActiveUIDocument.Document;

            // The task is discarded, so Execute returns Succeeded at once, even if the launch
            // later fails. A failure is shown to the user in RunAsync's message box and is not
            // returned to Revit through message.
            _ = RunAsync(uiApp, doc);
            return Result.Succeeded;
        }

        private async System.Threading.Tasks.Task RunAsync(UIApplication uiApp, Autodesk.Revit.DB.Document doc)
        {
            try
            {
                await VELDELIABootstrapper.Get<ICommandHost>().Launch<TypeParametersViewModel>(uiApp, doc);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.GetType().Name + "\n\n" + ex.Message, "FABAtool Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
