/*
 * Extends the rounded base button with an icon geometry and four separate corner radii, all as
 * dependency properties that a theme template can bind to. The inherited CornerRadius remains
 * alongside the per-corner values, and nothing here derives one from the other. Each corner
 * defaults to 0.0, so corners stay square until set.
 */
using System.Windows;
using System.Windows.Media;

namespace FABAstyles
{
    public class VELDELIASystemButton : VELDELIAButton
    {
        /// <summary>
        /// No metadata is passed, so IconData is null until a style or local value supplies a
        /// geometry.
        /// </summary>
        public static readonly DependencyProperty IconDataProperty = DependencyProperty.Register("IconData", typeof(Geometry), typeof(VELDELIASystemButton));

        /// <summary>
        /// Plain doubles, not a CornerRadius, let each corner be set or bound alone; the 0.0
        /// literal must stay a double, because an int default fails registration.
        /// </summary>
        public static readonly DependencyProperty TopLeftCornerRadiusProperty = DependencyProperty.Register("TopLeftCornerRadius", typeof(double), typeof(VELDELIASystemButton), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TopRightCornerRadiusProperty = DependencyProperty.Register("TopRightCornerRadius", typeof(double), typeof(VELDELIASystemButton), new PropertyMetadata(0.0));
        public static readonly DependencyProperty BottomRightCornerRadiusProperty = DependencyProperty.Register("BottomRightCornerRadius", typeof(double), typeof(VELDELIASystemButton), new PropertyMetadata(0.0));
        public static readonly DependencyProperty BottomLeftCornerRadiusProperty = DependencyProperty.Register("BottomLeftCornerRadius", typeof(double), typeof(VELDELIASystemButton), new PropertyMetadata(0.0));

        /// <summary>
        /// Overrides the key inherited from VELDELIAButton; without it this control would pick up the
        /// VELDELIAButton style.
        /// </summary>
        static VELDELIASystemButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VELDELIASystemButton), new FrameworkPropertyMetadata(typeof(VELDELIASystemButton)));
        }

        public Geometry IconData
        {
            get { return (Geometry)GetValue(IconDataProperty); }
            set { SetValue(IconDataProperty, value); }
        }

        public double TopLeftCornerRadius
        {
            get => (double)GetValue(TopLeftCornerRadiusProperty);
            set => SetValue(TopLeftCornerRadiusProperty, value);
        }

        public double TopRightCornerRadius
        {
            get => (double)GetValue(TopRightCornerRadiusProperty);
            set => SetValue(TopRightCornerRadiusProperty, value);
        }

        public double BottomRightCornerRadius
        {
            get => (double)GetValue(BottomRightCornerRadiusProperty);
            set => SetValue(BottomRightCornerRadiusProperty, value);
        }

        /// <summary>
        /// Like the other three, this wrapper only forwards to GetValue and SetValue; bindings and
        /// styles skip it and write the property directly.
        /// </summary>
        public double BottomLeftCornerRadius
        {
            get => (double)GetValue(BottomLeftCornerRadiusProperty);
            set => SetValue(BottomLeftCornerRadiusProperty, value);
        }
    }
}
