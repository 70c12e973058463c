using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using VELDELIA.Infrastructure;
using VELDELIA.IO;
using VELDELIARevitElement;

namespace VELDELIA.RevitServices
{
    /// <summary>Exports Revit views to PDF (combined or per view) and/or DWG into an export folder.</summary>
    public class PrintViewService : IPrintViewService
    {
        private readonly IFileSystemService _fs;

        public PrintViewService(IFileSystemService fs)
        {
            _fs = fs;
        }

        /// <summary>
        /// Returns the export folder created for this run, or null when no views were passed; the
        /// folder is created even if every view is later skipped as unprintable.
        /// </summary>
        public string PrintViews(Document doc, IEnumerable<VELDELIARevitView> views, string outputFolder, SheetExportOptions options)
        {
            var viewList = views.ToList();
            if (viewList.Count == 0) return null;

            // Both PDF and DWG output share this one run folder, so the DWG snapshot below can see
            // PDF files already present but ignores them by extension.
            var runFolder = _fs.CreateExportFolder(outputFolder, "Views");

            if (options.ExportAsPdf)
                ExportPdf(doc, viewList, runFolder, options);
            if (options.ExportAsDwg)
                ExportDwg(doc, viewList, runFolder, options);

            return runFolder;
        }

        // ---------- PDF ----------

        private static void ExportPdf(Document doc, List<VELDELIARevitView> views, string runFolder, SheetExportOptions opts)
        {
            // Views whose ids no longer resolve to a View, or that cannot be printed, are dropped
            // silently; if none remain, no PDF is written at all.
            var printable = new List<VELDELIARevitView>(views.Count);
            foreach (var v in views)
            {
                var elem = doc.GetElement(new ElementId(v.Id));
                if (elem is not View view) continue;
                if (!view.CanBePrinted) continue; // skip views that cannot be exported as prints
                printable.Add(v);
            }
            if (printable.Count == 0) return;

            var pdfOpts = BuildPdfOptions(opts);

            // Combined mode makes a single Export call for all views, so one failing view fails
            // the whole file and the user gets one warning dialog.
            if (opts.PdfCombine)
            {
                pdfOpts.Combine = true;
                // For a combined file the "{Name}" token is meaningless (there's no single view), so the
                // template goes through the batch resolver, which drops view-specific tokens.
                pdfOpts.FileName = ViewFilenameFormatter.ResolveBatch(opts.CombinedPdfFilename, doc);

                try
                {
                    doc.Export(runFolder, printable.Select(v => new ElementId(v.Id)).ToList(), pdfOpts);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(
                        $"Combined PDF export failed:\n\n{ex.GetType().Name}\n{ex.Message}",
                        "FABAtool — PDF export", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                // Returning here keeps the per-view pass from also running, which would otherwise
                // write every view a second time.
                return;
            }

            // Per-view pass: export one view at a time with its own FileName token resolved. Using the Document.Export overload with
            // a resolved filename — Revit uses the filename verbatim in that overload — is what actually honours "{Name}".
            foreach (var view in printable)
            {
                try
                {
                    // Two views whose names resolve to the same text get the same file name, so
                    // the later export writes to the earlier one's target.
                    var resolvedName = ViewFilenameFormatter.Resolve(opts.NamingTemplate, view, doc);
                    pdfOpts.Combine = true;                 // The API still wants Combine=true for per-FileName export
                    pdfOpts.FileName = resolvedName;        // Revit appends the extension itself
                    doc.Export(runFolder, new List<ElementId> { new ElementId(view.Id) }, pdfOpts);
                }
                catch
                {
                    // One bad view shouldn't abort the whole batch.
                }
            }
        }

        /// <summary>
        /// Placement, zoom and StopOnError are fixed here: centred, 100 percent, and keep going
        /// past errors, whatever the user chose.
        /// </summary>
        private static PDFExportOptions BuildPdfOptions(SheetExportOptions opts)
        {
            // Map the user's toggles onto Revit's PDFExportOptions so the user gets the matching export behaviour
            // without having to dig through the Revit dialogs.
            return new PDFExportOptions
            {
                ExportQuality                = ParsePdfQuality(opts.PdfQuality),
                ColorDepth                   = ParseColorDepth(opts.PdfColorDepth),
                RasterQuality                = ParseRasterQuality(opts.PdfRasterQuality),
                AlwaysUseRaster              = opts.PdfAlwaysUseRaster,
                HideCropBoundaries           = opts.PdfHideCropBoundaries,
                HideScopeBoxes               = opts.PdfHideScopeBoxes,
                HideReferencePlane           = opts.PdfHideReferencePlanes,
                HideUnreferencedViewTags     = opts.PdfHideUnreferencedViewTags,
                ReplaceHalftoneWithThinLines = opts.PdfReplaceHalftoneWithThinLines,
                MaskCoincidentLines          = opts.PdfMaskCoincidentLines,
                ViewLinksInBlue              = opts.PdfViewLinksInBlue,
                PaperFormat                  = ParsePaperFormat(opts.PaperFormat),
                PaperOrientation             = ParsePageOrientation(opts.PaperOrientation),
                PaperPlacement               = PaperPlacementType.Center,
                ZoomType                     = ZoomType.Zoom,
                ZoomPercentage               = 100,
                StopOnError                  = false
            };
        }

        /// <summary>
        /// An unknown or null quality string falls back to DPI2400, not the lowest setting.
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

        private static ColorDepthType ParseColorDepth(string s) => s switch
        {
            "GrayScale"  => ColorDepthType.GrayScale,
            "BlackLine"  => ColorDepthType.BlackLine,
            _            => ColorDepthType.Color,
        };

        private static RasterQualityType ParseRasterQuality(string s) => s switch
        {
            "Low"          => RasterQualityType.Low,
            "Medium"       => RasterQualityType.Medium,
            "Presentation" => RasterQualityType.Presentation,
            _              => RasterQualityType.High,
        };

        /// <summary>
        /// "Letter" and "ANSI_A" both map to ANSI_A, and "Tabloid" and "ANSI_B" both map to ANSI_B;
        /// anything unrecognised lets Revit choose the format.
        /// </summary>
        private static ExportPaperFormat ParsePaperFormat(string s) => s switch
        {
            "A0"      => ExportPaperFormat.ISO_A0,
            "A1"      => ExportPaperFormat.ISO_A1,
            "A2"      => ExportPaperFormat.ISO_A2,
            "A3"      => ExportPaperFormat.ISO_A3,
            "A4"      => ExportPaperFormat.ISO_A4,
            "Letter"  => ExportPaperFormat.ANSI_A,
            "Tabloid" => ExportPaperFormat.ANSI_B,
            "ANSI_A"  => ExportPaperFormat.ANSI_A,
            "ANSI_B"  => ExportPaperFormat.ANSI_B,
            "ANSI_C"  => ExportPaperFormat.ANSI_C,
            "ANSI_D"  => ExportPaperFormat.ANSI_D,
            "ANSI_E"  => ExportPaperFormat.ANSI_E,
            _         => ExportPaperFormat.Default,
        };

        /// <summary>
        /// Anything other than Portrait or Auto, including null, gives Landscape.
        /// </summary>
        private static PageOrientationType ParsePageOrientation(string s) => s switch
        {
            "Portrait" => PageOrientationType.Portrait,
            "Auto"     => PageOrientationType.Auto,
            _          => PageOrientationType.Landscape,
        };

        // ---------- DWG ----------

        private static void ExportDwg(Document doc, List<VELDELIARevitView> views, string runFolder, SheetExportOptions opts)
        {
            var dwg = BuildDwgOptions(opts);

            // Collect the clean list of views to export as a single batch.
            var list = new List<View>(views.Count);
            foreach (var v in views)
            {
                // The same filter as the PDF pass, so both formats export the same set of views.
                if (doc.GetElement(new ElementId(v.Id)) is not View rv) continue;
                if (!rv.CanBePrinted) continue;
                list.Add(rv);
            }
            if (list.Count == 0) return;

            // Revit's DWG export writes files into the target folder using its own "<folder>/<viewTag or name>.dwg"
            // naming. We snapshot the folder contents before the export and rename the new entries to match our rule.
            var preExisting = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Snapshot of existing .dwg paths, compared case-insensitively; only files that are
            // new after the export become candidates for renaming.
            if (Directory.Exists(runFolder))
                foreach (var f in Directory.GetFiles(runFolder))
                    if (string.Equals(Path.GetExtension(f), ".dwg", StringComparison.OrdinalIgnoreCase))
                        preExisting.Add(f);

            try
            {
                var ids = list.Select(v => v.Id).ToList();
                // The empty name argument leaves file naming to Revit, which is why the rename
                // pass afterwards is needed.
                doc.Export(runFolder, string.Empty, ids, dwg);
            }
            catch
            {
                // Batch failed — try per view so one broken view doesn't sink the whole run.
                foreach (var rv in list)
                {
                    // The per-view retry can rewrite files the failed batch call already produced
                    // before it threw.
                    try { doc.Export(runFolder, string.Empty, new List<ElementId> { rv.Id }, dwg); }
                    catch { }
                }
            }

            // Receives the full input list, not just the printable views, but views with no
            // matching new file are simply skipped.
            RenameExportedDwgs(doc, views, runFolder, opts.NamingTemplate, preExisting);
        }

        private static DWGExportOptions BuildDwgOptions(SheetExportOptions opts)
        {
            var dwg = new DWGExportOptions();
            dwg.FileVersion        = ParseDwgVersion(opts.DwgFileVersion);
            dwg.Colors             = ParseDwgColors(opts.DwgColors);
            dwg.ExportOfSolids     = ParseDwgSolids(opts.DwgExportOfSolids);
            dwg.TextTreatment      = ParseDwgText(opts.DwgTextTreatment);
            dwg.MergedViews        = opts.DwgMergedViews;
            dwg.SharedCoords       = opts.DwgSharedCoords;
            dwg.ExportingAreas     = opts.DwgExportingAreas;
            dwg.HideScopeBox       = opts.DwgHideScopeBoxes;
            dwg.HideReferencePlane = opts.DwgHideReferencePlanes;
            dwg.HideUnreferenceViewTags = opts.DwgHideUnreferencedViewTags;
            return dwg;
        }

        /// <summary>
        /// "Default" means R2018, while unknown or null strings fall back to R2010.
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

        private static SolidGeometry ParseDwgSolids(string s) =>
            s == "Polymesh" ? SolidGeometry.Polymesh : SolidGeometry.ACIS;

        /// <summary>
        /// "AsGeometry" and "Approximate" both map to Approximate; every other value gives Exact.
        /// </summary>
        private static TextTreatment ParseDwgText(string s) => s switch
        {
            "AsGeometry"  => TextTreatment.Approximate,
            "Approximate" => TextTreatment.Approximate,
            _             => TextTreatment.Exact,
        };

        /// <summary>Renames Revit's name-based DWG output files to match the user's naming template.</summary>
        private static void RenameExportedDwgs(Document doc, IEnumerable<VELDELIARevitView> views, string runFolder, string template, HashSet<string> preExisting)
        {
            // Inventory the DWG files that Revit wrote during this pass (everything added since the snapshot).
            string[] newDwgs;
            try
            {
                newDwgs = Directory.GetFiles(runFolder)
                    .Where(f => string.Equals(Path.GetExtension(f), ".dwg", StringComparison.OrdinalIgnoreCase))
                    .Where(f => !preExisting.Contains(f))
                    .ToArray();
            }
            catch { return; }

            if (newDwgs.Length == 0) return;

            // Each view maps to a file whose name ends with the view's filesystem-safe title. Match greedily and rename
            // using the user's template; unclaimed files are left as Revit wrote them.
            var claimed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Longer view names claim their files first, so "Level 1" cannot take the file of
            // "Level 10" whatever order the folder lists its files in.
            foreach (var view in views.OrderByDescending(v => (v.Name ?? string.Empty).Length))
            {
                try
                {
                    // Matching on the sanitised view name, with which Revit's name ends (" - Level 1"), so
                    // a name inside the project's or the view type's does not match; the first
                    // unclaimed hit wins.
                    var sanitisedName = ViewFilenameFormatter.Resolve("{Name}", view, doc);
                    if (string.IsNullOrWhiteSpace(sanitisedName)) continue;

                    var source = newDwgs.FirstOrDefault(f =>
                        !claimed.Contains(f) &&
                        Path.GetFileNameWithoutExtension(f).EndsWith(" - " + sanitisedName, StringComparison.OrdinalIgnoreCase));
                    if (source == null) continue;

                    // The file is claimed before the rename is attempted, so a failed or skipped
                    // move still takes it out of the pool for later views.
                    claimed.Add(source);
                    var target     = ViewFilenameFormatter.Resolve(template, view, doc) + ".dwg";
                    var targetPath = Path.Combine(runFolder, target);

                    if (string.Equals(source, targetPath, StringComparison.OrdinalIgnoreCase)) continue;
                    // If the target name is already taken, the file keeps Revit's own name.
                    if (File.Exists(targetPath)) continue; // Don't clobber an existing user file.

                    File.Move(source, targetPath);
                }
                catch
                {
                    // Best effort — if the rename fails, leave the Revit-named file in place.
                }
            }
        }
    }
}
