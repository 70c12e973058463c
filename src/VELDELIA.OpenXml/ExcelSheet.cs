/*
 * A named sheet of rows with optional print settings. AddRow either appends a given row and
 * returns the sheet for chaining, or creates, appends and returns a new empty row to fill.
 */
using System.Collections.Generic;

namespace VELDELIA.OpenXml
{
    public class ExcelSheet
    {
        public string SheetName { get; set; } = "Sheet1";

        public List<ExcelRow> Rows { get; } = new List<ExcelRow>();

        public ExcelPageSetup PageSetup { get; set; }

        public ExcelSheet AddRow(ExcelRow row)
        {
            Rows.Add(row);
            return this;
        }

        public ExcelRow AddRow()
        {
            ExcelRow row = new ExcelRow();
            Rows.Add(row);
            return row;
        }
    }
}
