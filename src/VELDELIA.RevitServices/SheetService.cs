/*
 * Reads every sheet in a Revit document into VELDELIARevitSheet records and writes changed
 * parameter values back. Each record carries dates, revision, paper size and scale, and its
 * parameters are sorted by storage type. A drawing list is a Yes/No shared parameter on sheets
 * plus three text parameters on Project Information that hold the list's revision, revision date
 * and document date. CreateDrawingList and DeleteDrawingList manage these four parameters
 * together. PublishListRevision steps the revision and stamps today's date, and FilterNewOrAltered
 * later compares each sheet's issue and revision dates with that stored date. The async methods do
 * their work before returning an already completed task.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using VELDELIA.Infrastructure;
using VELDELIARevitElement;
using FenroVo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace VELDELIA.RevitServices
{
    /// <summary>
    /// Service for managing sheets, including retrieval, modification, and updating of parameters.
    /// </summary>
    public class SheetService : ISheetService, IRegisterAsService
    {
        public Task<List<VELDELIARevitSheet>> GetAllSheetsWithYesNoAsync(Document doc)
        {
            // Collects every ViewSheet element in the document. The order of the result follows
            // the collector, not the sheet number.
            var collector = new FilteredElementCollector(doc);
            IEnumerable<ViewSheet> sheets = collector.OfClass(typeof(ViewSheet)).Cast<ViewSheet>();

            var sheetDtos = new List<VELDELIARevitSheet>();

            foreach (ViewSheet sheet in sheets)
            {
                // A missing date or revision parameter becomes an empty string, and a sheet
                // without a category gets "Unknown". Both Name and SheetName take the sheet's
                // name.
                var dto = new VELDELIARevitSheet
                {
                    Id = sheet.Id.Value,
                    UniqueId = sheet.UniqueId,
                    SheetName = sheet.Name,
                    SheetNumber = sheet.SheetNumber,
                    Name = sheet.Name,
                    Category = sheet.Category?.Name ?? "Unknown",
                    IssueDate = sheet.get_Parameter(BuiltInParameter.SHEET_ISSUE_DATE)?.AsString() ?? string.Empty,
                    RevisionDate = sheet.get_Parameter(BuiltInParameter.SHEET_CURRENT_REVISION_DATE)?.AsString() ?? string.Empty,
                    CurrentRevision = sheet.get_Parameter(BuiltInParameter.SHEET_CURRENT_REVISION)?.AsString() ?? string.Empty,
                    PaperSize = ResolvePaperSize(doc, sheet),
                    Scale = ResolveScale(sheet),
                };

                // Fills the typed parameter dictionaries, including the YesNoParameters that
                // GetDefaultSelectedList inspects.
                AddParameters(dto, sheet);
                sheetDtos.Add(dto);
            }

            return Task.FromResult(sheetDtos);
        }

        public List<VELDELIARevitSheet> GetDefaultSelectedList(List<VELDELIARevitSheet> allSheets)
        {
            // A sheet counts as preselected when any Yes/No parameter whose name starts with
            // "VELDELIA" holds true, or a non-zero int as GetParameterValue boxes it.
            var selection = allSheets
                .Where(s => s.YesNoParameters.Any(p =>
                    p.Key.StartsWith("VELDELIA") &&
                    (p.Value.Value is bool selected && selected || p.Value.Value is int ticked && ticked != 0)))
                .ToList();

            // Falls back to the whole input when nothing is ticked. For example, ten sheets with
            // no ticked VELDELIA flag return all ten, and an empty input returns that same empty
            // list.
            return selection.Count > 0 ? selection : allSheets;
        }

        /// <summary>
        /// Writes all edits inside one transaction. Only records flagged IsModified are touched,
        /// and within them only parameters flagged IsUpdated.
        /// </summary>
        public Task UpdateSheetsAsync(Document doc, IEnumerable<VELDELIARevitSheet> modifiedSheets)
        {
            using (Transaction t = new Transaction(doc, "Update Modified Sheets"))
            {
                t.Start();

                foreach (var sheetDto in modifiedSheets)
                {
                    if (!sheetDto.IsModified)
                        continue;

                    // If the id now points to a deleted element or to something that is not a
                    // sheet, the cast gives null and that record is skipped without notice.
                    var sheet = doc.GetElement(new ElementId(sheetDto.Id)) as ViewSheet;
                    if (sheet == null)
                        continue;

                    foreach (var param in sheetDto.AllParameters.Where(p => p.IsUpdated))
                    {
                        // Matches by the definition name that AddParameters stored. Missing or
                        // read-only parameters are skipped rather than reported.
                        var revitParam = sheet.LookupParameter(param.Name);
                        if (revitParam == null || revitParam.IsReadOnly)
                            continue;

                        // These case labels match the StorageType.ToString() text that
                        // AddParameters records. A value whose runtime type does not fit its
                        // storage type is silently not written. Doubles go in as given, in the
                        // same internal units AsDouble returned.
                        switch (param.StorageType)
                        {
                            case "Integer":
                                if (param.Value is int i) revitParam.Set(i);
                                break;
                            case "Double":
                                if (param.Value is double d) revitParam.Set(d);
                                break;
                            case "String":
                                if (param.Value is string s) revitParam.Set(s);
                                break;
                            case "ElementId":
                                // GetParameterValue boxes ElementId values as long, and ints are
                                // also accepted here.
                                if (param.Value is long l) revitParam.Set(new ElementId(l));
                                else if (param.Value is int intId) revitParam.Set(new ElementId(intId));
                                break;
                        }
                    }
                }

                // Commit runs once, after the loop. An exception from any Set leaves the using
                // block first, so none of the edits in this call are kept.
                t.Commit();
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Sets one named parameter on the sheet found by Id to 1 or 0. It returns quietly if the
        /// element or parameter is missing or read-only. Each call opens its own transaction, so
        /// toggling many sheets this way records one transaction per sheet.
        /// </summary>
        public void WriteYesNoParameter(Document doc, VELDELIARevitSheet sheet, string paramName, bool value)
        {
            var element = doc.GetElement(new ElementId(sheet.Id));
            if (element == null)
                return;

            var param = element.LookupParameter(paramName);
            if (param == null || param.IsReadOnly)
                return;

            using (Transaction t = new Transaction(doc, $"Set {paramName}"))
            {
                t.Start();
                // Yes/No parameters store integers, 1 for true and 0 for false. A failure reaches the
                // caller, and the uncommitted transaction rolls back when disposed.
                param.Set(value ? 1 : 0);
                t.Commit();
            }
        }

        /// <summary>
        /// The only check is for a blank or whitespace sheet number. The message uses the sheet's
        /// Name so the user can find it.
        /// </summary>
        public Task<List<string>> ValidateSheetsAsync(Document doc, IEnumerable<VELDELIARevitSheet> selectedSheets)
        {
            var issues = new List<string>();

            foreach (var sheet in selectedSheets)
            {
                if (string.IsNullOrWhiteSpace(sheet.SheetNumber))
                    issues.Add($"❌ Sheet \"{sheet.Name}\" is missing a number.");
            }

            return Task.FromResult(issues);
        }

        /// <summary>
        /// Missing parameters give empty dates and the revision "0". IncrementRevisionLetter treats
        /// "0" as no revision yet and turns it into "A".
        /// </summary>
        public DrawingListRevisionInfo GetListRevisionInfo(Document doc, string listName)
        {
            var info = new DrawingListRevisionInfo { ListName = listName };
            var project = doc.ProjectInformation;

            info.DocumentDate = project.LookupParameter(DrawingListParameterNames.DocumentDate(listName))?.AsString() ?? string.Empty;
            info.RevisionDate = project.LookupParameter(DrawingListParameterNames.RevisionDate(listName))?.AsString() ?? string.Empty;
            info.Revision = project.LookupParameter(DrawingListParameterNames.Revision(listName))?.AsString() ?? "0";

            return info;
        }

        /// <summary>
        /// Leaves the model unchanged if either the revision or the revision-date parameter is
        /// missing or read-only. The document-date parameter is never written here.
        /// </summary>
        public void PublishListRevision(Document doc, string listName)
        {
            var project = doc.ProjectInformation;
            var revisionParam = project.LookupParameter(DrawingListParameterNames.Revision(listName));
            var revisionDateParam = project.LookupParameter(DrawingListParameterNames.RevisionDate(listName));

            if (revisionParam == null || revisionDateParam == null)
                return;

            if (revisionParam.IsReadOnly || revisionDateParam.IsReadOnly)
                return;

            // Examples: "0" or blank becomes "A", "C" becomes "D", and "AZ" becomes "BA".
            var nextRevision = IncrementRevisionLetter(revisionParam.AsString() ?? "0");

            using (Transaction t = new Transaction(doc, $"Publish revision: {listName}"))
            {
                t.Start();
                // A failure reaches the caller, and the uncommitted transaction rolls back when disposed.
                revisionParam.Set(nextRevision);
                revisionDateParam.Set(DateClass.Today);
                t.Commit();
            }
        }

        public List<VELDELIARevitSheet> FilterNewOrAltered(IEnumerable<VELDELIARevitSheet> sheets, DrawingListRevisionInfo previousInfo)
        {
            var list = sheets.ToList();

            // A list that has never been published has no revision date, so every sheet counts as
            // new or altered.
            if (string.IsNullOrWhiteSpace(previousInfo.RevisionDate))
                return list;

            return list.Where(s => IsNewOrAltered(s, previousInfo.RevisionDate)).ToList();
        }

        /// <summary>
        /// Returns false for a blank name. If the sheet Yes/No parameter already exists, it returns
        /// true without creating the Project Information parameters.
        /// </summary>
        public bool CreateDrawingList(UIApplication uiApp, Document doc, string listName)
        {
            if (string.IsNullOrWhiteSpace(listName))
                return false;

            var sheetCategory = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Sheets);
            if (SharedParameterHelper.Exists(doc, listName, sheetCategory))
                return true;

            // The list's revision and dates are text parameters on Project Information, which publishing
            // steps and DeleteDrawingList removes with the list.
            var projectInfoCategories = new List<Category> { doc.Settings.Categories.get_Item(BuiltInCategory.OST_ProjectInformation) };
            // Short-circuiting controls what gets created. If the Yes/No parameter fails, no
            // project parameters are created. All stops at the first failed name, so later names
            // are not attempted and those already created stay in place.
            return SharedParameterHelper.Create(
                uiApp, doc, listName, new List<Category> { sheetCategory },
                false, SpecTypeId.Boolean.YesNo)
                && new[] { DrawingListParameterNames.Revision(listName), DrawingListParameterNames.RevisionDate(listName), DrawingListParameterNames.DocumentDate(listName) }
                    .All(name => SharedParameterHelper.Create(uiApp, doc, name, projectInfoCategories));
        }

        public bool DeleteDrawingList(Document doc, string listName)
        {
            if (string.IsNullOrWhiteSpace(listName))
                return false;

            // Only the result for the sheet parameter is returned. The three companion deletions
            // run regardless and their results are ignored.
            var selDeleted = SharedParameterHelper.Delete(doc, listName);
            SharedParameterHelper.Delete(doc, DrawingListParameterNames.DocumentDate(listName));
            SharedParameterHelper.Delete(doc, DrawingListParameterNames.RevisionDate(listName));
            SharedParameterHelper.Delete(doc, DrawingListParameterNames.Revision(listName));

            return selDeleted;
        }

        // ── helpers ────────────────────────────────────────────────────────────

        /// <summary>
        /// True when the sheet's IssueDate is strictly after the previously published drawing list date.
        /// </summary>
        public static bool IsNew(VELDELIARevitSheet sheet, string lastPublishDate)
            => IsDateStrictlyNewer(sheet.IssueDate, lastPublishDate);

        /// <summary>
        /// True when the sheet's RevisionDate is strictly after the previously published drawing list date.
        /// </summary>
        public static bool IsRevised(VELDELIARevitSheet sheet, string lastPublishDate)
            => IsDateStrictlyNewer(sheet.RevisionDate, lastPublishDate);

        private static bool IsNewOrAltered(VELDELIARevitSheet sheet, string lastPublishDate)
            => IsNew(sheet, lastPublishDate) || IsRevised(sheet, lastPublishDate);

        /// <summary>
        /// A blank candidate is never newer, and a blank baseline makes any non-blank candidate
        /// newer. An exception from DateClass is turned into false, so the sheet is not counted as
        /// new.
        /// </summary>
        private static bool IsDateStrictlyNewer(string? candidate, string? baseline)
        {
            if (string.IsNullOrWhiteSpace(candidate)) return false;
            if (string.IsNullOrWhiteSpace(baseline)) return true;

            try
            {
                return DateClass.DateisNewerThan(NormalizeDate(candidate), NormalizeDate(baseline));
            }
            catch { return false; }
        }

        /// <summary>
        /// Returns the date unchanged if it is already in the expected format, or converts it if
        /// DateClass recognises it as a date in another format. Anything else becomes an empty
        /// string before the comparison.
        /// </summary>
        private static string NormalizeDate(string date)
        {
            if (DateClass.IsCorrectDateFormat(date)) return date;
            if (DateClass.IsDateButNotCorrectFormat(date))
                return DateClass.ReturnDateInCorrectFormat(date);
            return string.Empty;
        }

        /// <summary>
        /// Counts like base-26 letters with a carry that starts at the rightmost character. For
        /// example, "ZZ" reverses to "ZZ", both characters become 'A' with carry still set, giving
        /// "AA", and then "A" is prefixed to give "AAA". Only 'Z' carries, so digits or lowercase
        /// letters are simply bumped to the next code point.
        /// </summary>
        internal static string IncrementRevisionLetter(string current)
        {
            if (string.IsNullOrWhiteSpace(current) || current == "0") return "A";

            var chars = current.Reverse().ToArray();
            bool carry = true;
            for (int i = 0; i < chars.Length && carry; i++)
            {
                if (chars[i] == 'Z') { chars[i] = 'A'; }
                else { chars[i]++; carry = false; }
            }

            var result = new string(chars.Reverse().ToArray());
            if (carry) result = "A" + result;
            return result;
        }

        /// <summary>
        /// Prefers a text parameter named "Papersize" on the sheet. Otherwise it uses the Name of
        /// the first title block instance that the collector finds in the sheet view, or an empty
        /// string if there is none.
        /// </summary>
        private static string ResolvePaperSize(Document doc, ViewSheet sheet)
        {
            var paperSize = sheet.LookupParameter("Papersize")?.AsString();
            if (!string.IsNullOrWhiteSpace(paperSize)) return paperSize;

            var titleBlock = new FilteredElementCollector(doc, sheet.Id)
                .OfCategory(BuiltInCategory.OST_TitleBlocks)
                .WhereElementIsNotElementType()
                .FirstOrDefault();

            return titleBlock?.Name ?? string.Empty;
        }

        /// <summary>
        /// Prefers a "Drawing scale" text parameter, then the built-in sheet scale text, then an
        /// empty string.
        /// </summary>
        private static string ResolveScale(ViewSheet sheet)
        {
            var drawingScale = sheet.LookupParameter("Drawing scale")?.AsString();
            if (!string.IsNullOrWhiteSpace(drawingScale)) return drawingScale;

            return sheet.get_Parameter(BuiltInParameter.SHEET_SCALE)
                        ?.AsString() ?? string.Empty;
        }

        private void AddParameters(VELDELIARevitSheet dto, Element element)
        {
            foreach (Parameter param in element.Parameters)
            {
                if (param.Definition == null) continue;

                var def = param.Definition;

                // BuiltInId gets an enum name only when the parameter id is a defined
                // BuiltInParameter value, and is empty otherwise. DefinitionId is cast down to
                // int.
                var parameterInfo = new VELDELIARevitParameter
                {
                    Name = def.Name,
                    StorageType = param.StorageType.ToString(),
                    IsReadOnly = param.IsReadOnly,
                    DefinitionId = (int?)(def as InternalDefinition)?.Id.Value,
                    Formula = "",
                    BuiltInId = param.Id is { } pid && Enum.IsDefined(typeof(BuiltInParameter), (int)pid.Value)
                        ? ((BuiltInParameter)pid.Value).ToString()
                        : "",
                    Value = GetParameterValue(param)
                };

                // Yes/No parameters are stored as integers, so the data type, not the storage
                // type, separates them from other integers. ElementId and None parameters go into
                // no dictionary here.
                switch (param.StorageType)
                {
                    case StorageType.Integer:
                        if (param.Definition.GetDataType()?.TypeId == SpecTypeId.Boolean.YesNo.TypeId)
                            dto.YesNoParameters[def.Name] = parameterInfo;
                        else
                            dto.IntegerParameters[def.Name] = parameterInfo;
                        break;
                    case StorageType.Double:
                        dto.NumberParameters[def.Name] = parameterInfo;
                        break;
                    case StorageType.String:
                        dto.TextParameters[def.Name] = parameterInfo;
                        break;
                }
            }
        }

        /// <summary>
        /// Boxes the value by storage type: a string (null becomes ""), an int, a double in
        /// internal units, or the long ElementId value. UpdateSheetsAsync relies on these runtime
        /// types when it writes values back.
        /// </summary>
        private object GetParameterValue(Parameter param)
        {
            return param.StorageType switch
            {
                StorageType.String => param.AsString() ?? "",
                StorageType.Integer => param.AsInteger(),
                StorageType.Double => param.AsDouble(),
                StorageType.ElementId => param.AsElementId().Value,
                _ => ""
            };
        }
    }
}
