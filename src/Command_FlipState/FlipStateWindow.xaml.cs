/*
 * Code-behind for the window the ViewFor attribute ties to FlipStateViewModel. It only loads its
 * XAML.
 */
using VELDELIACommandAttributes;
using FABAstyles;
using System.Windows.Controls;

namespace Command_FlipState
{
    [ViewFor(typeof(FlipStateViewModel))]
    public partial class FlipStateWindow : VELDELIAWindow
    {
        public FlipStateWindow()
        {
            InitializeComponent();
        }
    }
}
