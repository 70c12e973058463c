using System.Windows;
using System.Windows.Controls;

namespace FABAstyles
{
    public class VELDELIAButton : Button
    {
        /// <summary>
        /// Default of 6 applies to every VELDELIAButton and subclass unless a style or local value
        /// overrides it.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(VELDELIAButton), new PropertyMetadata(new CornerRadius(6)));

        /// <summary>
        /// Points WPF at the theme style keyed by this type instead of the base Button style.
        /// </summary>
        static VELDELIAButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VELDELIAButton), new FrameworkPropertyMetadata(typeof(VELDELIAButton)));
        }


        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
    }
}
