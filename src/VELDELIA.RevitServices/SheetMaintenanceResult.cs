/*
 * Holds the outcome of one maintenance run: the sheet count, the number of enabled steps, and
 * warnings from sheets that failed or shared parameters that could not be created.
 */
namespace VELDELIA.RevitServices;

public class SheetMaintenanceResult
{
    public int SheetsProcessed { get; set; }
    public int OperationsRun { get; set; }
    public List<string> Warnings { get; } = [];
}
