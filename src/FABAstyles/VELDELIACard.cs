using System.Windows;
using System.Windows.Controls;

namespace FABAstyles
{
    public class VELDELIACard : Border
    {
        static VELDELIACard()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VELDELIACard), new FrameworkPropertyMetadata(typeof(VELDELIACard)));
        }

        /// <summary>
        /// These are local values, so they take precedence over the same setters in the VELDELIACard
        /// style.
        /// </summary>
        public VELDELIACard()
        {
            Padding = new Thickness(10);
            CornerRadius = new CornerRadius(8);
            BorderThickness = new Thickness(1);
        }
    }
}
