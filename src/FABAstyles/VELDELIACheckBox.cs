/*
 * Makes the check box look up a theme style keyed to its own type instead of CheckBox's.
 */
using System.Windows;
using System.Windows.Controls;

namespace FABAstyles
{
    public class VELDELIACheckBox : CheckBox
    {
        static VELDELIACheckBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VELDELIACheckBox), new FrameworkPropertyMetadata(typeof(VELDELIACheckBox)));
        }
    }
}
