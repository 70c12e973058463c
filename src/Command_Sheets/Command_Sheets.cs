using System;
using System.Threading.Tasks;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using VELDELIA.Infrastructure;
using VELDELIACommandAttributes;

namespace Command_Sheets;

/// <summary>
/// The ribbon button of the Sheets command; App finds its text and tooltips in Tooltips by the class name.
/// </summary>
[VELDELIACommand("C.007", 0, "FABAtool", "Output")]
[Transaction(TransactionMode.Manual)]
public class Command_Sheets : IExternalCommand
{
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        VELDELIABootstrapper.Initialize();
        var uiApp = commandData.Application;
        // Launch is not awaited, so Execute returns at once; RunAsync reports its own failures.
        _ = RunAsync(uiApp, uiApp.ActiveUIDocument.Document);
        return Result.Succeeded;
    }

    private static async Task RunAsync(UIApplication uiApp, Document doc)
    {
        try
        {
            await VELDELIABootstrapper.Get<ICommandHost>().Launch<SheetsViewModel>(uiApp, doc);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.GetType().Name + "\n\n" + ex.Message, "FABAtool Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
