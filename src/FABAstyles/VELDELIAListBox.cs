/*
 * Plain ListBox subclass that adds no members or style key.
 */
using System.Windows.Controls;

namespace FABAstyles;

public class VELDELIAListBox : ListBox
{
    public VELDELIAListBox() : base()
    {
    }
}
