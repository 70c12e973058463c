/*
 * Supplies the workflow command's tooltip, long description and button label, which breaks across
 * two lines.
 */
namespace Command_QaV_workflow
{
    public static class Tooltips
    {
        public static string Tooltip_QaV_workflow()
        {
            // The interpolated strings have no placeholders, so each method returns fixed text.
            return $"QA / Verification workflow\n";
        }

        public static string LongDescription_QaV_workflow()
        {
            return $"Runs quality assurance and verification steps over the active document";
        }
        public static string Text_QaV_workflow()
        {
            return $"QA / V\nWorkflow";
        }
    }
}
