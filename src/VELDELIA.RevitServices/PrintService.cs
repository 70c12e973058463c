/*
 * Exports a chosen set of Revit sheets into a new folder as PDF, DWG and a spreadsheet drawing
 * list, controlled by a SheetExportOptions object whose string settings are mapped onto Revit's
 * export option types with fallback defaults. PrintSheets creates the folder and then runs each
 * enabled export in turn. The PDF and DWG paths drop sheets that cannot be printed, export through
 * Document.Export, and then rename the written files using SheetFilenameFormatter templates.
 * Export errors are caught and shown in a message box, retried sheet by sheet, or skipped, so a
 * run returns its folder instead of throwing from the export steps.
 */
using Autodesk.Revit.DB;
using VELDELIA.IO;
using VELDELIA.Infrastructure;
using VELDELIA.OpenXml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VELDELIARevitElement;

namespace VELDELIA.RevitServices
{
    /// <summary>
    /// Entry point for sheet export. The only instance state is the file-system service; every
    /// export step is static and receives the document and folder as arguments.
    /// </summary>
    public class PrintService:IPrintService, IRegisterAsService
    {
        /// <summary>
        /// Used only to create the per-run export folder.
        /// </summary>
        private readonly IFileSystemService _fs;
        public PrintService(IFileSystemService fs) { _fs = fs; }

        /// <summary>
        /// Returns null and creates no folder when the sheet sequence is empty; otherwise returns
        /// the new folder path whether or not the individual exports succeeded. listName is used
        /// both as the folder name part and as the drawing list's title and file key, while
        /// listInfo and drawingListPageSetup matter only to the drawing list.
        /// </summary>
        public string PrintSheets(Document doc, IEnumerable<VELDELIARevitSheet> sheets, string outputFolder, SheetExportOptions options, string listName = null, DrawingListRevisionInfo listInfo = null, ExcelPageSetup drawingListPageSetup = null)
        {
            // Materialised once so the count check and all three exports see the same sheets.
            var list = sheets.ToList();
            if (list.Count == 0) return null;
            // A null, empty or whitespace list name gives the folder name part "Export".
            var namePart = string.IsNullOrWhiteSpace(listName) ? "Export" : listName;
            var exportDir = _fs.CreateExportFolder(outputFolder, namePart);
            // The exports run in a fixed order: PDF, then DWG, then the list, all into the same
            // folder. The DWG rename only touches .dwg files that did not exist before it ran, so
            // files written by the PDF step are left alone.
            if (options.ExportAsPdf) ExportPdf(doc, list, exportDir, options);
            if (options.ExportAsDwg) ExportDwg(doc, list, exportDir, options);
            if (options.ExportAsDrawingList) ExportDrawingList(doc, list, exportDir, listName, listInfo, drawingListPageSetup);
            return exportDir;
        }

        /// <summary>
        /// Sheets whose id does not resolve to a ViewSheet, or which report they cannot be printed,
        /// are dropped first, and if none remain nothing is written. A failed export call is
        /// reported in a warning message box, not thrown.
        /// </summary>
        private static void ExportPdf(Document doc, List<VELDELIARevitSheet> sheets, string outputFolder, SheetExportOptions opts)
        {
            var valid = new List<VELDELIARevitSheet>(sheets.Count);
            foreach (var s in sheets)
            {
                var vs = doc.GetElement(new ElementId(s.Id)) as ViewSheet;
                if (vs != null && vs.CanBePrinted) valid.Add(s);
            }
            if (valid.Count == 0) return;

            var pdfOpts = BuildPdfOptions(opts);
            var ids = valid.Select(s => new ElementId(s.Id)).ToList();

            // Combined mode writes a single PDF named from CombinedPdfFilename through
            // ResolveBatch, where sheet tokens resolve to empty. The default "{Project} {Today}"
            // gives the project name, a space and today's yyyy-MM-dd date. No per-sheet rename
            // follows.
            if (opts.PdfCombine)
            {
                pdfOpts.Combine = true;
                pdfOpts.FileName = SheetFilenameFormatter.ResolveBatch(opts.CombinedPdfFilename, doc);
                try { doc.Export(outputFolder, ids, pdfOpts); }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(
                        $"Combined PDF export failed:\n\n{ex.GetType().Name}\n{ex.Message}",
                        "FABAtool — PDF export",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Warning);
                }
                return;
            }

            // Separate mode sets a naming rule built from the sheet number parameter;
            // RenameExportedPdfs then looks for files named by the sanitised sheet number.
            pdfOpts.Combine = false;
            ApplySheetNumberNamingRule(doc, valid, pdfOpts);
            try { doc.Export(outputFolder, ids, pdfOpts); }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(
                    $"PDF batch export failed:\n\n{ex.GetType().Name}\n{ex.Message}",
                    "FABAtool — PDF export",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Warning);
                // The rename pass runs only after the batch export call returns without an
                // exception.
                return;
            }

            RenameExportedPdfs(doc, valid, outputFolder, opts.NamingTemplate);
        }

        /// <summary>
        /// Builds a one-entry naming rule from the first sheet's SHEET_NUMBER parameter and
        /// category; the caller passes only a non-empty list, so sheets[0] exists. If the parameter
        /// is missing the options are left unchanged, and any exception is swallowed, leaving
        /// whatever rule the options already had.
        /// </summary>
        private static void ApplySheetNumberNamingRule(Document doc, List<VELDELIARevitSheet> sheets, Autodesk.Revit.DB.PDFExportOptions options)
        {
            try
            {
                var sampleElement = doc.GetElement(new ElementId(sheets[0].Id));
                if (!(sampleElement?.get_Parameter(BuiltInParameter.SHEET_NUMBER) is Parameter numberParam)) return;
                var catId = sampleElement.Category?.Id ?? ElementId.InvalidElementId;
                var rule = TableCellCombinedParameterData.Create();
                rule.ParamId = numberParam.Id;
                rule.CategoryId = catId;
                options.SetNamingRule(new List<TableCellCombinedParameterData> { rule });
            }
            catch { }
        }

        /// <summary>
        /// For each sheet, looks for "&lt;sanitised number&gt;.pdf" in the folder and moves it to
        /// "&lt;template result&gt;.pdf". For example, number "A101" and name "Plan" under
        /// "{Number} - {Name}" rename "A101.pdf" to "A101 - Plan.pdf". A sheet is skipped when the
        /// template resolves to the number alone, when the source file is absent, or when the
        /// target already exists, so nothing is overwritten. Errors on one sheet are ignored and
        /// the loop moves on.
        /// </summary>
        private static void RenameExportedPdfs(Document doc, List<VELDELIARevitSheet> sheets, string outputFolder, string template)
        {
            foreach (var sheet in sheets)
            {
                try
                {
                    // Both names go through the same formatter, so they get identical character
                    // replacement and sanitising.
                    var sanitisedNumber = SheetFilenameFormatter.Resolve("{Number}", sheet, doc) + ".pdf";
                    var finalName = SheetFilenameFormatter.Resolve(template, sheet, doc) + ".pdf";
                    if (sanitisedNumber == finalName) continue;
                    var src = Path.Combine(outputFolder, sanitisedNumber);
                    var dst = Path.Combine(outputFolder, finalName);
                    if (!File.Exists(src)) continue;
                    if (File.Exists(dst)) continue;
                    if (!string.Equals(Path.GetExtension(src), ".pdf", StringComparison.OrdinalIgnoreCase)) continue;
                    File.Move(src, dst);
                }
                catch { }
            }
        }

        /// <summary>
        /// Maps the string settings through the Parse helpers and copies the flags directly. Zoom
        /// is fixed at 100 percent with the sheet centred on the paper, and StopOnError is off.
        /// </summary>
        private static Autodesk.Revit.DB.PDFExportOptions BuildPdfOptions(SheetExportOptions opts)
            => new Autodesk.Revit.DB.PDFExportOptions
            {
                ExportQuality = ParsePdfQuality(opts.PdfQuality),
                ColorDepth = ParseColorDepth(opts.PdfColorDepth),
                RasterQuality = ParseRasterQuality(opts.PdfRasterQuality),
                AlwaysUseRaster = opts.PdfAlwaysUseRaster,
                HideCropBoundaries = opts.PdfHideCropBoundaries,
                HideScopeBoxes = opts.PdfHideScopeBoxes,
                HideReferencePlane = opts.PdfHideReferencePlanes,
                HideUnreferencedViewTags = opts.PdfHideUnreferencedViewTags,
                ReplaceHalftoneWithThinLines = opts.PdfReplaceHalftoneWithThinLines,
                MaskCoincidentLines = opts.PdfMaskCoincidentLines,
                ViewLinksInBlue = opts.PdfViewLinksInBlue,
                ZoomType = ZoomType.Zoom,
                ZoomPercentage = 100,
                PaperPlacement = PaperPlacementType.Center,
                StopOnError = false,
            };

        /// <summary>
        /// Unrecognised or null values, such as "DPI150", fall back to DPI2400, which is also the
        /// SheetExportOptions default.
        /// </summary>
        private static PDFExportQualityType ParsePdfQuality(string s) => s switch
        {
            "DPI72"   => PDFExportQualityType.DPI72,
            "DPI300"  => PDFExportQualityType.DPI300,
            "DPI600"  => PDFExportQualityType.DPI600,
            "DPI1200" => PDFExportQualityType.DPI1200,
            "DPI2400" => PDFExportQualityType.DPI2400,
            "DPI4000" => PDFExportQualityType.DPI4000,
            _         => PDFExportQualityType.DPI2400,
        };

        /// <summary>
        /// Anything other than "GrayScale" or "BlackLine", including null, gives colour output.
        /// </summary>
        private static ColorDepthType ParseColorDepth(string s) => s switch
        {
            "GrayScale" => ColorDepthType.GrayScale,
            "BlackLine" => ColorDepthType.BlackLine,
            _           => ColorDepthType.Color,
        };

        /// <summary>
        /// Any value other than "Low", "Medium" or "Presentation", including null, gives High.
        /// </summary>
        private static RasterQualityType ParseRasterQuality(string s) => s switch
        {
            "Low"          => RasterQualityType.Low,
            "Medium"       => RasterQualityType.Medium,
            "Presentation" => RasterQualityType.Presentation,
            _              => RasterQualityType.High,
        };

        /// <summary>
        /// Applies the same printable-sheet filter as the PDF path, but keeps the ViewSheet
        /// elements so their ids can be passed straight to the export. The options are built before
        /// the filter, so they are built even when nothing is exported.
        /// </summary>
        private static void ExportDwg(Document doc, List<VELDELIARevitSheet> sheets, string outputFolder, SheetExportOptions opts)
        {
            var dwgOpts = BuildDwgOptions(doc, opts);
            var valid = new List<ViewSheet>(sheets.Count);
            foreach (var s in sheets)
            {
                var vs = doc.GetElement(new ElementId(s.Id)) as ViewSheet;
                if (vs != null && vs.CanBePrinted) valid.Add(vs);
            }
            if (valid.Count == 0) return;

            // Snapshot existing *.dwg names so the rename pass can identify which ones Revit
            // just wrote (rather than the user's pre-existing unrelated drawings).
            var preExisting = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (Directory.Exists(outputFolder))
                foreach (var f in Directory.GetFiles(outputFolder))
                    if (string.Equals(Path.GetExtension(f), ".dwg", StringComparison.OrdinalIgnoreCase))
                        preExisting.Add(f);

            // Try the batch export first; if it fails fall back per-sheet so a single bad
            // sheet doesn't torpedo the rest of the package.
            try
            {
                var ids = valid.Select(vs => vs.Id).ToList();
                // The empty name argument leaves each file's name to the exporter; the rename pass
                // then works from those names.
                doc.Export(outputFolder, string.Empty, ids, dwgOpts);
            }
            catch
            {
                // Any batch failure, of whatever type, triggers a full retry one sheet at a time.
                FallbackPerSheetDwg(doc, valid, outputFolder, dwgOpts);
            }

            // Receives the unfiltered list; a sheet that was not exported finds no new file
            // carrying its number and is skipped.
            RenameExportedDwgs(doc, sheets, outputFolder, opts.NamingTemplate, preExisting);
        }

        /// <summary>
        /// Exports each sheet on its own. A sheet that throws is skipped and the rest continue, so
        /// the folder can end up holding only a subset.
        /// </summary>
        private static void FallbackPerSheetDwg(Document doc, List<ViewSheet> sheets, string outputFolder, Autodesk.Revit.DB.DWGExportOptions dwgOpts)
        {
            foreach (var vs in sheets)
            {
                try { doc.Export(outputFolder, string.Empty, new List<ElementId> { vs.Id }, dwgOpts); }
                catch { /* skip bad sheet */ }
            }
        }

        /// <summary>
        /// Considers only .dwg files in the folder that were absent from the snapshot taken before
        /// export. If listing the folder throws, or nothing new appears, it returns without
        /// renaming anything.
        /// </summary>
        private static void RenameExportedDwgs(Document doc, List<VELDELIARevitSheet> sheets, string outputFolder, string template, HashSet<string> preExisting)
        {
            string[] newFiles;
            // Full paths are compared; both lists come from Directory.GetFiles on the same folder
            // string, so the paths have the same form.
            try { newFiles = Directory.GetFiles(outputFolder).Where(f => string.Equals(Path.GetExtension(f), ".dwg", StringComparison.OrdinalIgnoreCase)).Where(f => !preExisting.Contains(f)).ToArray(); }
            catch { return; }
            if (newFiles.Length == 0) return;

            var claimed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Longer sheet numbers claim their files first, so sheet "A1" cannot take "A10.dwg"
            // whatever order the folder lists its files in.
            foreach (var sheet in sheets.OrderByDescending(s => (s.SheetNumber ?? string.Empty).Length))
            {
                try
                {
                    var sanitisedNumber = SheetFilenameFormatter.Resolve("{Number}", sheet, doc);
                    if (string.IsNullOrWhiteSpace(sanitisedNumber)) continue;
                    // Matching is on the number as Revit's name sets it off, " - A101 - ", so a number inside
                    // the project's or another sheet's name does not match. The claimed set keeps one
                    // exported file from being given to two sheets, and a sheet with no match keeps the
                    // name Revit gave it.
                    var src = newFiles.FirstOrDefault(f =>
                        !claimed.Contains(f) &&
                        Path.GetFileNameWithoutExtension(f).IndexOf(" - " + sanitisedNumber + " - ", StringComparison.OrdinalIgnoreCase) >= 0);
                    if (src == null) continue;
                    // The file is claimed before the target checks, so even when its rename is
                    // then skipped, no other sheet can take it.
                    claimed.Add(src);
                    var finalName = SheetFilenameFormatter.Resolve(template, sheet, doc) + ".dwg";
                    var dst = Path.Combine(outputFolder, finalName);
                    if (string.Equals(src, dst, StringComparison.OrdinalIgnoreCase)) continue;
                    if (File.Exists(dst)) continue;
                    File.Move(src, dst);
                }
                catch { }
            }
        }

        /// <summary>
        /// Maps the string settings through the Parse helpers below and copies the boolean flags
        /// directly; the doc argument is not read.
        /// </summary>
        private static Autodesk.Revit.DB.DWGExportOptions BuildDwgOptions(Document doc, SheetExportOptions opts)
        {
            var dwg = new Autodesk.Revit.DB.DWGExportOptions();
            dwg.FileVersion               = ParseDwgVersion(opts.DwgFileVersion);
            dwg.Colors                    = ParseDwgColors(opts.DwgColors);
            dwg.ExportOfSolids            = ParseDwgSolids(opts.DwgExportOfSolids);
            dwg.TextTreatment             = ParseDwgText(opts.DwgTextTreatment);
            dwg.MergedViews               = opts.DwgMergedViews;
            dwg.SharedCoords              = opts.DwgSharedCoords;
            dwg.ExportingAreas            = opts.DwgExportingAreas;
            dwg.HideScopeBox              = opts.DwgHideScopeBoxes;
            dwg.HideReferencePlane        = opts.DwgHideReferencePlanes;
            dwg.HideUnreferenceViewTags   = opts.DwgHideUnreferencedViewTags;
            return dwg;
        }

        /// <summary>
        /// "Default" maps to R2018, while an unknown or null value falls back to R2010, which is
        /// the SheetExportOptions default.
        /// </summary>
        private static ACADVersion ParseDwgVersion(string s) => s switch
        {
            "R2007"   => ACADVersion.R2007,
            "R2010"   => ACADVersion.R2010,
            "R2013"   => ACADVersion.R2013,
            "R2018"   => ACADVersion.R2018,
            "Default" => ACADVersion.R2018,
            _         => ACADVersion.R2010,
        };

        private static ExportColorMode ParseDwgColors(string s) => s switch
        {
            "TrueColor"        => ExportColorMode.TrueColor,
            "TrueColorPerView" => ExportColorMode.TrueColorPerView,
            _                  => ExportColorMode.IndexColors,
        };

        /// <summary>
        /// Only the exact string "Polymesh" selects polymesh; anything else, including null,
        /// exports ACIS solids.
        /// </summary>
        private static SolidGeometry ParseDwgSolids(string s)
            => s == "Polymesh" ? SolidGeometry.Polymesh : SolidGeometry.ACIS;

        /// <summary>
        /// "AsGeometry" and "Approximate" both map to Approximate; any other value keeps text
        /// Exact.
        /// </summary>
        private static TextTreatment ParseDwgText(string s) => s switch
        {
            "AsGeometry"  => TextTreatment.Approximate,
            "Approximate" => TextTreatment.Approximate,
            _             => TextTreatment.Exact,
        };

        // Drawing-list table columns: header text and the sheet value shown beneath it.
        private static readonly (string header, Func<VELDELIARevitSheet, string> value)[] _drawingListColumns = new (string, Func<VELDELIARevitSheet, string>)[]
        {
            ("Sheet Number", (VELDELIARevitSheet s) => s.SheetNumber),
            ("Sheet Name",   (VELDELIARevitSheet s) => s.SheetName),
            ("Revision",     (VELDELIARevitSheet s) => s.CurrentRevision),
            ("Issue Date",   (VELDELIARevitSheet s) => s.IssueDate),
            ("Revision Date",(VELDELIARevitSheet s) => s.RevisionDate),
            ("Scale",        (VELDELIARevitSheet s) => s.Scale),
            ("Paper Size",   (VELDELIARevitSheet s) => s.PaperSize),
        };

        /// <summary>
        /// Builds a one-sheet spreadsheet in this order: title row, optional project row, date row,
        /// a blank spacer, a header row from _drawingListColumns, then one row per sheet.
        /// ExcelCreator writes the file and is asked to open it afterwards.
        /// </summary>
        private static void ExportDrawingList(Document doc, List<VELDELIARevitSheet> sheets, string outputFolder, string listName, DrawingListRevisionInfo listInfo, ExcelPageSetup pageSetup)
        {
            var title = string.IsNullOrWhiteSpace(listName) ? "Drawing List" : listName;
            var sheetName = SanitizeSheetName(title);
            var sheet = new ExcelSheet { SheetName = sheetName, PageSetup = pageSetup };

            var titleRow = sheet.AddRow();
            titleRow.AddCell(title, ExcelCellFormats.Title);

            var projectInfo = doc.ProjectInformation;
            if (projectInfo != null && !string.IsNullOrWhiteSpace(projectInfo.Name))
                sheet.AddRow().AddCell("Project: " + projectInfo.Name, ExcelCellFormats.Bold);

            // Uses the local machine's current date, formatted yyyy-MM-dd.
            var dateText = DateTime.Now.ToString("yyyy-MM-dd");
            if (listInfo != null)
            {
                // A blank revision shows as "0" and a blank last-publish date shows as "—".
                var revText = string.IsNullOrWhiteSpace(listInfo.Revision) ? "0" : listInfo.Revision;
                var publishText = string.IsNullOrWhiteSpace(listInfo.RevisionDate) ? "—" : listInfo.RevisionDate;
                sheet.AddRow()
                    .AddCell("Date: " + dateText, ExcelCellFormats.Bold)
                    .AddCell("Rev.: " + revText, ExcelCellFormats.Bold)
                    .AddCell("Last publish: " + publishText, ExcelCellFormats.Bold);
            }
            else
            {
                sheet.AddRow().AddCell("Date: " + dateText, ExcelCellFormats.Bold);
            }
            sheet.AddRow();

            // New/Revised row-style baseline: the list's last publish date.
            // Empty string → no baseline → every row uses the default format.
            var latestRevisionDate = listInfo?.RevisionDate ?? string.Empty;

            var headerRow = sheet.AddRow();
            foreach (var (header, _) in _drawingListColumns) headerRow.AddCell(header, ExcelCellFormats.TableHeader);

            // Rows are sorted by SheetNumber with the default string comparer, so "A10" comes
            // before "A2" and a null number sorts first.
            foreach (var s in sheets.OrderBy(s => s.SheetNumber))
            {
                var rowFormat = ResolveRowFormat(s, latestRevisionDate);
                var row = sheet.AddRow();
                // Every cell in a row shares that row's status format.
                foreach (var (_, getter) in _drawingListColumns) row.AddCell(getter(s), rowFormat);
            }

            // For example, list name "Issue" and document title "Tower" give
            // "DrawingList_Issue_Tower"; with no list name the key is "DrawingList_Tower".
            var fileKey = string.IsNullOrWhiteSpace(listName) ? "DrawingList_" + doc.Title : "DrawingList_" + listName + "_" + doc.Title;
            ExcelCreator.Create(outputFolder, fileKey, sheet, openAfterCreate: true);
        }

        /// <summary>
        /// Replaces : \ / ? * [ ] with underscores and cuts the result to 31 characters, the limits
        /// a spreadsheet sheet name must meet. For example, "Phase 1: Plans" becomes "Phase 1_
        /// Plans", and null gives an empty name.
        /// </summary>
        private static string SanitizeSheetName(string name)
        {
            var sheetName = (name ?? string.Empty).Replace(':','_').Replace('\\','_').Replace('/','_').Replace('?','_').Replace('*','_').Replace('[','_').Replace(']','_');
            return sheetName.Length <= 31 ? sheetName : sheetName.Substring(0, 31);
        }

        /// <summary>
        /// Without a baseline every row uses Default. New is tested before Revised, so a sheet that
        /// meets both is shown as New.
        /// </summary>
        private static ExcelCellFormats ResolveRowFormat(VELDELIARevitSheet sheet, string baseline)
        {
            if (string.IsNullOrWhiteSpace(baseline)) return ExcelCellFormats.Default;
            if (SheetService.IsNew(sheet, baseline)) return ExcelCellFormats.StatusNew;
            if (SheetService.IsRevised(sheet, baseline)) return ExcelCellFormats.StatusRevised;
            return ExcelCellFormats.Default;
        }
    }

    /// <summary>
    /// The string settings hold names that the Parse methods match exactly, and unknown values fall
    /// back there. By default only PDF export is switched on.
    /// </summary>
    public class SheetExportOptions
    {
        public bool ExportAsPdf                    { get; set; } = true;
        public bool ExportAsDwg                    { get; set; }
        public bool ExportAsDrawingList            { get; set; }

        public string PdfQuality                   { get; set; } = "DPI2400";
        public string PdfColorDepth                { get; set; } = "Color";
        public string PdfRasterQuality             { get; set; } = "High";
        public bool PdfAlwaysUseRaster             { get; set; }
        public bool PdfHideCropBoundaries          { get; set; } = true;
        public bool PdfHideScopeBoxes              { get; set; } = true;
        public bool PdfHideReferencePlanes         { get; set; } = true;
        public bool PdfHideUnreferencedViewTags    { get; set; }
        public bool PdfCombine                     { get; set; }
        public bool PdfReplaceHalftoneWithThinLines{ get; set; }
        public bool PdfMaskCoincidentLines          { get; set; }
        public bool PdfViewLinksInBlue             { get; set; }
        /// <summary>
        /// Uses the tokens Resolve replaces case-insensitively: {Number}, {Name}, {Project},
        /// {Issue}, {Revision}, {Today}, {Doc} and their long forms.
        /// </summary>
        public string NamingTemplate               { get; set; } = "{Number} - {Name}";
        /// <summary>
        /// Resolved by ResolveBatch, where only the project, date and document-title tokens carry
        /// values.
        /// </summary>
        public string CombinedPdfFilename          { get; set; } = "{Project} {Today}";

        public string DwgFileVersion               { get; set; } = "R2010";
        public string DwgColors                    { get; set; } = "IndexColors";
        public string DwgExportOfSolids            { get; set; } = "ACIS";
        public string DwgTextTreatment             { get; set; } = "Exact";
        public bool DwgMergedViews                 { get; set; } = true;
        public bool DwgSharedCoords                { get; set; }
        public bool DwgExportingAreas              { get; set; }
        public bool DwgHideScopeBoxes              { get; set; } = true;
        public bool DwgHideReferencePlanes         { get; set; } = true;
        public bool DwgHideUnreferencedViewTags    { get; set; }

        public string PaperFormat                  { get; set; } = "A3";
        public string PaperOrientation             { get; set; } = "Landscape";
    }

    /// <summary>
    /// Turns a {Token} template into a string usable as a file name.
    /// </summary>
    public static class SheetFilenameFormatter
    {
        /// <summary>
        /// A blank template falls back to "{Number} - {Name}". Tokens match only with their braces,
        /// so "{Number}" is not matched inside "{SheetNumber}", and a null value becomes empty. On
        /// Windows, number "A101" and name "Plan/Level 1" give "A101 - Plan_Level 1". Unknown
        /// tokens such as "{Scale}" pass through unchanged.
        /// </summary>
        public static string Resolve(string template, VELDELIARevitSheet sheet, Document doc)
        {
            if (string.IsNullOrWhiteSpace(template)) template = "{Number} - {Name}";
            var projectName = doc?.ProjectInformation?.Name ?? string.Empty;
            var docTitle    = doc?.Title ?? string.Empty;
            var today       = DateTime.Now.ToString("yyyy-MM-dd");
            var s = template;
            s = ReplaceToken(s, "Number",    sheet.SheetNumber);
            s = ReplaceToken(s, "SheetNumber",sheet.SheetNumber);
            s = ReplaceToken(s, "Name",      sheet.SheetName);
            s = ReplaceToken(s, "SheetName", sheet.SheetName);
            s = ReplaceToken(s, "Project",     projectName);
            s = ReplaceToken(s, "ProjectName", projectName);
            s = ReplaceToken(s, "Issue",        sheet.IssueDate);
            s = ReplaceToken(s, "IssueDate",    sheet.IssueDate);
            s = ReplaceToken(s, "Revision",  sheet.CurrentRevision);
            s = ReplaceToken(s, "Today",     today);
            s = ReplaceToken(s, "Doc",       docTitle);
            s = ReplaceToken(s, "DocTitle",  docTitle);
            return Sanitize(s);
        }

        /// <summary>
        /// Sheet-level tokens are replaced with empty strings, and the trim in Sanitize removes
        /// leftover edge spaces. For example, "{Project} {Number}" with project "Tower" gives
        /// "Tower".
        /// </summary>
        public static string ResolveBatch(string template, Document doc)
        {
            if (string.IsNullOrWhiteSpace(template)) template = "{Project} {Today}";
            var projectName = doc?.ProjectInformation?.Name ?? string.Empty;
            var docTitle    = doc?.Title ?? string.Empty;
            var today       = DateTime.Now.ToString("yyyy-MM-dd");
            var s = template;
            s = ReplaceToken(s, "Project",     projectName);
            s = ReplaceToken(s, "ProjectName", projectName);
            s = ReplaceToken(s, "Today",       today);
            s = ReplaceToken(s, "Doc",         docTitle);
            s = ReplaceToken(s, "DocTitle",    docTitle);
            s = ReplaceToken(s, "Number",      string.Empty);
            s = ReplaceToken(s, "SheetNumber", string.Empty);
            s = ReplaceToken(s, "Name",        string.Empty);
            s = ReplaceToken(s, "SheetName",   string.Empty);
            s = ReplaceToken(s, "Issue",       string.Empty);
            s = ReplaceToken(s, "IssueDate",   string.Empty);
            s = ReplaceToken(s, "Revision",    string.Empty);
            return Sanitize(s);
        }

        /// <summary>
        /// The token is escaped, and the value is inserted literally, so a '$' in a sheet value
        /// stays a '$'.
        /// </summary>
        private static string ReplaceToken(string source, string token, string value)
            => System.Text.RegularExpressions.Regex.Replace(
                source,
                System.Text.RegularExpressions.Regex.Escape("{" + token + "}"),
                _ => value ?? string.Empty,
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        /// <summary>
        /// A character class of the platform's invalid file-name characters, escaped so none of
        /// them acts as a regex metacharacter.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex _invalidFileChars =
            new System.Text.RegularExpressions.Regex(
                "[" + System.Text.RegularExpressions.Regex.Escape(new string(Path.GetInvalidFileNameChars())) + "]",
                System.Text.RegularExpressions.RegexOptions.Compiled);

        /// <summary>
        /// Replaces each invalid character with '_' and trims the result. A null, empty or
        /// all-blank result becomes "Sheet", so callers never receive an empty file name.
        /// </summary>
        private static string Sanitize(string name)
        {
            var safe = _invalidFileChars.Replace(name ?? string.Empty, "_").Trim();
            return string.IsNullOrWhiteSpace(safe) ? "Sheet" : safe;
        }
    }
}
