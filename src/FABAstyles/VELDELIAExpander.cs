/*
 * Plain Expander subclass that adds no members or style key.
 */
using System.Windows.Controls;

namespace FABAstyles;

public class VELDELIAExpander : Expander
{
    public VELDELIAExpander() : base()
    {
    }
}
