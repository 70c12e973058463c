/*
 * Applies a chosen set of maintenance steps to a selection of sheets. Shared parameter setup and
 * tag removal run first, before the main transaction group opens. Their changes are therefore in
 * place for the per-sheet steps. The title block map and the project team are then read once. A
 * single transaction inside a group applies the per-sheet steps in a fixed order. A failure on one
 * sheet becomes a warning and the loop moves on to the next sheet.
 */
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using VELDELIA.Infrastructure;
using VELDELIA.IO;
using FenroVo;

namespace VELDELIA.RevitServices;

public partial class SheetMaintenanceService : ISheetMaintenanceService, IRegisterAsService
{
    /// <summary>
    /// The team list and approver text, read once from Project Information and shared by every
    /// sheet in the run.
    /// </summary>
    private record ResponsibilityContext(List<string> Team, string Approver);

    public SheetMaintenanceResult Run(
        UIApplication uiApp,
        Document doc,
        IEnumerable<ViewSheet> sheets,
        SheetMaintenanceSettings settings)
    {
        // The selection is enumerated once here. Its count becomes SheetsProcessed even when some
        // sheets later fail.
        var selectedSheets = sheets.ToList();
        var result = new SheetMaintenanceResult { SheetsProcessed = selectedSheets.Count };

        // Marking is on when the caller asks for it or when the delivery global parameter is No.
        // For example, Preliminary false with that global at 0 still gives true.
        var preliminary = settings.Preliminary || IsSheetsDeliveryGlobalUnchecked(doc);

        // This runs before the per-sheet work, so Papersize, Drawing scale and Project Team exist
        // before SyncTitleblockMetadata and BuildResponsibilityContext look them up.
        if (settings.RunEnsureSharedParameters)
        {
            EnsureSharedParameters(uiApp, doc, result);
            result.OperationsRun++;
        }

        // A blank filter skips this step. With an empty string, Contains would be true for every
        // name, and every tag in the chosen categories would be deleted.
        if (settings.RunRemoveInvalidTags && !string.IsNullOrWhiteSpace(settings.TagFilterString))
        {
            RemoveInvalidTags(doc, selectedSheets, settings.TagFilterString);
            result.OperationsRun++;
        }

        // The title block map is built in one collector pass over the whole document, and only
        // when a step needs it.
        Dictionary<ElementId, Element>? titleBlocksBySheet = null;
        if (settings.RunSyncTitleblockMetadata || settings.RunSyncTemporaryRevisionDate)
        {
            titleBlocksBySheet = BuildTitleBlocksBySheet(doc);
        }

        // The context is null when Project Team is blank or holds no names. The step is then
        // skipped on every sheet but is still counted below.
        var responsibilityCtx = settings.RunPopulateResponsibility ? BuildResponsibilityContext(doc) : null;

        // Wrapping the single transaction in a group that is assimilated merges all per-sheet
        // edits into one undo entry.
        using var txGroup = new TransactionGroup(doc, "Sheet Maintenance");
        txGroup.Start();

        using (var tx = new Transaction(doc, "Sheet Maintenance"))
        {
            tx.Start();

            foreach (var sheet in selectedSheets)
            {
                // Edits made to a sheet before an exception stay in the transaction and are
                // committed with the rest.
                try
                {
                    // MarkPreliminary runs before SyncTemporaryRevisionDate, which copies the
                    // sheet's Preliminary value onto the title block, so a sheet marked in this
                    // run passes the new value on.
                    if (settings.RunMarkAsPreliminary && preliminary)
                    {
                        MarkPreliminary(sheet);
                    }

                    if (settings.RunSanitizeIdentifiers)
                    {
                        SanitizeIdentifiers(sheet);
                    }

                    if (settings.RunStandardizeIssueDate)
                    {
                        StandardizeIssueDate(sheet);
                    }

                    if (settings.RunPopulateResponsibility && responsibilityCtx != null)
                    {
                        PopulateResponsibility(sheet, responsibilityCtx);
                    }

                    if (settings.RunSyncTitleblockMetadata)
                    {
                        // GetValueOrDefault gives null for a sheet with no title block in the map,
                        // and the sync then does nothing for that sheet.
                        SyncTitleblockMetadata(
                            doc,
                            sheet,
                            settings.MultipleScales,
                            titleBlocksBySheet?.GetValueOrDefault(sheet.Id),
                            result);
                    }

                    if (settings.RunSyncTemporaryRevisionDate)
                    {
                        SyncTemporaryRevisionDate(sheet, titleBlocksBySheet?.GetValueOrDefault(sheet.Id));
                    }
                }
                catch (Exception ex)
                {
                    // A failure is recorded as, for example, "Sheet A101: <message>".
                    result.Warnings.Add($"Sheet {sheet.SheetNumber}: {ex.Message}");
                }
            }

            tx.Commit();
        }

        txGroup.Assimilate();

        // Each enabled step counts once, not once per sheet, whether or not any sheet succeeded.
        // MarkAsPreliminary counts only when marking was actually active.
        if (settings.RunMarkAsPreliminary && preliminary) result.OperationsRun++;
        if (settings.RunSanitizeIdentifiers) result.OperationsRun++;
        if (settings.RunStandardizeIssueDate) result.OperationsRun++;
        if (settings.RunPopulateResponsibility) result.OperationsRun++;
        if (settings.RunSyncTitleblockMetadata) result.OperationsRun++;
        if (settings.RunSyncTemporaryRevisionDate) result.OperationsRun++;

        return result;
    }

    /// <summary>
    /// Title blocks are keyed by their owner view id, which for a title block placed on a sheet is
    /// that sheet's id. Only the first title block found for a sheet is kept, and unowned title
    /// blocks are skipped.
    /// </summary>
    private static Dictionary<ElementId, Element> BuildTitleBlocksBySheet(Document doc)
    {
        var map = new Dictionary<ElementId, Element>();
        var collector = new FilteredElementCollector(doc)
            .OfCategory(BuiltInCategory.OST_TitleBlocks)
            .WhereElementIsNotElementType();
        foreach (var tb in collector)
        {
            var ownerId = tb.OwnerViewId;
            if (ownerId != ElementId.InvalidElementId && !map.ContainsKey(ownerId))
            {
                map[ownerId] = tb;
            }
        }

        return map;
    }

    /// <summary>
    /// Deletes tags on the sheets' placed views whose tagged element name contains filterString,
    /// using the ordinal, case-sensitive match of string.Contains. The deletion runs in its own
    /// transaction group and is committed before Run opens its group.
    /// </summary>
    private static void RemoveInvalidTags(Document doc, List<ViewSheet> sheets, string filterString)
    {
        // The door and window tag categories are listed, together with three categories given as
        // integer values.
        var filter = new ElementMulticategoryFilter(new List<BuiltInCategory>
        {
            BuiltInCategory.OST_DoorTags,
            BuiltInCategory.OST_WindowTags,
            (BuiltInCategory)(-2005011),
            (BuiltInCategory)(-2005026),
            (BuiltInCategory)(-2000266)
        });

        using var txGroup = new TransactionGroup(doc, "Remove invalid tags");
        txGroup.Start();
        using var tx = new Transaction(doc, "Delete tags");
        tx.Start();

        foreach (var sheet in sheets)
        {
            foreach (var viewId in sheet.GetAllPlacedViews())
            {
                // Errors are caught per view, so one failing view does not stop the remaining
                // views or sheets.
                try
                {
                    var tags = new FilteredElementCollector(doc, viewId)
                        .WherePasses(filter)
                        .WhereElementIsNotElementType()
                        .ToElements();

                    foreach (var element in tags)
                    {
                        // Elements that are not IndependentTag are skipped, as are tags whose
                        // tagged elements all lie outside this document.
                        if (element is not IndependentTag tag || tag.GetTaggedLocalElementIds().Count == 0)
                        {
                            continue;
                        }

                        foreach (var tagged in tag.GetTaggedLocalElements())
                        {
                            if (tagged != null && tagged.Name != null &&
                                tagged.Name.Contains(filterString))
                            {
                                doc.Delete(element.Id);
                                // The break stops the tag from being deleted again when it
                                // references several matching elements.
                                break;
                            }
                        }
                    }
                }
                catch
                {
                    // Element might not exist on this sheet
                }
            }
        }

        tx.Commit();
        txGroup.Assimilate();
    }

    /// <summary>
    /// Sheets get Papersize and Drawing scale, and Project Information gets Project Team. Each one
    /// is created only when missing.
    /// </summary>
    private static void EnsureSharedParameters(UIApplication uiApp, Document doc, SheetMaintenanceResult result)
    {
        var sheetCategory = doc.Settings.Categories[BuiltInCategory.OST_Sheets];
        var projInfoCategory = doc.Settings.Categories[BuiltInCategory.OST_ProjectInformation];

        TryEnsure(uiApp, doc, "Papersize", new List<Category> { sheetCategory }, result);
        TryEnsure(uiApp, doc, "Drawing scale", new List<Category> { sheetCategory }, result);
        TryEnsure(uiApp, doc, "Project Team", new List<Category> { projInfoCategory }, result);
    }

    private static void TryEnsure(UIApplication uiApp, Document doc, string paramName, IList<Category> categories,
        SheetMaintenanceResult result)
    {
        // Only the first category is checked for an existing parameter.
        if (SharedParameterHelper.Exists(doc, paramName, categories[0]))
        {
            return;
        }

        // A failed creation is recorded as a warning rather than stopping the run.
        if (!SharedParameterHelper.Create(uiApp, doc, paramName, categories, false, null))
        {
            result.Warnings.Add($"Could not create shared parameter '{paramName}'");
        }
    }

    /// <summary>
    /// Writes the integer 1 to the sheet's Preliminary parameter. A missing or read-only parameter
    /// is left alone.
    /// </summary>
    private static void MarkPreliminary(ViewSheet sheet)
    {
        var prelimParam = sheet.LookupParameter("Preliminary");
        if (prelimParam != null && !prelimParam.IsReadOnly)
        {
            prelimParam.Set(1);
        }
    }

    /// <summary>
    /// There are three cases for the issue date. A value DateClass accepts as correct is kept. A
    /// recognised date in another format is rewritten. Anything else, including an empty value, is
    /// replaced with DateClass.Today.
    /// </summary>
    private static void StandardizeIssueDate(ViewSheet sheet)
    {
        var issueDateParam = sheet.get_Parameter(BuiltInParameter.SHEET_ISSUE_DATE);
        if (issueDateParam == null || issueDateParam.IsReadOnly)
        {
            return;
        }

        var current = issueDateParam.AsString() ?? string.Empty;
        if (DateClass.IsCorrectDateFormat(current))
        {
            return;
        }

        if (DateClass.IsDateButNotCorrectFormat(current))
        {
            issueDateParam.Set(DateClass.ReturnDateInCorrectFormat(current));
        }
        else
        {
            issueDateParam.Set(DateClass.Today);
        }
    }

    private static ResponsibilityContext? BuildResponsibilityContext(Document doc)
    {
        var teamValue = doc.ProjectInformation?.LookupParameter("Project Team")?.AsString();
        if (string.IsNullOrWhiteSpace(teamValue))
        {
            return null;
        }

        // All whitespace is removed before splitting, so "AB, CD,,EF " gives [AB, CD, EF]. A name
        // such as "A B" becomes "AB".
        var team = _whitespaceRegex.Replace(teamValue, "")
            .Split(',')
            .Where(s => s.Length > 0)
            .ToList();

        if (team.Count == 0)
        {
            return null;
        }

        // The approver may be null or empty. PopulateResponsibility checks this before using it.
        var approver = doc.ProjectInformation?.LookupParameter("Project Approver")?.AsString();
        return new ResponsibilityContext(team, approver!);
    }

    private static readonly Regex _invalidCharRegex = new Regex($"[{Regex.Escape(new string(Path.GetInvalidFileNameChars()))}]", RegexOptions.Compiled);
    private static readonly Regex _whitespaceRegex = new Regex(@"\s", RegexOptions.Compiled);
    /// <summary>
    /// One Random instance is shared by all calls, so successive sheets draw from the same
    /// sequence.
    /// </summary>
    private static readonly Random _rand = new Random();

    /// <summary>
    /// Drawn By and Checked By each get an independent random pick, so one member can fill both.
    /// Approved By gets the fixed approver only when one is set.
    /// </summary>
    private static void PopulateResponsibility(ViewSheet sheet, ResponsibilityContext ctx)
    {
        string RandomTeamMember() => ctx.Team[_rand.Next(ctx.Team.Count)];

        FillIfBlank(sheet, "Drawn By", RandomTeamMember, "Author", "ini");
        FillIfBlank(sheet, "Checked By", RandomTeamMember, "Checker", "ini");

        if (!string.IsNullOrEmpty(ctx.Approver))
        {
            FillIfBlank(sheet, "Approved By", () => ctx.Approver, "Approver", "ini");
        }
    }

    /// <summary>
    /// Writes only when the value is empty or exactly equals one of the placeholders, for example
    /// "ini". The factory is called only in that case, and a failing Set is swallowed.
    /// </summary>
    private static void FillIfBlank(ViewSheet sheet, string paramName, Func<string> valueFactory,
        params string[] placeholders)
    {
        var p = sheet.LookupParameter(paramName);
        if (p == null || p.IsReadOnly)
        {
            return;
        }

        var value = p.AsString() ?? string.Empty;
        if (value.Length > 0 && !placeholders.Contains(value))
        {
            return;
        }

        try
        {
            p.Set(valueFactory());
        }
        catch
        {
        }
    }

    /// <summary>
    /// Copies the title block's Name into Papersize. It then derives a scale text for Drawing scale
    /// and an integer for Titleblock_scale. It does nothing when the sheet has no title block.
    /// </summary>
    private static void SyncTitleblockMetadata(Document doc, ViewSheet sheet, bool multipleScales,
        Element? titleBlock, SheetMaintenanceResult result)
    {
        if (titleBlock == null)
        {
            return;
        }

        var papersizeParam = sheet.LookupParameter("Papersize");
        if (papersizeParam != null && !papersizeParam.IsReadOnly &&
            papersizeParam.AsString() != titleBlock.Name)
        {
            papersizeParam.Set(titleBlock.Name);
        }

        var initialScale = sheet.get_Parameter(BuiltInParameter.SHEET_SCALE)?.AsString() ?? string.Empty;
        // 5005 marks that no scale was found. While revitScale holds it, Titleblock_scale is not
        // written.
        var revitScale = 5005;
        string scaleString;

        // For "As indicated", scales come from the views placed through viewports, ignoring
        // legends and 3D views.
        if (initialScale == "As indicated")
        {
            // Get underlying views
            var viewIds = sheet.GetAllViewports()
                .Select(id => ((Viewport)doc.GetElement(id)).ViewId)
                .ToList();

            var views = new FilteredElementCollector(doc, viewIds)
                .OfClass(typeof(View))
                .Cast<View>()
                .Where(v => v.ViewType != ViewType.Legend && v.ViewType != ViewType.ThreeD)
                .ToList();

            // The smallest scale number is used. Views at 1:20 and 1:100 give "1:20". With no
            // usable view the value stays 5005, and the text stays "As indicated".
            if (!multipleScales)
            {
                foreach (var v in views)
                {
                    int scale = v.get_Parameter(BuiltInParameter.VIEW_SCALE)?.AsInteger() ?? 5005;
                    if (scale < revitScale)
                    {
                        revitScale = scale;
                    }
                }

                scaleString = (revitScale == 5005) ? "As indicated" : $"1:{revitScale}";
            }
            else
            {
                // Distinct positive scales are listed in ascending order. Views at 1:100, 1:20 and
                // 1:20 give "1:20/1:100" and revitScale 20.
                var scaleList = views
                    .Select(v => v.get_Parameter(BuiltInParameter.VIEW_SCALE)?.AsInteger() ?? 0)
                    .Where(s => s > 0)
                    .Distinct()
                    .OrderBy(s => s)
                    .ToList();

                scaleString = scaleList.Count > 0
                    ? string.Join("/", scaleList.Select(s => $"1:{s}"))
                    : "As indicated";

                if (scaleList.Count > 0)
                {
                    revitScale = scaleList[0];
                }
            }
        }
        else
        {
            // The scale number in the SHEET_SCALE text ("1 : 50" gives 50); if there is none the
            // sheet's text is kept as it is.
            int.TryParse(_whitespaceRegex.Replace(initialScale, "").Replace("1:", ""), out var parsedScale);
            // "1 : 50" becomes "1:50", then "50", which parses to 50. Text with no number parses
            // to 0 and is kept.
            scaleString = parsedScale > 0 ? $"1:{parsedScale}" : initialScale;
            if (parsedScale > 0)
            {
                revitScale = parsedScale;
            }
        }

        // Whitespace is stripped here too, because unparsed sheet text can still contain spaces.
        // The comparison below skips writes when the value already matches.
        var stringScale = _whitespaceRegex.Replace(scaleString, "");
        
        var drawingScaleParam = sheet.LookupParameter("Drawing scale");
        if (drawingScaleParam != null && !drawingScaleParam.IsReadOnly &&
            drawingScaleParam.AsString() != stringScale)
        {
            drawingScaleParam.Set(stringScale);
        }

        // Sync Titleblock_scale as integer (e.g. 50 for 1:50) when not placeholder
        var titleblockScaleParam = titleBlock.LookupParameter("Titleblock_scale");
        if (titleblockScaleParam != null && !titleblockScaleParam.IsReadOnly && revitScale != 5005)
        {
            // Use .Set(intValue) instead of RawValue.
            // Writing RawValue (e.g. 1/50) sets the scale to 50:1; writing the intValue (50) results in 1:50.
            try
            {
                titleblockScaleParam.Set(revitScale);
            }
            catch
            {
                // Parameter type or scale may be incompatible; skip.
            }
        }
    }

    /// <summary>
    /// Copies the sheet's Preliminary value onto the title block's Preliminary parameter, following
    /// the sheet parameter's storage type. Other storage types write nothing, and Set failures are
    /// ignored.
    /// </summary>
    private static void SyncTemporaryRevisionDate(ViewSheet sheet, Element? titleBlock)
    {
        if (titleBlock == null)
        {
            return;
        }

        var sheetPrelimParam = sheet.LookupParameter("Preliminary");
        if (sheetPrelimParam == null)
        {
            return;
        }

        var tbPrelimParam = titleBlock.LookupParameter("Preliminary");
        if (tbPrelimParam == null || tbPrelimParam.IsReadOnly)
        {
            return;
        }

        try
        {
            switch (sheetPrelimParam.StorageType)
            {
                case StorageType.Integer:
                    tbPrelimParam.Set(sheetPrelimParam.AsInteger());
                    break;
                case StorageType.Double:
                    tbPrelimParam.Set(sheetPrelimParam.AsDouble());
                    break;
                case StorageType.String:
                    tbPrelimParam.Set(sheetPrelimParam.AsString() ?? string.Empty);
                    break;
            }
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// Returns true only when a global parameter named "Sheets Approved for Delivery", of Yes/No
    /// type, holds 0. It returns false when global parameters are not allowed, when no such
    /// parameter exists, when the value is non-zero, or on any exception.
    /// </summary>
    private static bool IsSheetsDeliveryGlobalUnchecked(Document doc)
    {
        if (!GlobalParametersManager.AreGlobalParametersAllowed(doc))
        {
            return false;
        }

        try
        {
            var globalIds = GlobalParametersManager.GetAllGlobalParameters(doc);
            foreach (var gid in globalIds)
            {
                if (doc.GetElement(gid) is not GlobalParameter gp)
                {
                    continue;
                }

                if (gp.Name != "Sheets Approved for Delivery")
                {
                    continue;
                }

                var def = gp.GetDefinition();
                if (def.GetDataType() != SpecTypeId.Boolean.YesNo)
                {
                    continue;
                }

                var value = gp.GetValue();
                if (value is IntegerParameterValue intVal && intVal.Value == 0)
                {
                    return true;
                }
            }
        }
        catch
        {
        }

        return false;
    }
}
