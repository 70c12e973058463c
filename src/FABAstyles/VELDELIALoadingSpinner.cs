/*
 * Exposes StrokeThickness, IsSpinning and SpinDuration as dependency properties that a style or
 * template can bind to, and points the control at a default style keyed by its own type. Nothing
 * in the class reads these values, so any visible effect comes only from whatever style is
 * applied.
 */
using System.Windows;
using System.Windows.Controls;


namespace FABAstyles;

/// <summary>
/// A loading spinner control with configurable stroke thickness and animation.
/// </summary>
public class VELDELIALoadingSpinner : Control
{
    /// <summary>
    /// Defaults to 3.0. It is registered without a validation callback, so zero or negative values
    /// are accepted.
    /// </summary>
    public static readonly DependencyProperty StrokeThicknessProperty =
        DependencyProperty.Register(
            nameof(StrokeThickness),
            typeof(double),
            typeof(VELDELIALoadingSpinner),
            new PropertyMetadata(3.0));

    /// <summary>
    /// Defaults to true unless a style or local value overrides it.
    /// </summary>
    public static readonly DependencyProperty IsSpinningProperty =
        DependencyProperty.Register(
            nameof(IsSpinning),
            typeof(bool),
            typeof(VELDELIALoadingSpinner),
            new PropertyMetadata(true));

    /// <summary>
    /// Defaults to 1.0. Like StrokeThickness, it has no validation, so zero or negative values are
    /// stored as given.
    /// </summary>
    public static readonly DependencyProperty SpinDurationProperty =
        DependencyProperty.Register(
            nameof(SpinDuration),
            typeof(double),
            typeof(VELDELIALoadingSpinner),
            new PropertyMetadata(1.0));

    public double StrokeThickness
    {
        get => (double)GetValue(StrokeThicknessProperty);
        set => SetValue(StrokeThicknessProperty, value);
    }

    public bool IsSpinning
    {
        get => (bool)GetValue(IsSpinningProperty);
        set => SetValue(IsSpinningProperty, value);
    }

    public double SpinDuration
    {
        get => (double)GetValue(SpinDurationProperty);
        set => SetValue(SpinDurationProperty, value);
    }

    static VELDELIALoadingSpinner()
    {
        DefaultStyleKeyProperty.OverrideMetadata(

            typeof( VELDELIALoadingSpinner ),

            new FrameworkPropertyMetadata( typeof( VELDELIALoadingSpinner ) ) );
    }

    public VELDELIALoadingSpinner() : base()
    {
    }
}
