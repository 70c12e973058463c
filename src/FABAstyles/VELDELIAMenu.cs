/*
 * Menu subclass whose static constructor makes WPF look up a default style keyed by VELDELIAMenu.
 */
using System.Windows;

using System.Windows.Controls;

namespace FABAstyles;

public class VELDELIAMenu : Menu
{
    static VELDELIAMenu()
    {
        DefaultStyleKeyProperty.OverrideMetadata(
            typeof( VELDELIAMenu ),
            new FrameworkPropertyMetadata( typeof( VELDELIAMenu ) ) );
    }

    public VELDELIAMenu() : base()
    {
    }

}
