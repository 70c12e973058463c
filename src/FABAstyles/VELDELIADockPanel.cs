/*
 * Plain DockPanel subclass that adds no members or style key.
 */
using System.Windows.Controls;

namespace FABAstyles;

public class VELDELIADockPanel: System.Windows.Controls.DockPanel
{
    public VELDELIADockPanel() : base()
    {
    }
}
