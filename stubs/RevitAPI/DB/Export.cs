// Revit stand-in (RevitAPI): PDF and DWG export options, and Document.Export writing one file per view or sheet
// (or one combined PDF) into the folder, named as the options ask. The files hold the exported views' names.
namespace Autodesk.Revit.DB
{
    public enum PDFExportQualityType { DPI72, DPI150, DPI300, DPI600, DPI1200, DPI2400, DPI4000 }
    public enum ColorDepthType { BlackLine, GrayScale, Color }
    public enum RasterQualityType { Low, Medium, High, Presentation }
    public enum ZoomType { FitToPage, Zoom }
    public enum PaperPlacementType { Center, LowerLeft, Margins }
    public enum ExportPaperFormat { Default, ISO_A0, ISO_A1, ISO_A2, ISO_A3, ISO_A4, ANSI_A, ANSI_B, ANSI_C, ANSI_D, ANSI_E }
    public enum PageOrientationType { Portrait, Landscape, Auto }
    public enum ACADVersion { R2007, R2010, R2013, R2018 }
    public enum ExportColorMode { IndexColors, TrueColor, TrueColorPerView }
    public enum SolidGeometry { Polymesh, ACIS }
    public enum TextTreatment { Exact, Approximate }

    public class TableCellCombinedParameterData
    {
        private TableCellCombinedParameterData() { }
        public static TableCellCombinedParameterData Create() => new TableCellCombinedParameterData();
        public ElementId ParamId { get; set; } = ElementId.InvalidElementId;
        public ElementId CategoryId { get; set; } = ElementId.InvalidElementId;
    }

    public class PDFExportOptions
    {
        private IList<TableCellCombinedParameterData> _namingRule = new List<TableCellCombinedParameterData>();

        public PDFExportQualityType ExportQuality { get; set; } = PDFExportQualityType.DPI300;
        public ColorDepthType ColorDepth { get; set; } = ColorDepthType.Color;
        public RasterQualityType RasterQuality { get; set; } = RasterQualityType.High;
        public bool AlwaysUseRaster { get; set; }
        public bool HideCropBoundaries { get; set; }
        public bool HideScopeBoxes { get; set; }
        public bool HideReferencePlane { get; set; }
        public bool HideUnreferencedViewTags { get; set; }
        public bool ReplaceHalftoneWithThinLines { get; set; }
        public bool MaskCoincidentLines { get; set; }
        public bool ViewLinksInBlue { get; set; }
        public ZoomType ZoomType { get; set; }
        public int ZoomPercentage { get; set; } = 100;
        public PaperPlacementType PaperPlacement { get; set; }
        public bool StopOnError { get; set; }
        public bool Combine { get; set; }
        public string FileName { get; set; } = "";
        public ExportPaperFormat PaperFormat { get; set; }
        public PageOrientationType PaperOrientation { get; set; }

        public IList<TableCellCombinedParameterData> GetNamingRule() => _namingRule;
        public void SetNamingRule(IList<TableCellCombinedParameterData> namingRule) => _namingRule = namingRule;
    }

    public class DWGExportOptions
    {
        public ACADVersion FileVersion { get; set; } = ACADVersion.R2018;
        public ExportColorMode Colors { get; set; }
        public SolidGeometry ExportOfSolids { get; set; }
        public TextTreatment TextTreatment { get; set; }
        public bool MergedViews { get; set; }
        public bool SharedCoords { get; set; }
        public bool ExportingAreas { get; set; }
        public bool HideScopeBox { get; set; }
        public bool HideReferencePlane { get; set; }
        public bool HideUnreferenceViewTags { get; set; }
    }

    public partial class Document
    {
        /// <summary>
        /// Combine: one file named FileName (or the title). Otherwise one file per view, named by the naming rule's
        /// parameter values joined with "-", or "title - Sheet - number - name" / "title - view type - name".
        /// </summary>
        public bool Export(string folder, IList<ElementId> viewIds, PDFExportOptions options)
        {
            // Only Combine, FileName and the naming rule are read here; quality, colour, raster,
            // zoom, paper and hiding options are ignored, whereas Revit applies them to the PDF it
            // writes.
            var views = Printable(viewIds);
            if (options.Combine)
            {
                WriteExport(folder, string.IsNullOrWhiteSpace(options.FileName) ? Title : options.FileName, ".pdf", views);
                return true;
            }
            var rule = options.GetNamingRule();
            foreach (var v in views)
            {
                // Parts are joined with a fixed "-", and a parameter the view lacks gives an empty
                // part; Revit builds the name from each rule item's own prefix, suffix and
                // separator.
                var name = rule.Count == 0 ? DefaultExportName(Title, v)
                    : string.Join("-", rule.Select(r => v.Parameters.FirstOrDefault(p => p.Id == r.ParamId)?.AsValueString() ?? ""));
                WriteExport(folder, name, ".pdf", new[] { v });
            }
            return true;
        }

        /// <summary>One .dwg per view, named "prefix - …" as the PDF default, the prefix being <paramref name="name"/> or the title.</summary>
        public bool Export(string folder, string name, ICollection<ElementId> views, DWGExportOptions options)
        {
            // The DWG options are ignored here; Revit applies them, such as MergedViews and
            // SharedCoords, to the drawings it writes.
            foreach (var v in Printable(views))
                WriteExport(folder, DefaultExportName(string.IsNullOrEmpty(name) ? Title : name, v), ".dwg", new[] { v });
            return true;
        }

        private List<View> Printable(IEnumerable<ElementId> ids) =>
            ids.Select(id => GetElement(id) as View is { CanBePrinted: true } v ? v
                : throw new Exceptions.ArgumentException($"Element {id} is not a printable view.")).ToList();

        private static string DefaultExportName(string prefix, View v) =>
            v is ViewSheet s ? $"{prefix} - Sheet - {s.SheetNumber} - {s.Name}" : $"{prefix} - {v.ViewType} - {v.Name}";

        private static void WriteExport(string folder, string name, string extension, IEnumerable<View> views)
        {
            foreach (var c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, name + extension), views.Select(v => v.Name));
        }
    }
}
