/*
 * Print settings for a sheet. Paper size defaults to A4, and fitting to page width is off unless
 * it is set.
 */
using VELDELIA.OpenXml;

namespace VELDELIA.OpenXml
{
    public class ExcelPageSetup
    {
        public ExcelPageOrientation Orientation { get; set; }
        public ExcelPaperSize PaperSize { get; set; } = ExcelPaperSize.A4;
        public bool FitToPageWidth { get; set; }
    }
}
