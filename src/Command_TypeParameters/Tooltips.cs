/*
 * Fixed caption, short tooltip and long description strings for the command's ribbon button; the
 * caption has a newline between its two words.
 */
namespace Command_TypeParameters
{
    public static class Tooltips
    {
        public static string Text_TypeParameters()
            => "Type\nParameters";

        public static string Tooltip_TypeParameters()
            => "Edit type parameters per category without opening Revit's Type Properties dialog.\n";

        public static string LongDescription_TypeParameters()
            => "Tabbed editor that exposes type parameters for Walls, Windows, Doors, Floors, Roofs, Beams and more, plus a Selection tab driven by the current Revit selection. Edits commit instantly via a debounced ExternalEvent transaction. Length values respect the user's display-unit preference from Settings.";
    }
}
