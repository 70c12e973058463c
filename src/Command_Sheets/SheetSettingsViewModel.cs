/*
 * Holds every export option the Sheets command offers, each as a change-notifying property over a
 * private field with a preset default. ToExportOptions copies the naming, format, PDF and DWG
 * values into a new SheetExportOptions. OutputFolder, the drawing-list paper size and orientation,
 * RunSheetMaintenance, PreliminaryPrint, PublishRevision and OnlyNewOrAltered are left out of it
 * and must be read from this object directly.
 */
using TaskManagement;
using VELDELIA.Infrastructure;
using VELDELIA.MVVM;
using VELDELIA.RevitServices;
using VELDELIA.Settings;

namespace Command_Sheets;

public class SheetSettingsViewModel : TaskBoundCommandedViewModel, IRegisterAsViewModel
{
    /// <summary>
    /// Defaults for the general options. The PDF, DWG and drawing-list layout defaults sit in the
    /// field blocks further down, after OnlyNewOrAltered.
    /// </summary>
    private string _outputFolder          = @"C:\VELDELIA\Exports";
    private bool   _exportAsDwg           = false;
    /// <summary>
    /// Template tokens such as {Number} are stored exactly as typed; nothing in this class expands
    /// or checks them.
    /// </summary>
    private string _namingTemplate        = "{Number} - {Name}";
    private string _combinedPdfFilename   = "{Project} {Today}";
    private bool   _exportAsPdf           = true;
    private bool   _exportAsDrawingList    = false;
    private bool   _runSheetMaintenance   = false;

    /// <summary>
    /// Not copied by ToExportOptions, so code holding only the SheetExportOptions does not receive
    /// this folder.
    /// </summary>
    [VELDELIASetting(SettingScope.User)]
    public string OutputFolder
    {
        get => _outputFolder;
        set => SetProperty(ref _outputFolder, value);
    }

    /// <summary>
    /// The three format switches are independent. Any combination, including all three off, can be
    /// set, and nothing here rejects it.
    /// </summary>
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
    /// Drawing-list and DWG export both default off, so PDF is the only format on for a new
    /// instance.
    /// </summary>
    [VELDELIASetting(SettingScope.User)]
    public bool ExportAsDrawingList
    {
        get => _exportAsDrawingList;
        set => SetProperty(ref _exportAsDrawingList, value);
    }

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
    public bool PdfCombine
    {
        get => _pdfCombine;
        set => SetProperty(ref _pdfCombine, value);
    }

    /// <summary>
    /// PDF choices are plain strings passed to SheetExportOptions unchanged. A value outside what
    /// the reader of those options accepts is not caught here.
    /// </summary>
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
    /// As with the PDF strings, the DWG choices are free text here, with their defaults set in the
    /// lower field block.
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

    [VELDELIASetting(SettingScope.User)]
    public bool DwgHideUnreferencedViewTags
    {
        get => _dwgHideUnreferencedViewTags;
        set => SetProperty(ref _dwgHideUnreferencedViewTags, value);
    }

    /// <summary>
    /// Paper size and orientation carry the user-scope attribute but are not part of
    /// ToExportOptions.
    /// </summary>
    [VELDELIASetting(SettingScope.User)]
    public string DrawingListPaperSize
    {
        get => _drawingListPaperSize;
        set => SetProperty(ref _drawingListPaperSize, value);
    }

    [VELDELIASetting(SettingScope.User)]
    public string DrawingListOrientation
    {
        get => _drawingListOrientation;
        set => SetProperty(ref _drawingListOrientation, value);
    }

    /// <summary>
    /// Also outside ToExportOptions, as is PreliminaryPrint below.
    /// </summary>
    [VELDELIASetting(SettingScope.User)]
    public bool RunSheetMaintenance
    {
        get => _runSheetMaintenance;
        set => SetProperty(ref _runSheetMaintenance, value);
    }

    /// <summary>
    /// Initialised next to its property rather than in the lower field block. Position has no
    /// effect, since every field initialiser runs before the constructor body.
    /// </summary>
    private bool _preliminaryPrint = false;

    [VELDELIASetting(SettingScope.User)]
    public bool PreliminaryPrint
    {
        get => _preliminaryPrint;
        set => SetProperty(ref _preliminaryPrint, value);
    }

    private bool _publishRevision = false;
    /// <summary>
    /// Unlike the options around it, PublishRevision and OnlyNewOrAltered carry no VELDELIASetting
    /// attribute. They start false on every new instance.
    /// </summary>
    public bool PublishRevision
    {
        get => _publishRevision;
        set => SetProperty(ref _publishRevision, value);
    }

    /// <summary>
    /// Like PublishRevision, not included in ToExportOptions.
    /// </summary>
    private bool _onlyNewOrAltered = false;
    public bool OnlyNewOrAltered
    {
        get => _onlyNewOrAltered;
        set => SetProperty(ref _onlyNewOrAltered, value);
    }

    /// <summary>
    /// Backing fields for the PDF options, declared after their properties. This works because
    /// initialisers run when the object is created, before any property can be read.
    /// </summary>
    private bool   _pdfCombine            = false;
    private string _pdfQuality            = "DPI2400";
    private string _pdfColorDepth         = "Color";
    private string _pdfRasterQuality      = "High";
    private bool   _pdfAlwaysUseRaster    = false;
    /// <summary>
    /// Crop boundaries, scope boxes and reference planes are hidden by default; the remaining PDF
    /// hide and replace flags start off.
    /// </summary>
    private bool   _pdfHideCropBoundaries = true;
    private bool   _pdfHideScopeBoxes     = true;
    private bool   _pdfHideReferencePlanes = true;
    private bool   _pdfHideUnreferencedViewTags = false;
    private bool   _pdfReplaceHalftoneWithThinLines = false;
    private bool   _pdfMaskCoincidentLines = false;
    private bool   _pdfViewLinksInBlue    = false;

    /// <summary>
    /// DWG and drawing-list layout defaults. The text values are not interpreted here; they are
    /// only stored and copied.
    /// </summary>
    private string _dwgFileVersion        = "R2010";
    private string _dwgColors             = "IndexColors";
    private string _dwgExportOfSolids     = "ACIS";
    private string _dwgTextTreatment      = "Exact";
    /// <summary>
    /// Merged views and the hiding of scope boxes and reference planes default on. Shared
    /// coordinates, areas and view-tag hiding default off.
    /// </summary>
    private bool   _dwgMergedViews        = true;
    private bool   _dwgSharedCoords       = false;
    private bool   _dwgExportingAreas     = false;
    private bool   _dwgHideScopeBoxes     = true;
    private bool   _dwgHideReferencePlanes = true;
    private bool   _dwgHideUnreferencedViewTags = false;
    private string _drawingListPaperSize     = "A4";
    private string _drawingListOrientation   = "Landscape";

    /// <summary>
    /// Adds nothing beyond the base class, so every option starts at its field default.
    /// </summary>
    public SheetSettingsViewModel(ITaskManager taskManager, ICommandFactoryFactory commandFactoryFactory)
        : base(taskManager, commandFactoryFactory) { }

    /// <summary>
    /// Builds a fresh SheetExportOptions on each call from the current property values, so later
    /// edits here do not change an options object already returned.
    /// </summary>
    public SheetExportOptions ToExportOptions() => new()
    {
        NamingTemplate                = NamingTemplate,
        CombinedPdfFilename           = CombinedPdfFilename,
        ExportAsPdf                   = ExportAsPdf,
        ExportAsDwg                   = ExportAsDwg,
        ExportAsDrawingList           = ExportAsDrawingList,
        PdfCombine                    = PdfCombine,
        PdfQuality                    = PdfQuality,
        PdfColorDepth                 = PdfColorDepth,
        PdfRasterQuality              = PdfRasterQuality,
        PdfAlwaysUseRaster            = PdfAlwaysUseRaster,
        PdfHideCropBoundaries         = PdfHideCropBoundaries,
        PdfHideScopeBoxes             = PdfHideScopeBoxes,
        PdfHideReferencePlanes        = PdfHideReferencePlanes,
        PdfHideUnreferencedViewTags   = PdfHideUnreferencedViewTags,
        PdfReplaceHalftoneWithThinLines = PdfReplaceHalftoneWithThinLines,
        PdfMaskCoincidentLines        = PdfMaskCoincidentLines,
        PdfViewLinksInBlue            = PdfViewLinksInBlue,
        DwgFileVersion                = DwgFileVersion,
        DwgColors                     = DwgColors,
        DwgExportOfSolids             = DwgExportOfSolids,
        DwgTextTreatment              = DwgTextTreatment,
        DwgMergedViews                = DwgMergedViews,
        DwgSharedCoords               = DwgSharedCoords,
        DwgExportingAreas             = DwgExportingAreas,
        DwgHideScopeBoxes             = DwgHideScopeBoxes,
        DwgHideReferencePlanes        = DwgHideReferencePlanes,
        DwgHideUnreferencedViewTags   = DwgHideUnreferencedViewTags,
    };
}
