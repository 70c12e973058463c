/*
 * An items control holding a collection of check boxes, styled by a theme keyed to its own type.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace FABAstyles
{
    public class VELDELIACheckBoxGroup : ItemsControl
    {
        public ObservableCollection<VELDELIACheckBox> CheckBoxes { get; } = new ObservableCollection<VELDELIACheckBox>();

        static VELDELIACheckBoxGroup()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VELDELIACheckBoxGroup), new FrameworkPropertyMetadata(typeof(VELDELIACheckBoxGroup)));
        }

        public VELDELIACheckBoxGroup()
        {
            // Bindings without an explicit source then resolve against this control, such as a
            // CheckBoxes path; any inherited DataContext is shadowed.
            DataContext = this;
        }
    }
}
