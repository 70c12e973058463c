/*
 * Label subclass whose static constructor makes WPF look up a default style keyed by
 * VELDELIALabel.
 */
using System.Windows;
using System.Windows.Controls;

namespace FABAstyles;

public class VELDELIALabel : Label
{
    static VELDELIALabel()
    {
        DefaultStyleKeyProperty.OverrideMetadata(

            typeof( VELDELIALabel ),

            new FrameworkPropertyMetadata( typeof( VELDELIALabel ) ) );
    }

    public VELDELIALabel() : base()
    {
    }
}
