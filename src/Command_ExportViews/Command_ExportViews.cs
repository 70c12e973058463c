/*
 * Revit external command that initializes the bootstrapper and then starts the export-views window
 * through the registered command host without waiting for it. Any exception raised while launching
 * is shown in an error message box instead of being returned to Revit.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using VELDELIA.Infrastructure;
using VELDELIACommandAttributes;

#nullable enable
namespace Command_ExportViews;

/// <summary>
/// Command that exports plain views (plans, sections, 3D, drafting) to PDF
/// or DWG, using the same drawing-list flow as the Sheets command.
/// </summary>
[VELDELIACommand("C.011", 0, "FABAtool", "Output")]
[Transaction(TransactionMode.Manual)]
public class Command_ExportViews : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        VELDELIABootstrapper.Initialize();
        var uiApp = commandData.Application;
        var doc = uiApp.ActiveUIDocument.Document;

        // The launch task is discarded, so Execute reports success to Revit right away; a launch
        // error only surfaces through the catch in RunAsync.
        _ = RunAsync(uiApp, doc);
        return Result.Succeeded;
    }

    private async Task RunAsync(Autodesk.Revit.UI.UIApplication uiApp, Autodesk.Revit.DB.Document doc)
    {
        try
        {
            await VELDELIABootstrapper.Get<ICommandHost>().Launch<ExportViewsViewModel>(uiApp, doc).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.GetType().Name + "\n\n" + ex.Message,
                "FABAtool Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
