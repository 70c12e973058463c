/*
 * Revit command entry point that initializes the bootstrapper, starts an asynchronous launch of
 * CreatePatternViewModel through the ICommandHost service, and returns to Revit without waiting
 * for it. Any exception thrown during the launch is shown to the user in an error message box.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using VELDELIA.Infrastructure;
using VELDELIA.MVVM;
using VELDELIA.RevitServices;
using VELDELIA.Settings;
using VELDELIACommandAttributes;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Command_CreatePattern
{
    [VELDELIACommandAttribute("C.001", 0, "FABAtool", "Project Utilities")]
    [Transaction(TransactionMode.Manual)]
    public class Command_CreatePattern : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Must run before VELDELIABootstrapper.Get is used in RunAsync.
            VELDELIABootstrapper.Initialize();

            var uiApp = commandData.Application;
            var doc = uiApp.ActiveUIDocument.Document;

            // The task is discarded, so Execute returns before the launch finishes; RunAsync
            // catches its own exceptions because nothing awaits it.
            _ = RunAsync(uiApp, doc);
            return Result.Succeeded;
        }

        private async Task RunAsync(UIApplication uiApp, Autodesk.Revit.DB.Document doc)
        {
            try
            {
                await VELDELIABootstrapper.Get<ICommandHost>().Launch<CreatePatternViewModel>(uiApp, doc);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(
                    ex.GetType().Name + "\n\n" + ex.Message,
                    "FABAtool Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
