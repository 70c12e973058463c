/*
 * Declares view-side operations that mirror the sheet service: loading views with their Yes/No
 * flags, writing one flag, and creating or deleting named drawing lists.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using VELDELIA.Infrastructure;
using VELDELIARevitElement;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELDELIA.RevitServices;

public interface IViewExportService : IRegisterAsService
{
    Task<List<VELDELIARevitView>> GetAllViewsWithYesNoAsync(Document doc);

    /// <summary>任意のYes/Noパラメータを書く</summary>
    void WriteYesNoParameter(Document doc, VELDELIARevitView view, string paramName, bool value);

    /// <summary>
    /// Has the same signature as ISheetService.CreateDrawingList.
    /// </summary>
    bool CreateDrawingList(UIApplication uiApp, Document doc, string listName);

    bool DeleteDrawingList(Document doc, string listName);
}
