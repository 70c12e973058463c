/*
 * Holds one cell's text and the format that picks its style when the sheet is written.
 */
using VELDELIA.OpenXml;

namespace VELDELIA.OpenXml
{
    public class ExcelCell
    {
        public string Value { get; set; }

        public ExcelCellFormats Format { get; set; }

        public ExcelCell(string value, ExcelCellFormats format = ExcelCellFormats.Normal)
        {
            Value = value;
            Format = format;
        }
    }
}
