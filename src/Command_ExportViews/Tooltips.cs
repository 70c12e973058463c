/*
 * Static texts for the command's ribbon button: a two-line label, a short tooltip and a long
 * description of exporting views to PDF or DWG.
 */
namespace Command_ExportViews
{
    public static class Tooltips
    {
        /// <summary>
        /// The newline splits the button label across two lines.
        /// </summary>
        public static string Text_ExportViews() => "Export\nViews";
        public static string Tooltip_ExportViews() =>
            "Export plain views (plans, sections, 3Ds, drafting) to PDF / DWG with the same drawing-list flow as the Sheets command.\n";

        public static string LongDescription_ExportViews() =>
            "Mirror of Export Sheets, but for views not placed on a sheet. Pick a paper size + orientation, the view exports at its native scale centered on the page. DWG retains every knob from the Sheets dialog: shared/internal coordinates, ACIS/Polymesh solids, ACAD version, layer mapping, etc. Drawing lists are persisted on the model as YesNo shared parameters bound to OST_Views, just like sheets — switch lists from the dropdown and the row checkboxes update list membership in real time.";
    }
}
