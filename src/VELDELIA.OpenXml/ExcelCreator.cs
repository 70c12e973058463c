/*
 * Writes an ExcelSheet model to a new .xlsx file with a single sheet, using the Open XML SDK.
 * Create goes through the sheet's rows and cells in order and turns each cell into a spreadsheet
 * cell through BuildCell. It then adds column widths from ComputeColumns. It adds an auto filter
 * sized with EffectiveColumnCount and ColumnLetter, and print settings from ApplyPageSetup, when
 * these are asked for. ExcelStyles sets up the styles before any cell refers to them by index. The
 * document is saved and closed before the file is opened in its default program, if that is
 * requested.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Globalization;
using System.IO;
using DocAutoFilter = DocumentFormat.OpenXml.Spreadsheet.AutoFilter;
using DocRow = DocumentFormat.OpenXml.Spreadsheet.Row;

namespace VELDELIA.OpenXml
{
    public static class ExcelCreator
    {
        /// <summary>
        /// Widths are in Excel character units: each column gets its longest line length times the
        /// multiplier plus the padding, kept between the minimum and the maximum.
        /// </summary>
        private const double MinColumnWidth = 6;
        private const double MaxColumnWidth = 50;
        private const double CharWidthMultiplier = 1.15;
        private const double WidthPadding = 1.5;

        public static void Create(string folderPath, string fileName, ExcelSheet sheet, bool makeFilterable = false, bool openAfterCreate = false)
        {
            Directory.CreateDirectory(folderPath);

            // The extension check is case-sensitive, so both "Report" and "Report.XLSX" get
            // ".xlsx" appended.
            string filePath = Path.Combine(folderPath, fileName.EndsWith(".xlsx") ? fileName : fileName + ".xlsx");

            using (SpreadsheetDocument document = SpreadsheetDocument.Create(filePath, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart workbookPart = document.AddWorkbookPart();

                workbookPart.Workbook = new Workbook();

                ExcelStyles.CreateStyles(document);

                WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                Worksheet worksheet = new Worksheet();

                SheetData sheetData = new SheetData();
                uint rowIndex = 1;
                foreach (ExcelRow rowModel in sheet.Rows)
                {
                    DocRow row = new DocRow() { RowIndex = rowIndex };
                    foreach (ExcelCell cellModel in rowModel.Cells)
                    {
                        row.AppendChild(BuildCell(cellModel.Value, cellModel.Format));
                    }
                    sheetData.AppendChild(row);
                    rowIndex++;
                }

                worksheet.Append(sheetData);

                // Inserted at position 0 because the schema puts cols before sheetData, and Excel
                // rejects a worksheet whose child elements are out of order.
                Columns columns = ComputeColumns(sheet);
                if (columns != null)
                    worksheet.InsertAt(columns, 0);

                // The filter runs from row 2 to the last row, so the second model row is treated
                // as the header and at least two rows are needed. With 10 rows and a second row of
                // four cells whose last one is empty, the range is A2:C10.
                if (makeFilterable && sheet.Rows.Count >= 2)
                {
                    string lastColumnLetter = ColumnLetter(EffectiveColumnCount(sheet.Rows[1]));
                    worksheet.Append(new DocAutoFilter { Reference = $"A2:{lastColumnLetter}{sheet.Rows.Count}" });
                }

                // Applied after sheetData and the filter so that pageMargins and pageSetup come
                // last, as the schema's order requires.
                if (sheet.PageSetup != null)
                    ApplyPageSetup(worksheet, sheet.PageSetup);

                worksheetPart.Worksheet = worksheet;

                // The workbook gets one sheet with SheetId 1, linked to the worksheet part by its
                // relationship id.
                Sheets sheets = workbookPart.Workbook.AppendChild(new Sheets());
                Sheet xlSheet = new Sheet()
                {
                    Id = workbookPart.GetIdOfPart(worksheetPart),
                    SheetId = 1,
                    Name = sheet.SheetName
                };
                sheets.AppendChild(xlSheet);
                workbookPart.Workbook.Save();
            }

            // Opening the file in its default program is best effort, as revealing a folder is.
            if (openAfterCreate) try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filePath) { UseShellExecute = true }); } catch { }
        }

        private static Cell BuildCell(string value, ExcelCellFormats format)
        {
            // The format's numeric value becomes the style index into the workbook's cell formats,
            // so the enum has to line up with the styles that ExcelStyles created.
            Cell cell = new Cell { StyleIndex = (uint)format };
            // A number only when the text reads back unchanged from it, so "001", "1.10" and "12,50"
            // stay text.
            if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out double num)
                && num.ToString(CultureInfo.InvariantCulture) == value)
            {
                cell.CellValue = new CellValue(num.ToString(CultureInfo.InvariantCulture));
                cell.DataType = CellValues.Number;
            }
            else
            {
                // A null value fails the number parse and is written as empty text.
                cell.CellValue = new CellValue(value ?? string.Empty);
                cell.DataType = CellValues.String;
            }
            return cell;
        }

        private static void ApplyPageSetup(Worksheet worksheet, ExcelPageSetup setup)
        {
            // FitToPage in the sheet properties switches Excel to scaling. It is inserted at
            // position 0 because sheetPr must be the worksheet's first child, ahead of the cols
            // inserted earlier.
            if (setup.FitToPageWidth)
            {
                SheetProperties sheetProperties = new SheetProperties
                {
                    PageSetupProperties = new PageSetupProperties { FitToPage = true }
                };
                worksheet.InsertAt(sheetProperties, 0);
            }

            worksheet.Append(new PageMargins
            {
                Left = 0.7,
                Right = 0.7,
                Top = 0.75,
                Bottom = 0.75,
                Header = 0.3,
                Footer = 0.3
            });

            PageSetup pageSetup = new PageSetup
            {
                PaperSize = (uint)setup.PaperSize,
                Orientation = setup.Orientation == ExcelPageOrientation.Landscape
                    ? OrientationValues.Landscape
                    : OrientationValues.Portrait
            };

            if (setup.FitToPageWidth)
            {
                // One page wide and, with a height of 0, as many pages tall as the rows need.
                pageSetup.FitToWidth = 1;
                pageSetup.FitToHeight = 0;
            }

            worksheet.Append(pageSetup);
        }

        private static Columns ComputeColumns(ExcelSheet sheet)
        {
            if (sheet.Rows.Count == 0)
                return null;

            int columnCount = 0;
            foreach (ExcelRow row in sheet.Rows)
            {
                if (row.Cells.Count > columnCount)
                    columnCount = row.Cells.Count;
            }

            if (columnCount == 0)
                return null;

            int[] maxChars = new int[columnCount];
            foreach (ExcelRow row in sheet.Rows)
            {
                for (int col = 0; col < row.Cells.Count; col++)
                {
                    string text = row.Cells[col].Value ?? string.Empty;
                    int longest = 0;
                    // Text with several lines is measured by its longest line, not by its total
                    // length.
                    foreach (string line in text.Split('\n'))
                    {
                        if (line.Length > longest)
                            longest = line.Length;
                    }

                    if (longest > maxChars[col])
                        maxChars[col] = longest;
                }
            }

            Columns columns = new Columns();
            for (int col = 0; col < columnCount; col++)
            {
                // For example, 10 characters give 13.0. Three characters give 4.95, which is
                // raised to 6. Fifty characters give 59, which is cut to 50.
                double width = maxChars[col] * CharWidthMultiplier + WidthPadding;
                if (width < MinColumnWidth)
                    width = MinColumnWidth;
                if (width > MaxColumnWidth)
                    width = MaxColumnWidth;

                columns.Append(new Column
                {
                    Min = (uint)(col + 1),
                    Max = (uint)(col + 1),
                    Width = width,
                    CustomWidth = true,
                    BestFit = true
                });
            }
            return columns;
        }

        private static int EffectiveColumnCount(ExcelRow row)
        {
            int count = row.Cells.Count;
            // Null or empty trailing cells are left out of the count, but at least 1 is returned,
            // so an empty row still yields column A.
            while (count > 0 && string.IsNullOrEmpty(row.Cells[count - 1].Value))
                count--;
            return Math.Max(count, 1);
        }

        /// <summary>
        /// Turns a 1-based column number into letters in bijective base 26. 26 gives Z. For 28, the
        /// remainder is 1 ('B'), then (28-1)/26 = 1 gives 'A', so the result is AB. Zero or less
        /// gives an empty string.
        /// </summary>
        private static string ColumnLetter(int columnIndex)
        {
            string letters = string.Empty;
            while (columnIndex > 0)
            {
                int remainder = (columnIndex - 1) % 26;
                letters = (char)('A' + remainder) + letters;
                columnIndex = (columnIndex - remainder) / 26;
            }
            return letters;
        }
    }
}
