/*
 * GroupBox subclass whose static constructor makes WPF look up a default style keyed by
 * VELDELIAGroupBox.
 */
using System.Windows;
using System.Windows.Controls;


namespace FABAstyles;

public class VELDELIAGroupBox : GroupBox
{
    static VELDELIAGroupBox()
    {
        DefaultStyleKeyProperty.OverrideMetadata(

            typeof( VELDELIAGroupBox ),

            new FrameworkPropertyMetadata( typeof( VELDELIAGroupBox ) ) );
    }

    public VELDELIAGroupBox()
    {
    }
}
