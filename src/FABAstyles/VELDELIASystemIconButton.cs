using System.Windows;

namespace FABAstyles
{
    public class VELDELIASystemIconButton : VELDELIAButton
    {
        /// <summary>
        /// Without this override, the control would use the VELDELIAButton style inherited from its
        /// base.
        /// </summary>
        static VELDELIASystemIconButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VELDELIASystemIconButton), new FrameworkPropertyMetadata(typeof(VELDELIASystemIconButton)));
        }
    }
}
