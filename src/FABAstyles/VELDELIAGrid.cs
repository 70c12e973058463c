/*
 * Grid subclass whose static constructor makes WPF look up a default style keyed by VELDELIAGrid
 * instead of Grid.
 */
using System.Windows;
using System.Windows.Controls;

namespace FABAstyles;

public class VELDELIAGrid : System.Windows.Controls.Grid
{
    static VELDELIAGrid()
    {
        DefaultStyleKeyProperty.OverrideMetadata(
            typeof( VELDELIAGrid ),
            new FrameworkPropertyMetadata( typeof( VELDELIAGrid ) ) );
    }

    public VELDELIAGrid() : base()
    {
        
    }
}
