/*
 * Declares sheet operations: loading sheets with their Yes/No flags, choosing a default selection,
 * writing edits back, validating a selection, and managing named drawing lists and their revision
 * state.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using VELDELIARevitElement;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VELDELIA.RevitServices;

public interface ISheetService
{
    Task<List<VELDELIARevitSheet>> GetAllSheetsWithYesNoAsync(Document doc);

    List<VELDELIARevitSheet> GetDefaultSelectedList(List<VELDELIARevitSheet> allSheets);

    Task UpdateSheetsAsync(Document doc, IEnumerable<VELDELIARevitSheet> modifiedSheets);

    /// <summary>
    /// Returns a list of strings about the selected sheets rather than throwing or returning a
    /// flag.
    /// </summary>
    Task<List<string>> ValidateSheetsAsync(Document doc, IEnumerable<VELDELIARevitSheet> selectedSheets);

    /// <summary>任意のYes/Noパラメータを書く</summary>
    void WriteYesNoParameter(Document doc, VELDELIARevitSheet sheet, string paramName, bool value);

    /// <summary>図面リスト単位の改訂状態</summary>
    DrawingListRevisionInfo GetListRevisionInfo(Document doc, string listName);

    void PublishListRevision(Document doc, string listName);

    /// <summary>
    /// Takes a DrawingListRevisionInfo, the type GetListRevisionInfo returns, as the baseline the
    /// sheets are compared against.
    /// </summary>
    List<VELDELIARevitSheet> FilterNewOrAltered(
        IEnumerable<VELDELIARevitSheet> sheets, DrawingListRevisionInfo previousInfo);

    /// <summary>
    /// Takes the UIApplication as well as the Document, unlike DeleteDrawingList.
    /// </summary>
    bool CreateDrawingList(UIApplication uiApp, Document doc, string listName);

    bool DeleteDrawingList(Document doc, string listName);
}
