/*
 * Contract for exporting a set of sheets into an output folder with sheet export options,
 * returning a string.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using VELDELIA.Infrastructure;
using VELDELIA.OpenXml;
using VELDELIARevitElement;

namespace VELDELIA.RevitServices
{
    public interface IPrintService : IRegisterAsService
    {
        /// <summary>
        /// The list name, revision info and Excel page setup are optional and default to null.
        /// </summary>
        string PrintSheets(Document doc, IEnumerable<VELDELIARevitSheet> sheets, string outputFolder,
                           SheetExportOptions options, string listName = null, DrawingListRevisionInfo listInfo = null, ExcelPageSetup drawingListPageSetup = null);
    }
}
