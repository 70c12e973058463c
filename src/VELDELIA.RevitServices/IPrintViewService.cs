/*
 * Exports views into a folder; PrintViewService returns null for an empty list, and otherwise the
 * export folder it created.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using VELDELIA.Infrastructure;
using VELDELIARevitElement;

namespace VELDELIA.RevitServices
{
    public interface IPrintViewService : IRegisterAsService
    {
        string PrintViews(Document doc, IEnumerable<VELDELIARevitView> views, string outputFolder, SheetExportOptions options);
    }
}
