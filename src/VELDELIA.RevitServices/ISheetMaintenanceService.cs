/*
 * Declares one maintenance run over a given set of sheets, driven by a settings object and
 * returning a result object.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using VELDELIA.Infrastructure;
using System.Collections.Generic;

namespace VELDELIA.RevitServices;

public interface ISheetMaintenanceService : IRegisterAsService
{
    SheetMaintenanceResult Run(
        UIApplication uiApp,
        Document doc,
        IEnumerable<ViewSheet> sheets,
        SheetMaintenanceSettings settings);
}
