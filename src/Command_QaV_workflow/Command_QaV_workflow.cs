/*
 * Revit command that initializes the bootstrapper, resolves an ICommandHost from it and launches
 * QaVWorkflowViewModel for the active document. Failures during the launch are shown in an error
 * dialog instead of being reported to Revit.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using VELDELIA.Infrastructure;
using VELDELIACommandAttributes;
using System;
using System.Threading.Tasks;

namespace Command_QaV_workflow
{
    [VELDELIACommand("C.003", 0, "FABAtool", "QAV")]
    [Transaction(TransactionMode.Manual)]
    public class Command_QaV_workflow : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Initialization has to come first, because RunAsync resolves the command host from
            // the bootstrapper.
            VELDELIABootstrapper.Initialize();
            var uiApp = commandData.Application;
            var doc = uiApp.ActiveUIDocument.Document;
            // The task is discarded, so Execute returns Succeeded before the launch finishes;
            // errors from the launch reach only the catch in RunAsync.
            _ = RunAsync(uiApp, doc);
            return Result.Succeeded;
        }

        private async Task RunAsync(UIApplication uiApp, Document doc)
        {
            try
            {
                var host = VELDELIABootstrapper.Get<ICommandHost>();
                await host.Launch<QaVWorkflowViewModel>(uiApp, doc);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.GetType().Name + "\n\n" + ex.Message, "FABAtool Error",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
    }
}
