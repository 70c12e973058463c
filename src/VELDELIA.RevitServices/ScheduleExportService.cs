/*
 * Reads the project's schedule views into DTOs that carry their parameters grouped by storage
 * kind, writes a yes/no parameter back inside a transaction, and exports schedules to Excel
 * workbooks with optional CSV files. The DTO-based Export resolves ids back to ViewSchedule
 * elements and hands them to the list overload, which writes everything into the folder returned
 * by the file system service. Each schedule's header, body, footer and summary sections become
 * consecutive rows of one sheet. A failure in one schedule is counted and recorded as a warning,
 * and the batch carries on.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using VELDELIA.Infrastructure;
using VELDELIA.IO;
using VELDELIA.OpenXml;
using VELDELIA.Settings;
using VELDELIARevitElement;

namespace VELDELIA.RevitServices;

public class ScheduleExportService : IScheduleExportService, IRegisterAsService
{
    private readonly IFileSystemService _fs;
    public ScheduleExportService(IFileSystemService fs) => _fs = fs;

    /// <summary>
    /// Includes every non-template schedule sorted by name, each with all its readable parameters.
    /// The work runs synchronously and the list is wrapped in an already completed task.
    /// </summary>
    public Task<List<VELDELIARevitSchedule>> GetAllSchedulesWithYesNoAsync(Document doc)
    {
        var viewSchedules = new FilteredElementCollector(doc)
            .OfClass(typeof(ViewSchedule))
            .Cast<ViewSchedule>()
            .Where(vs => !vs.IsTemplate)
            .OrderBy(vs => vs.Name);

        var result = new List<VELDELIARevitSchedule>();

        foreach (var viewSchedule in viewSchedules)
        {
            var dto = new VELDELIARevitSchedule
            {
                Id = viewSchedule.Id.Value,
                UniqueId = viewSchedule.UniqueId,
                Name = viewSchedule.Name,
                Category = viewSchedule.Category?.Name ?? "Schedule",
                IsTemplate = viewSchedule.IsTemplate
            };

            PopulateParameters(dto, viewSchedule);
            result.Add(dto);
        }

        return Task.FromResult(result);
    }

    public void WriteYesNoParameter(Document doc, VELDELIARevitSchedule schedule, string paramName, bool value)
    {
        // The DTO keeps the raw id value, so the element is looked up again here. An id that no
        // longer resolves ends the call without writing anything or raising an error.
        var element = doc.GetElement(new ElementId(schedule.Id));
        if (element == null) return;

        var param = element.LookupParameter(paramName);
        // A missing or read-only parameter is also ignored silently, and no transaction is opened.
        if (param == null || param.IsReadOnly) return;

        using var t = new Transaction(doc, $"Set {paramName}");
        t.Start();
        // On failure the exception reaches the caller and the transaction, left uncommitted, is
        // disposed at the end of the method, which discards the change. Yes/no values are stored as
        // integers, 1 for yes and 0 for no.
        param.Set(value ? 1 : 0); t.Commit();
    }

    public ScheduleExportResult Export(
        Document doc,
        IEnumerable<VELDELIARevitSchedule> schedules,
        ScheduleExportSettings settings)
    {
        // Ids that no longer resolve to a ViewSchedule are dropped here, so they count as neither
        // exported nor skipped.
        var viewSchedules = schedules
            .Select(s => doc.GetElement(new ElementId(s.Id)) as ViewSchedule)
            .Where(vs => vs != null)
            .Cast<ViewSchedule>()
            .ToList();

        // viewSchedules is a List<ViewSchedule>, so this call binds to the IList<ViewSchedule>
        // overload rather than recursing.
        return Export(doc, viewSchedules, settings);
    }

    /// <summary>
    /// Resolves the schedule(s) to export: selected non-template schedules
    /// take priority; otherwise all non-template schedules in the project are
    /// returned, sorted by name.
    /// </summary>
    public IList<ViewSchedule> GetExportableSchedules(UIDocument uiDoc)
    {
        var doc = uiDoc.Document;

        var selected = uiDoc.Selection.GetElementIds()
            .Select(id => doc.GetElement(id))
            .OfType<ViewSchedule>()
            .Where(vs => !vs.IsTemplate)
            .ToList();

        // Selected schedules keep selection order; only the project-wide fallback is sorted.
        if (selected.Count > 0) return selected;

        return new FilteredElementCollector(doc)
            .OfClass(typeof(ViewSchedule))
            .Cast<ViewSchedule>()
            .Where(vs => !vs.IsTemplate)
            .OrderBy(vs => vs.Name)
            .ToList();
    }

    public ScheduleExportResult Export(
        Document doc,
        IList<ViewSchedule> schedules,
        ScheduleExportSettings settings)
    {
        var result = new ScheduleExportResult();

        // Returning before folder creation leaves OutputFolder null and creates no folder.
        if (schedules.Count == 0)
        {
            result.Warnings.Add("No schedules selected — nothing to export.");
            return result;
        }

        string baseFolder = _fs.CreateExportFolder(settings.OutputFolder, "Schedules");
        result.OutputFolder = baseFolder;

        foreach (var schedule in schedules)
        {
            try
            {
                string safeName = SanitizeFileName(schedule.Name);
                ExcelSheet sheet = BuildExcelSheet(schedule);

                // CSV export runs only after the workbook succeeded. If Create throws, no CSV is
                // attempted and the schedule counts as skipped.
                ExcelCreator.Create(baseFolder, safeName, sheet, settings.MakeFilterable);

                if (settings.IncludeCsv)
                    TryExportCsv(doc, schedule, baseFolder, safeName, result);

                // A schedule counts as exported even when its CSV failed, because that failure
                // only adds a warning.
                result.SchedulesExported++;
            }
            catch (Exception ex)
            {
                result.SchedulesSkipped++;
                result.Warnings.Add($"{schedule.Name}: {ex.Message}");
            }
        }

        return result;
    }

    // ── Excel building from Revit's schedule TableData ──────────

    private static ExcelSheet BuildExcelSheet(ViewSchedule schedule)
    {
        var sheet = new ExcelSheet { SheetName = SanitizeSheetName(schedule.Name) };

        // The call order fixes the row order on the sheet: header rows first, summary rows last.
        AppendSection(sheet, schedule, SectionType.Header,     ExcelCellFormats.Header);
        AppendSection(sheet, schedule, SectionType.Body,       ExcelCellFormats.Text);
        AppendSection(sheet, schedule, SectionType.Footer,     ExcelCellFormats.Subheader);
        AppendSection(sheet, schedule, SectionType.Summary,    ExcelCellFormats.Subheader);

        return sheet;
    }

    private static void AppendSection(
        ExcelSheet target,
        ViewSchedule schedule,
        SectionType section,
        ExcelCellFormats format)
    {
        TableSectionData data;
        // A section that throws or is absent contributes no rows.
        try { data = schedule.GetTableData().GetSectionData(section); }
        catch { return; }

        if (data == null) return;

        int rows = data.NumberOfRows;
        int cols = data.NumberOfColumns;

        for (int r = 0; r < rows; r++)
        {
            // Each row gets as many cells as its own section has columns, so sections with
            // different widths give rows of different lengths.
            var row = target.AddRow();
            for (int c = 0; c < cols; c++)
            {
                string text;
                // An unreadable cell becomes an empty string, so later cells stay in their
                // columns.
                try   { text = schedule.GetCellText(section, r, c) ?? string.Empty; }
                catch { text = string.Empty; }
                row.AddCell(text, format);
            }
        }
    }

    private static void TryExportCsv(
        Document doc,
        ViewSchedule schedule,
        string folder,
        string safeName,
        ScheduleExportResult result)
    {
        try
        {
            var options = new ViewScheduleExportOptions
            {
                FieldDelimiter = ",",
                TextQualifier = ExportTextQualifier.DoubleQuote
            };

            // The CSV sits beside the workbook under the same sanitized name, for example
            // "Doors.csv", written comma-delimited with double-quoted text.
            schedule.Export(folder, safeName + ".csv", options);
        }
        catch (Exception ex)
        {
            result.Warnings.Add($"{schedule.Name}: csv export failed — {ex.Message}");
        }
    }

    // ── Shared param-reading logic ────────────────────────────

    private static void PopulateParameters(VELDELIARevitSchedule dto, Element element)
    {
        foreach (Parameter param in element.Parameters)
        {
            try
            {
                // Parameters without a definition cannot be named or keyed, so they are skipped.
                if (param?.Definition == null) continue;
                var def = param.Definition;
                var p = new VELDELIARevitParameter
                {
                    Name = def.Name,
                    StorageType = param.StorageType.ToString(),
                    IsReadOnly = param.IsReadOnly,
                    DefinitionId = (int?)(def as InternalDefinition)?.Id.Value,
                    Formula = string.Empty,
                    BuiltInId = string.Empty,
                    Value = ReadValue(param)
                };

                // ElementId and other storage kinds are read but placed in no dictionary, so they
                // never reach the DTO.
                switch (param.StorageType)
                {
                    case StorageType.String:
                        // Dictionaries are keyed by definition name, so a later parameter with the
                        // same name replaces an earlier one.
                        dto.TextParameters[def.Name] = p;
                        break;

                    case StorageType.Integer:
                        // Yes/no values are stored as integers. The spec type decides whether a
                        // value goes to YesNoParameters or IntegerParameters.
                        if (def.GetDataType()?.TypeId == SpecTypeId.Boolean.YesNo.TypeId)
                            dto.YesNoParameters[def.Name] = p;
                        else
                            dto.IntegerParameters[def.Name] = p;
                        break;

                    case StorageType.Double:
                        dto.NumberParameters[def.Name] = p;
                        break;
                }
            }
            catch { /* skip unreadable params */ }
        }
    }

    /// <summary>
    /// ElementId values come back as their numeric id, and any other storage kind as an empty
    /// string.
    /// </summary>
    private static object ReadValue(Parameter param) => param.StorageType switch
    {
        StorageType.String  => param.AsString() ?? string.Empty,
        StorageType.Integer => param.AsInteger(),
        StorageType.Double  => param.AsDouble(),
        StorageType.ElementId => param.AsElementId().Value,
        _                   => string.Empty
    };

    // ── String helpers ────────────────────────────────────────

    private static readonly Regex _invalidFileChars =
        new(@$"[{Regex.Escape(new string(Path.GetInvalidFileNameChars()))}]", RegexOptions.Compiled);

    /// <summary>
    /// Each invalid character becomes '_' and the result is trimmed. For example, " Doors/Windows?
    /// " becomes "Doors_Windows_". A null or whitespace name gives "Schedule".
    /// </summary>
    private static string SanitizeFileName(string name)
    {
        if (string.IsNullOrWhiteSpace(name)) return "Schedule";
        return _invalidFileChars.Replace(name, "_").Trim();
    }

    // Excel sheet names: ≤31 chars, and cannot contain : \ / ? * [ ]
    private static string SanitizeSheetName(string name)
    {
        // A null name yields an empty sheet name. "[Level 1] Rooms" becomes "_Level 1_ Rooms", and
        // a 40-character name keeps its first 31 characters.
        const string banned = ":\\/?*[]";
        var sheetName = name ?? string.Empty;
        foreach (char c in banned) sheetName = sheetName.Replace(c, '_');
        return sheetName.Length <= 31 ? sheetName : sheetName.Substring(0, 31);
    }
}

public class ScheduleExportSettings
{
    /// <summary>
    /// Used unless the stored setting overrides it. The service adds a "Schedules" folder under it.
    /// </summary>
    [VELDELIASetting] public string OutputFolder { get; set; } = @"C:\VELDELIA\Exports";

    /// <summary>
    /// When set, a CSV export runs after each successful workbook.
    /// </summary>
    [VELDELIASetting] public bool IncludeCsv      { get; set; }
    /// <summary>
    /// Passed unchanged to ExcelCreator.Create for every workbook.
    /// </summary>
    [VELDELIASetting] public bool MakeFilterable  { get; set; }
}

public class ScheduleExportResult
{
    /// <summary>
    /// Together with SchedulesSkipped, this counts only schedules that reached the export loop.
    /// </summary>
    public int          SchedulesExported { get; set; }
    public int          SchedulesSkipped  { get; set; }
    public string?      OutputFolder      { get; set; }
    /// <summary>
    /// Collects the empty-input notice, per-schedule failures and CSV failures, each prefixed with
    /// the schedule name where one exists.
    /// </summary>
    public List<string> Warnings          { get; } = new();
}
