/*
 * Keys the canvas's default style to its own type, so a theme style targeting it applies.
 */
using System.Windows;
using System.Windows.Controls;

namespace FABAstyles
{
    internal class VELDELIACanvas : Canvas
    {
        static VELDELIACanvas()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VELDELIACanvas), new FrameworkPropertyMetadata(typeof(VELDELIACanvas)));
        }
    }
}
