/*
 * Builds the workbook stylesheet that cell formats point into. Fonts, fills, borders, cell style
 * formats and cell formats are each appended in a fixed order, so an entry's position is its id.
 * LeftAligned then ties a font, border and fill together by those ids, so each list must be built
 * before the cell formats refer to it, and any insertion shifts the ids after it. Each list gets
 * its Count from its child count once filled, and the stylesheet is saved last. The border and
 * fill helpers only build elements, and CreateStyles is the only public entry.
 */
namespace VELDELIA.OpenXml
{
    using Color = System.Drawing.Color;

    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Spreadsheet;

    /// <summary>
    /// Holds no fields, so every call to CreateStyles builds a fresh stylesheet and nothing is
    /// shared between documents.
    /// </summary>
    internal static class ExcelStyles
    {
        /// <summary>
        /// Formats a colour as an eight-digit ARGB hex string with the alpha fixed at FF and each
        /// channel as two uppercase hex digits; for example 255,147,147 gives "FFFF9393". The
        /// colour's own alpha is ignored.
        /// </summary>
        private static string HexConverter(Color c)
        {
            return "FF" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }

        /// <summary>
        /// Left edge of a border in the given line style, with a colour child marked automatic
        /// rather than given an RGB value. The right, top and bottom helpers below follow the same
        /// pattern.
        /// </summary>
        private static LeftBorder LeftBorder(BorderStyleValues style)
        {
            return new LeftBorder(new OpenXmlElement[]
                {
                    new DocumentFormat.OpenXml.Spreadsheet.Color
                        {
                            Auto = true
                        }
                })
                       {
                           Style = style
                       };
        }

        /// <summary>
        /// Right edge, built the same way as LeftBorder.
        /// </summary>
        private static RightBorder RightBorder(BorderStyleValues style)
        {
            return new RightBorder(new OpenXmlElement[]
                {
                    new DocumentFormat.OpenXml.Spreadsheet.Color
                        {
                            Auto = true
                        }
                })
                       {
                           Style = style
                       };
        }

        /// <summary>
        /// Top edge, built the same way as LeftBorder.
        /// </summary>
        private static TopBorder TopBorder(BorderStyleValues style)
        {
            return new TopBorder(new OpenXmlElement[]
                {
                    new DocumentFormat.OpenXml.Spreadsheet.Color
                        {
                            Auto = true
                        }
                })
                       {
                           Style = style
                       };
        }

        /// <summary>
        /// Bottom edge, built the same way as LeftBorder.
        /// </summary>
        private static BottomBorder BottomBorder(BorderStyleValues style)
        {
            return new BottomBorder(new OpenXmlElement[]
                {
                    new DocumentFormat.OpenXml.Spreadsheet.Color
                        {
                            Auto = true
                        }
                })
                       {
                           Style = style
                       };
        }

        /// <summary>
        /// Needs document.WorkbookPart to be non-null, or the AddNewPart call throws a
        /// NullReferenceException. Each call adds a new styles part rather than reusing one, then
        /// fills and saves it. The ids passed to LeftAligned below depend on the exact append order
        /// of each list in this method.
        /// </summary>
        public static void CreateStyles(SpreadsheetDocument document)
        {
            // Only R, G and B reach the file, each written behind an FF alpha; for example
            // lightGrey 237,237,237 becomes "FFEDEDED".
            var lightGrey = Color.FromArgb(237, 237, 237);
            var midGrey = Color.FromArgb(215, 215, 215);
            var grey = Color.FromArgb(192, 192, 192);
            var lightGreen = Color.FromArgb(242, 248, 238);
            var midGreen = Color.FromArgb(208, 229, 193);
            var red = Color.FromArgb(255, 147, 147);

            var stylePart = document.WorkbookPart.AddNewPart<WorkbookStylesPart>();
            var stylesheet = stylePart.Stylesheet = new Stylesheet();

            stylesheet.Fonts = new Fonts();
            // The first font is left empty, so the named fonts start at id 1. LeftAligned is
            // passed 1 for normal, 2 for bold, 3 for the 18-point header and 4 for red bold.
            stylesheet.Fonts.AppendChild(new Font());

            // Index 1: Normal Text
            stylesheet.Fonts.AppendChild(
                new Font
                    {
                        FontName = new FontName
                                       {
                                           Val = "Calibri"
                                       },
                        FontSize = new FontSize
                                       {
                                           Val = 12
                                       },
                        Bold = new Bold
                                   {
                                       Val = false
                                   }
                    });

            // Index 2: Normal Text, Bold
            stylesheet.Fonts.AppendChild(
                new Font
                    {
                        FontName = new FontName
                                       {
                                           Val = "Calibri"
                                       },
                        FontSize = new FontSize
                                       {
                                           Val = 12
                                       },
                        Bold = new Bold
                                   {
                                       Val = true
                                   }
                    });

            // Index 3: Header
            stylesheet.Fonts.AppendChild(
                new Font
                    {
                        FontName = new FontName
                                       {
                                           Val = "Calibri"
                                       },
                        FontSize = new FontSize
                                       {
                                           Val = 18
                                       },
                        Bold = new Bold
                                   {
                                       Val = true
                                   }
                    });

            // Index 4: Red Font, Bold
            Font redFont = new Font
                               {
                                   FontName = new FontName
                                                  {
                                                      Val = "Calibri"
                                                  },
                                   FontSize = new FontSize
                                                  {
                                                      Val = 12
                                                  },
                                   Bold = new Bold
                                              {
                                                  Val = true
                                              }
                               };
            // The red font repeats the bold 12-point definition and adds an RGB colour built the
            // same way as HexConverter, giving "FFFF9393" from 255,147,147.
            DocumentFormat.OpenXml.Spreadsheet.Color redColor = new DocumentFormat.OpenXml.Spreadsheet.Color();
            redColor.Rgb = HexBinaryValue.FromString("FF" + red.R.ToString("X2") + red.G.ToString("X2") + red.B.ToString("X2"));
            redFont.Color = redColor;
            stylesheet.Fonts.AppendChild(redFont);

            // Set after all the appends so it equals the number of fonts, here 5. A font appended
            // after this line would not be counted.
            stylesheet.Fonts.Count = (uint)stylesheet.Fonts.ChildElements.Count;

            // Fill ids 0 and 1 hold the None and Gray125 patterns, so the solid fills begin at id
            // 2. The fillId arguments 2 to 6 in the cell formats below depend on this order.
            stylesheet.Fills = new Fills();

            // Index 0: Nothing
            stylesheet.Fills.AppendChild(new Fill(new PatternFill(new OpenXmlElement[0])
                                                      {
                                                          PatternType =
                                                              PatternValues
                                                              .None
                                                      }));

            // Index 1: Gray
            stylesheet.Fills.AppendChild(new Fill(new PatternFill(new OpenXmlElement[0])
                                                      {
                                                          PatternType =
                                                              PatternValues
                                                              .Gray125
                                                      }));

            // Index 2: Ligth Grey
            stylesheet.Fills.AppendChild(SolidFill(lightGrey));

            // Index 3: Mid Grey
            stylesheet.Fills.AppendChild(SolidFill(midGrey));

            // Index 4: Grey
            stylesheet.Fills.AppendChild(SolidFill(grey));

            // Index 5: Light Green
            stylesheet.Fills.AppendChild(SolidFill(lightGreen));

            // Index 6: Mid Green
            stylesheet.Fills.AppendChild(SolidFill(midGreen));

            // Seven fills, ids 0 to 6.
            stylesheet.Fills.Count = (uint)stylesheet.Fills.ChildElements.Count;

            // Nineteen borders: ids 1 to 9 use thin lines and ids 10 to 18 use medium lines in the
            // same edge pattern. The cell formats below use only ids 0, 9 and 18.
            stylesheet.Borders = new Borders();

            // Index 0 - Nothing
            stylesheet.Borders.AppendChild(new Border());

            // Index 1 - Left Line
            stylesheet.Borders.AppendChild(new Border(LeftBorder(BorderStyleValues.Thin)));

            // Index 2 - Top Line
            stylesheet.Borders.AppendChild(new Border(TopBorder(BorderStyleValues.Thin)));

            // Index 3 - Right Line
            stylesheet.Borders.AppendChild(new Border(RightBorder(BorderStyleValues.Thin)));

            // Index 4 - Bottom Line
            stylesheet.Borders.AppendChild(new Border(BottomBorder(BorderStyleValues.Thin)));

            // Index 5 - Top/Right Line
            stylesheet.Borders.AppendChild(new Border(RightBorder(BorderStyleValues.Thin), TopBorder(BorderStyleValues.Thin)));

            // Index 6 - Bottom/Right Line
            stylesheet.Borders.AppendChild(new Border(RightBorder(BorderStyleValues.Thin), BottomBorder(BorderStyleValues.Thin)));

            // Index 7 - Left/Top Line
            stylesheet.Borders.AppendChild(new Border(LeftBorder(BorderStyleValues.Thin), TopBorder(BorderStyleValues.Thin)));

            // Index 8 - Left/Bottom Line
            stylesheet.Borders.AppendChild(new Border(LeftBorder(BorderStyleValues.Thin), BottomBorder(BorderStyleValues.Thin)));

            // Index 9 - Full Drawn
            stylesheet.Borders.AppendChild(
                new Border(
                    LeftBorder(BorderStyleValues.Thin),
                    RightBorder(BorderStyleValues.Thin),
                    TopBorder(BorderStyleValues.Thin),
                    BottomBorder(BorderStyleValues.Thin)));

            // Index 10 - Left Thick Line
            stylesheet.Borders.AppendChild(new Border(LeftBorder(BorderStyleValues.Medium)));

            // Index 11 - Top Thick Line
            stylesheet.Borders.AppendChild(new Border(TopBorder(BorderStyleValues.Medium)));

            // Index 12 - Right Thick Line
            stylesheet.Borders.AppendChild(new Border(RightBorder(BorderStyleValues.Medium)));

            // Index 13 - Bottom Thick Line
            stylesheet.Borders.AppendChild(new Border(BottomBorder(BorderStyleValues.Medium)));

            // Index 14 - Top/Right Thick Line
            stylesheet.Borders.AppendChild(new Border(RightBorder(BorderStyleValues.Medium), TopBorder(BorderStyleValues.Medium)));

            // Index 15 - Bottom/Right Thick Line
            stylesheet.Borders.AppendChild(new Border(RightBorder(BorderStyleValues.Medium), BottomBorder(BorderStyleValues.Medium)));

            // Index 16 - Left/Top Thick Line
            stylesheet.Borders.AppendChild(new Border(LeftBorder(BorderStyleValues.Medium), TopBorder(BorderStyleValues.Medium)));

            // Index 17 - Left/Bottom Thick Line
            stylesheet.Borders.AppendChild(new Border(LeftBorder(BorderStyleValues.Medium), BottomBorder(BorderStyleValues.Medium)));

            // Index 18 - Full Drawn Thick
            stylesheet.Borders.AppendChild(
                new Border(
                    LeftBorder(BorderStyleValues.Medium),
                    RightBorder(BorderStyleValues.Medium),
                    TopBorder(BorderStyleValues.Medium),
                    BottomBorder(BorderStyleValues.Medium)));

            // Nineteen borders, ids 0 to 18.
            stylesheet.Borders.Count = (uint)stylesheet.Borders.ChildElements.Count;

            // Both cell style formats are empty. LeftAligned sets FormatId 1, which points at the
            // second one, so both entries must stay.
            CellStyleFormats cellStyleFormats = stylesheet.CellStyleFormats = new CellStyleFormats();

            cellStyleFormats.AppendChild(new CellFormat(new OpenXmlElement[0]));
            cellStyleFormats.AppendChild(new CellFormat());
            cellStyleFormats.Count = (uint)cellStyleFormats.ChildElements.Count;

            // Twelve cell formats at ids 0 to 11, each id equal to the ExcelCellFormats value of
            // the same name; for example, 9 is LightGreen_BorderAll_Bold and also StatusNew. Id 0
            // sets no ids and no alignment. Id 2 uses thin border 9, while ids 4 and 6 to 10 use
            // medium border 18.
            var cellFormats = stylesheet.CellFormats = new CellFormats();

            // Index 0: Default
            cellFormats.AppendChild(new CellFormat());

            // Index 1: Normal
            cellFormats.AppendChild(LeftAligned(1, 0, 0));

            // Index 2: Bordered
            cellFormats.AppendChild(LeftAligned(1, 9, 0));

            // Index 3: Normal Bold
            cellFormats.AppendChild(LeftAligned(2, 0, 0));

            // Index 4: Normal Bold, Bordered
            cellFormats.AppendChild(LeftAligned(2, 18, 0));

            // Index 5: Header, Bold
            cellFormats.AppendChild(LeftAligned(3, 0, 0));

            // Index 6: Light Grey, Bold, Bordered
            cellFormats.AppendChild(LeftAligned(2, 18, 2));

            // Index 7: Mid Grey, Bold, Bordered
            cellFormats.AppendChild(LeftAligned(2, 18, 3));

            // Index 8: Grey, Bold, Bordered
            cellFormats.AppendChild(LeftAligned(2, 18, 4));

            // Index 9: Light Green, Bold, Bordered
            cellFormats.AppendChild(LeftAligned(2, 18, 5));

            // Index 10: Mid Green, Bold, Bordered
            cellFormats.AppendChild(LeftAligned(2, 18, 6));

            // Index 11: Red, Bold
            cellFormats.AppendChild(LeftAligned(4, 0, 0));

            // Twelve cell formats.
            cellFormats.Count = (uint)cellFormats.ChildElements.Count;

            // Writes the built stylesheet into the styles part added at the start of this method.
            stylesheet.Save();
        }

        /// <summary>
        /// Builds a solid pattern fill whose foreground carries the colour as FF-prefixed hex; for
        /// example midGreen 208,229,193 gives "FFD0E5C1". The background is set to indexed colour
        /// 64 with no RGB.
        /// </summary>
        private static Fill SolidFill(Color color)
        {
            return new Fill(
                new PatternFill
                    {
                        PatternType = PatternValues.Solid,
                        ForegroundColor = new ForegroundColor
                                              {
                                                  Rgb = HexBinaryValue.FromString("FF" + color.R.ToString("X2")
                                                                                  + color.G.ToString("X2")
                                                                                  + color.B.ToString("X2"))
                                              },
                        BackgroundColor = new BackgroundColor { Indexed = 64 }
                    });
        }

        /// <summary>
        /// Builds a cell format from ids into the font, border and fill lists; for example (2, 18,
        /// 5) gives bold 12-point Calibri, medium lines on all four edges and the light green solid
        /// fill. FormatId 1 links it to the second cell style format. ApplyFill is set to true,
        /// while the font and border ids are set without matching apply flags.
        /// </summary>
        private static CellFormat LeftAligned(uint fontId, uint borderId, uint fillId)
        {
            CellFormat cellFormat = new CellFormat
                                        {
                                            FormatId = 1,
                                            FontId = fontId,
                                            BorderId = borderId,
                                            FillId = fillId,
                                            ApplyFill = true
                                        };

            // Every format built here is left-aligned horizontally, and vertical alignment is not
            // set.
            cellFormat.AppendChild(new Alignment { Horizontal = HorizontalAlignmentValues.Left });
            return cellFormat;
        }
    }
}
