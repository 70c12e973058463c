using System.Windows.Controls;

namespace FABAstyles
{
    public class VELDELIAPromptTextBox : TextBox
    {
        /// <summary>
        /// True once the box holds more than blanks.
        /// </summary>
        public bool IsValid => !string.IsNullOrWhiteSpace(Text);
    }
}
