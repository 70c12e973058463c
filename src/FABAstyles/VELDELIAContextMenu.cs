using System.Windows;
using System.Windows.Controls;

namespace FABAstyles;

/// <summary>
/// Custom context menu with its own default style.
/// </summary>
public class VELDELIAContextMenu : ContextMenu
{
    static VELDELIAContextMenu()
    {
        // Makes WPF look up the style keyed by this type instead of the base ContextMenu style.
        DefaultStyleKeyProperty.OverrideMetadata( typeof( VELDELIAContextMenu ),
            new FrameworkPropertyMetadata( typeof( VELDELIAContextMenu ) ) );
    }

    public VELDELIAContextMenu()
    {
    }
}
