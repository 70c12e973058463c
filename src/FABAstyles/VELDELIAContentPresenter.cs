/*
 * Subclasses ContentPresenter and points it at a default style keyed by its own type; the
 * constructor attaches a Loaded handler that currently has an empty body.
 */
using System.Windows;
using System.Windows.Controls;

namespace FABAstyles;

public class VELDELIAContentPresenter : ContentPresenter
{
    static VELDELIAContentPresenter()
    {
        DefaultStyleKeyProperty.OverrideMetadata(

            typeof( VELDELIAContentPresenter ),
            new FrameworkPropertyMetadata( typeof( VELDELIAContentPresenter ) ) );
    }

    public VELDELIAContentPresenter()
    {
        Loaded += OnLoaded;
    }

    private void OnLoaded( object sender, RoutedEventArgs e )
    {
        
    }
}
