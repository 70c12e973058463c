using System.Windows;

using System.Windows.Controls;

namespace FABAstyles;

/// <summary>
/// Abstract base for custom controls sharing one default style key.
/// </summary>
public abstract class VELDELIAControl : Control
{
    static VELDELIAControl()
    {
        // Derived types that don't override this key resolve the style keyed by VELDELIAControl.
        DefaultStyleKeyProperty.OverrideMetadata(
            typeof( VELDELIAControl ),
            new FrameworkPropertyMetadata( typeof( VELDELIAControl ) ) );
    }

    protected VELDELIAControl()
    {
    }
}
