/*
 * Holds the ExportViews command's export choices as user-scoped setting properties, each backed by
 * a field that gives its starting value and written through SetProperty. ToExportOptions copies
 * every property except OutputFolder into a new SheetExportOptions on each call, so an export
 * reads a snapshot, and later edits do not reach an options object already built. The class keeps
 * no other state and checks no value, so strings such as the paper format or DWG version pass
 * through exactly as typed. Its constructor only hands the task manager and command-factory
 * factory to TaskBoundCommandedViewModel.
 */
using TaskManagement;
using VELDELIA.MVVM;
using VELDELIA.RevitServices;
using VELDELIA.Settings;

namespace Command_ExportViews;

/// <summary>
/// The export knobs of the ExportViews command, persisted per user; the views' twin of the Sheets command's
/// settings, plus the paper format and orientation a view is printed on.
/// </summary>
public class ViewSettingsViewModel : TaskBoundCommandedViewModel, IRegisterAsViewModel
{
    /// <summary>
    /// The starting output folder, which OutputFolder returns until a setter runs; it is only a
    /// path string, and nothing here checks that it exists or creates it.
    /// </summary>
    private string _outputFolder                    = @"C:\VELDELIA\Exports";
    /// <summary>
    /// PDF output starts on and DWG output starts off; the two flags are independent, so both or
    /// neither may be true, and nothing in this class rejects the case where neither is set.
    /// </summary>
    private bool   _exportAsPdf                     = true;
    private bool   _exportAsDwg                     = false;
    /// <summary>
    /// The naming template defaults to the view tokens of ViewFilenameFormatter; a sheet token such as "{Number}"
    /// would stay literally in the file names.
    /// </summary>
    private string _namingTemplate                  = "{Name}";
    /// <summary>
    /// Template for the combined PDF's name, kept with its tokens unexpanded; it is stored and
    /// copied whether or not _pdfCombine is set.
    /// </summary>
    private string _combinedPdfFilename             = "{Project} {Today}";
    /// <summary>
    /// Paper format and orientation are free strings that start as A3 and Landscape; any other
    /// string is accepted and passed on unchanged.
    /// </summary>
    private string _paperFormat                     = "A3";
    private string _paperOrientation                = "Landscape";
    private bool   _pdfCombine                      = false;
    /// <summary>
    /// PDF quality, colour depth and raster quality are kept as strings; this class maps none of
    /// them to a value and checks none of them against a list.
    /// </summary>
    private string _pdfQuality                      = "DPI2400";
    private string _pdfColorDepth                   = "Color";
    private string _pdfRasterQuality                = "High";
    private bool   _pdfAlwaysUseRaster              = false;
    /// <summary>
    /// Of the PDF hide flags, crop boundaries, scope boxes and reference planes start hidden, and
    /// unreferenced view tags start shown.
    /// </summary>
    private bool   _pdfHideCropBoundaries           = true;
    private bool   _pdfHideScopeBoxes               = true;
    private bool   _pdfHideReferencePlanes          = true;
    private bool   _pdfHideUnreferencedViewTags     = false;
    /// <summary>
    /// The halftone, coincident-line and blue-link PDF options all start off.
    /// </summary>
    private bool   _pdfReplaceHalftoneWithThinLines = false;
    private bool   _pdfMaskCoincidentLines          = false;
    private bool   _pdfViewLinksInBlue              = false;
    /// <summary>
    /// DWG version, colours, solids and text treatment are also strings, copied into the export
    /// options exactly as stored.
    /// </summary>
    private string _dwgFileVersion                  = "R2010";
    private string _dwgColors                       = "IndexColors";
    private string _dwgExportOfSolids               = "ACIS";
    private string _dwgTextTreatment                = "Exact";
    /// <summary>
    /// Merged views start on, while shared coordinates and area export start off.
    /// </summary>
    private bool   _dwgMergedViews                  = true;
    private bool   _dwgSharedCoords                 = false;
    private bool   _dwgExportingAreas               = false;
    /// <summary>
    /// The DWG hide flags start the same as their PDF twins: scope boxes and reference planes
    /// hidden, unreferenced view tags shown. The two sets are stored apart, so changing one never
    /// changes the other.
    /// </summary>
    private bool   _dwgHideScopeBoxes               = true;
    private bool   _dwgHideReferencePlanes          = true;
    private bool   _dwgHideUnreferencedViewTags     = false;

    /// <summary>
    /// Only forwards both services to the base class, so every property starts at its field value
    /// above.
    /// </summary>
    public ViewSettingsViewModel(ITaskManager taskManager, ICommandFactoryFactory commandFactoryFactory)
        : base(taskManager, commandFactoryFactory) { }

    /// <summary>
    /// Every property below has the same shape: a user-scoped setting attribute, a getter that
    /// returns the backing field, and a setter that routes through SetProperty.
    /// </summary>
    [VELDELIASetting(SettingScope.User)]
    public string OutputFolder
    {
        get => _outputFolder;
        // The field is passed to SetProperty by ref so that SetProperty stores the value itself;
        // assigning _outputFolder directly would go around whatever else SetProperty does.
        set => SetProperty(ref _outputFolder, value);
    }

    [VELDELIASetting(SettingScope.User)]
    public bool ExportAsPdf
    {
        get => _exportAsPdf;
        set => SetProperty(ref _exportAsPdf, value);
    }

    [VELDELIASetting(SettingScope.User)]
    public bool ExportAsDwg
    {
        get => _exportAsDwg;
        set => SetProperty(ref _exportAsDwg, value);
    }

    /// <summary>
    /// Any string is taken here, an empty one included.
    /// </summary>
    [VELDELIASetting(SettingScope.User)]
    public string NamingTemplate
    {
        get => _namingTemplate;
        set => SetProperty(ref _namingTemplate, value);
    }

    [VELDELIASetting(SettingScope.User)]
    public string CombinedPdfFilename
    {
        get => _combinedPdfFilename;
        set => SetProperty(ref _combinedPdfFilename, value);
    }

    [VELDELIASetting(SettingScope.User)]
    public string PaperFormat
    {
        get => _paperFormat;
        set => SetProperty(ref _paperFormat, value);
    }

    [VELDELIASetting(SettingScope.User)]
    public string PaperOrientation
    {
        get => _paperOrientation;
        set => SetProperty(ref _paperOrientation, value);
    }

    /// <summary>
    /// Flipping this flag leaves CombinedPdfFilename as it is; both are copied on every
    /// ToExportOptions call.
    /// </summary>
    [VELDELIASetting(SettingScope.User)]
    public bool PdfCombine
    {
        get => _pdfCombine;
        set => SetProperty(ref _pdfCombine, value);
    }

    [VELDELIASetting(SettingScope.User)]
    public string PdfQuality
    {
        get => _pdfQuality;
        set => SetProperty(ref _pdfQuality, value);
    }

    [VELDELIASetting(SettingScope.User)]
    public string PdfColorDepth
    {
        get => _pdfColorDepth;
        set => SetProperty(ref _pdfColorDepth, value);
    }

    [VELDELIASetting(SettingScope.User)]
    public string PdfRasterQuality
    {
        get => _pdfRasterQuality;
        set => SetProperty(ref _pdfRasterQuality, value);
    }

    /// <summary>
    /// Independent of PdfRasterQuality: each is stored and copied on its own, and setting one does
    /// not touch the other.
    /// </summary>
    [VELDELIASetting(SettingScope.User)]
    public bool PdfAlwaysUseRaster
    {
        get => _pdfAlwaysUseRaster;
        set => SetProperty(ref _pdfAlwaysUseRaster, value);
    }

    [VELDELIASetting(SettingScope.User)]
    public bool PdfHideCropBoundaries
    {
        get => _pdfHideCropBoundaries;
        set => SetProperty(ref _pdfHideCropBoundaries, value);
    }

    [VELDELIASetting(SettingScope.User)]
    public bool PdfHideScopeBoxes
    {
        get => _pdfHideScopeBoxes;
        set => SetProperty(ref _pdfHideScopeBoxes, value);
    }

    [VELDELIASetting(SettingScope.User)]
    public bool PdfHideReferencePlanes
    {
        get => _pdfHideReferencePlanes;
        set => SetProperty(ref _pdfHideReferencePlanes, value);
    }

    [VELDELIASetting(SettingScope.User)]
    public bool PdfHideUnreferencedViewTags
    {
        get => _pdfHideUnreferencedViewTags;
        set => SetProperty(ref _pdfHideUnreferencedViewTags, value);
    }

    [VELDELIASetting(SettingScope.User)]
    public bool PdfReplaceHalftoneWithThinLines
    {
        get => _pdfReplaceHalftoneWithThinLines;
        set => SetProperty(ref _pdfReplaceHalftoneWithThinLines, value);
    }

    [VELDELIASetting(SettingScope.User)]
    public bool PdfMaskCoincidentLines
    {
        get => _pdfMaskCoincidentLines;
        set => SetProperty(ref _pdfMaskCoincidentLines, value);
    }

    [VELDELIASetting(SettingScope.User)]
    public bool PdfViewLinksInBlue
    {
        get => _pdfViewLinksInBlue;
        set => SetProperty(ref _pdfViewLinksInBlue, value);
    }

    /// <summary>
    /// No list of versions is enforced; whatever string is set here reaches SheetExportOptions.
    /// </summary>
    [VELDELIASetting(SettingScope.User)]
    public string DwgFileVersion
    {
        get => _dwgFileVersion;
        set => SetProperty(ref _dwgFileVersion, value);
    }

    [VELDELIASetting(SettingScope.User)]
    public string DwgColors
    {
        get => _dwgColors;
        set => SetProperty(ref _dwgColors, value);
    }

    [VELDELIASetting(SettingScope.User)]
    public string DwgExportOfSolids
    {
        get => _dwgExportOfSolids;
        set => SetProperty(ref _dwgExportOfSolids, value);
    }

    [VELDELIASetting(SettingScope.User)]
    public string DwgTextTreatment
    {
        get => _dwgTextTreatment;
        set => SetProperty(ref _dwgTextTreatment, value);
    }

    [VELDELIASetting(SettingScope.User)]
    public bool DwgMergedViews
    {
        get => _dwgMergedViews;
        set => SetProperty(ref _dwgMergedViews, value);
    }

    [VELDELIASetting(SettingScope.User)]
    public bool DwgSharedCoords
    {
        get => _dwgSharedCoords;
        set => SetProperty(ref _dwgSharedCoords, value);
    }

    [VELDELIASetting(SettingScope.User)]
    public bool DwgExportingAreas
    {
        get => _dwgExportingAreas;
        set => SetProperty(ref _dwgExportingAreas, value);
    }

    [VELDELIASetting(SettingScope.User)]
    public bool DwgHideScopeBoxes
    {
        get => _dwgHideScopeBoxes;
        set => SetProperty(ref _dwgHideScopeBoxes, value);
    }

    [VELDELIASetting(SettingScope.User)]
    public bool DwgHideReferencePlanes
    {
        get => _dwgHideReferencePlanes;
        set => SetProperty(ref _dwgHideReferencePlanes, value);
    }

    /// <summary>
    /// The last setting property. A new one also needs a line in ToExportOptions, which names each
    /// property by hand, or its value never reaches the export options.
    /// </summary>
    [VELDELIASetting(SettingScope.User)]
    public bool DwgHideUnreferencedViewTags
    {
        get => _dwgHideUnreferencedViewTags;
        set => SetProperty(ref _dwgHideUnreferencedViewTags, value);
    }

    /// <summary>
    /// Builds a new options object from the current values on each call; OutputFolder is passed on its own.
    /// </summary>
    public SheetExportOptions ToExportOptions() => new()
    {
        ExportAsPdf                     = ExportAsPdf,
        ExportAsDwg                     = ExportAsDwg,
        NamingTemplate                  = NamingTemplate,
        CombinedPdfFilename             = CombinedPdfFilename,
        PaperFormat                     = PaperFormat,
        PaperOrientation                = PaperOrientation,
        PdfCombine                      = PdfCombine,
        PdfQuality                      = PdfQuality,
        PdfColorDepth                   = PdfColorDepth,
        PdfRasterQuality                = PdfRasterQuality,
        PdfAlwaysUseRaster              = PdfAlwaysUseRaster,
        PdfHideCropBoundaries           = PdfHideCropBoundaries,
        PdfHideScopeBoxes               = PdfHideScopeBoxes,
        PdfHideReferencePlanes          = PdfHideReferencePlanes,
        PdfHideUnreferencedViewTags     = PdfHideUnreferencedViewTags,
        PdfReplaceHalftoneWithThinLines = PdfReplaceHalftoneWithThinLines,
        PdfMaskCoincidentLines          = PdfMaskCoincidentLines,
        PdfViewLinksInBlue              = PdfViewLinksInBlue,
        DwgFileVersion                  = DwgFileVersion,
        DwgColors                       = DwgColors,
        DwgExportOfSolids               = DwgExportOfSolids,
        DwgTextTreatment                = DwgTextTreatment,
        DwgMergedViews                  = DwgMergedViews,
        DwgSharedCoords                 = DwgSharedCoords,
        DwgExportingAreas               = DwgExportingAreas,
        DwgHideScopeBoxes               = DwgHideScopeBoxes,
        DwgHideReferencePlanes          = DwgHideReferencePlanes,
        DwgHideUnreferencedViewTags     = DwgHideUnreferencedViewTags,
    };
}
