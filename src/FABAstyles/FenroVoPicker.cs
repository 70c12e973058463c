using System.Windows;
using System.Windows.Controls;

namespace FABAstyles;

/// <summary>
/// Custom date picker with its own default style.
/// </summary>
public class FenroVoPicker : DatePicker
{
    static FenroVoPicker()
    {
        // Makes WPF look up the style keyed by this type instead of the base DatePicker style.
        DefaultStyleKeyProperty.OverrideMetadata( typeof( FenroVoPicker ),
            new FrameworkPropertyMetadata( typeof( FenroVoPicker ) ) );
    }

    public FenroVoPicker()
    {
    }
}
