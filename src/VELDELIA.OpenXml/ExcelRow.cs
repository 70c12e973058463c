/*
 * An ordered list of cells for one row, written in list order. AddCell returns the row itself so
 * that calls can be chained.
 */
using System.Collections.Generic;
using VELDELIA.OpenXml;

namespace VELDELIA.OpenXml
{
    public class ExcelRow
    {
        public List<ExcelCell> Cells { get; } = new List<ExcelCell>();

        public ExcelCellFormats? RowFormat { get; set; }

        public ExcelRow AddCell(string value, ExcelCellFormats format = ExcelCellFormats.Normal)
        {
            Cells.Add(new ExcelCell(value, format));
            return this;
        }
    }
}
