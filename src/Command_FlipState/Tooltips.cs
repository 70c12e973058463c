/*
 * Fixed text for the flip-state command: a short tooltip, a longer description of the
 * type-to-instance parameter write, and a short label.
 */
namespace Command_FlipState
{
    public static class Tooltips
    {
        public static string Tooltip_FlipState()
            => "Writes flip state (hinge side / mirrored) from family type to instance parameter\n";

        public static string LongDescription_FlipState()
            => "For Doors, Windows, Generic Models and Casework: reads a type parameter describing " +
               "the family's original hinge side or mirror state, then writes the resolved instance " +
               "parameter value taking mirroring into account.";

        /// <summary>
        /// The newline splits the label into two lines, "Flip" over "State".
        /// </summary>
        public static string Text_FlipState()
            => "Flip\nState";
    }
}
