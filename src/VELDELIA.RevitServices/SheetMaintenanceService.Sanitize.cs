using Autodesk.Revit.DB;

namespace VELDELIA.RevitServices;

public partial class SheetMaintenanceService
{
    /// <summary>
    /// Sheet number and name become export file names, so characters a file name cannot hold are
    /// replaced with "_". A value is written only when it changed and is not left empty.
    /// </summary>
    private static void SanitizeIdentifiers(ViewSheet sheet)
    {
        var number = _invalidCharRegex.Replace(sheet.SheetNumber ?? "", "_").Trim();
        if (number.Length > 0 && number != sheet.SheetNumber) sheet.SheetNumber = number;

        var name = _invalidCharRegex.Replace(sheet.Name ?? "", "_").Trim();
        if (name.Length > 0 && name != sheet.Name) sheet.Name = name;
    }
}
