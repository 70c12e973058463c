/*
 * Supplies the Sheets command's user-facing strings: a one-line tooltip ending in a newline, a
 * longer description of the filter, tick and export flow, and the label text.
 */
namespace Command_Sheets;

public static class Tooltips
{
    public static string Tooltip_Sheets() =>
        "Manage drawing lists and export sheets to PDF / DWG / drawing-list xlsx.\n";
    public static string LongDescription_Sheets() =>
        "Filter the document's sheets by a YesNo \"drawing list\" parameter, tick the rows you want to include, then export. PDF and DWG options (naming template, color, raster quality, AutoCAD version, ...) live behind the Options button. Optional drawing-list publish flow stamps a revision letter + date on the list afterwards.";
    public static string Text_Sheets() => "Sheets";
}
