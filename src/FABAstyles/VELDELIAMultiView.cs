/*
 * Builds a grid-based split view from a MultiPanelLayout value. The base constructor first
 * receives a horizontal flag derived from the layout. After that, one Configure_ method per layout
 * rewrites the row or column definitions and places Splitter1 or Splitter2 from the base class.
 * Some methods clear and rebuild the definitions, while others adjust definitions the base already
 * created and append one more.
 */
using System.Windows;
using System.Windows.Controls;

namespace FABAstyles;

public class VELDELIAMultiView : VELDELIASplitBase
{
    /// <summary>
    /// The base constructor runs before this body, so its flag must come from a static helper. The
    /// switch has no default, so an unlisted layout keeps whatever definitions the base created.
    /// </summary>
    public VELDELIAMultiView( MultiPanelLayout layout )
        : base( IsHorizontal(layout) )
    {
        switch ( layout )
        {    
            case MultiPanelLayout.SinglePanel:
                Configure_SinglePanel();
                break;
            
            case MultiPanelLayout.TwoPanels_Horizontal:
                Configure_TwoPanelsHorizontal();
                break;
            
            case MultiPanelLayout.TwoPanels_Vertical:
                Configure_TwoPanelsVertical();
                break;

            case MultiPanelLayout.OneUp_TwoDown:
                Configure_OneUp_TwoDown();
                break;

            case MultiPanelLayout.TwoUp_OneDown:
                Configure_TwoUp_OneDown();
                break;

            case MultiPanelLayout.OneLeft_TwoRight:
                Configure_OneLeft_TwoRight();
                break;

            case MultiPanelLayout.TwoLeft_OneRight:
                Configure_TwoLeft_OneRight();
                break;

            case MultiPanelLayout.TwoUp_TwoDown:
                Configure_TwoUp_TwoDown();
                break;

            case MultiPanelLayout.TwoLeft_TwoRight:
                Configure_TwoLeft_TwoRight();
                break;
        }
    }

    /// <summary>
    /// Only the four left/right layouts return true. SinglePanel and every up/down layout,
    /// including TwoUp_TwoDown, pass false.
    /// </summary>
    private static bool IsHorizontal( MultiPanelLayout layout )
    {
        return layout == MultiPanelLayout.TwoPanels_Horizontal ||
            layout == MultiPanelLayout.OneLeft_TwoRight ||
            layout == MultiPanelLayout.TwoLeft_OneRight ||
            layout == MultiPanelLayout.TwoLeft_TwoRight;
    }

    /// <summary>
    /// Leaves a single star column and no rows, so the whole area is one cell and no splitter is
    /// added.
    /// </summary>
    private void Configure_SinglePanel()
    {
        ColumnDefinitions.Clear();
        RowDefinitions.Clear();
        ColumnDefinitions.Add( new ColumnDefinition { Width = new GridLength( 1, GridUnitType.Star ) } );
    }

    /// <summary>
    /// Columns become 1*, Auto and 1*. The Auto column fits the splitter, and the star columns
    /// split the rest equally, for example 300 px each when 600 px remain.
    /// </summary>
    private void Configure_TwoPanelsHorizontal()
    {
        ColumnDefinitions.Clear();
        RowDefinitions.Clear();
        ColumnDefinitions.Add( new ColumnDefinition { Width = new GridLength( 1, GridUnitType.Star ) } );
        ColumnDefinitions.Add( new ColumnDefinition { Width = GridLength.Auto } );
        ColumnDefinitions.Add( new ColumnDefinition { Width = new GridLength( 1, GridUnitType.Star ) } );
        Grid.SetColumn( Splitter1, 1 );
        Children.Add( Splitter1 );
    }

    private void Configure_TwoPanelsVertical()
    {
        ColumnDefinitions.Clear();
        RowDefinitions.Clear();
        RowDefinitions.Add( new RowDefinition { Height = new GridLength( 1, GridUnitType.Star ) } );
        RowDefinitions.Add( new RowDefinition { Height = GridLength.Auto } );
        RowDefinitions.Add( new RowDefinition { Height = new GridLength( 1, GridUnitType.Star ) } );
        Grid.SetRow( Splitter1, 1 );
        Children.Add( Splitter1 );
    }

    /// <summary>
    /// Indexes rows 0 and 2 without clearing first, so at least three rows must already exist or
    /// the indexer throws. The star weights become 1, 0.5 and 0.5, so of 400 px of star height, row
    /// 0 gets 200 and rows 2 and 3 get 100 each.
    /// </summary>
    private void Configure_OneUp_TwoDown()
    {
        RowDefinitions[ 0 ].Height = new GridLength( 1, GridUnitType.Star );
        RowDefinitions[ 2 ].Height = new GridLength( 0.5, GridUnitType.Star );
        RowDefinitions.Add( new RowDefinition { Height = new GridLength( 0.5, GridUnitType.Star ) } );
        Grid.SetRow( Splitter2, 3 );
        Children.Add( Splitter2 );
    }

    /// <summary>
    /// Rows 0, 2 and 3 get weights 0.5, 1 and 0.5, and Splitter2 goes into row 1.
    /// </summary>
    private void Configure_TwoUp_OneDown()
    {
        RowDefinitions[ 0 ].Height = new GridLength( 0.5, GridUnitType.Star );
        RowDefinitions[ 2 ].Height = new GridLength( 1, GridUnitType.Star );
        RowDefinitions.Add( new RowDefinition { Height = new GridLength( 0.5, GridUnitType.Star ) } );
        Grid.SetRow( Splitter2, 1 );
        Children.Add( Splitter2 );
    }

    /// <summary>
    /// Column counterpart of OneUp_TwoDown, with the same need for three existing columns and the
    /// same 1 : 0.5 : 0.5 split.
    /// </summary>
    private void Configure_OneLeft_TwoRight()
    {
        ColumnDefinitions[ 0 ].Width = new GridLength( 1, GridUnitType.Star );
        ColumnDefinitions[ 2 ].Width = new GridLength( 0.5, GridUnitType.Star );
        ColumnDefinitions.Add( new ColumnDefinition { Width = new GridLength( 0.5, GridUnitType.Star ) } );
        Grid.SetColumn( Splitter2, 3 );
        Children.Add( Splitter2 );
    }

    private void Configure_TwoLeft_OneRight()
    {
        ColumnDefinitions[ 0 ].Width = new GridLength( 0.5, GridUnitType.Star );
        ColumnDefinitions[ 2 ].Width = new GridLength( 1, GridUnitType.Star );
        ColumnDefinitions.Add( new ColumnDefinition { Width = new GridLength( 0.5, GridUnitType.Star ) } );
        Grid.SetColumn( Splitter2, 1 );
        Children.Add( Splitter2 );
    }

    /// <summary>
    /// Rebuilds star tracks around an Auto middle column and row, then adds Splitter2 in row 1.
    /// </summary>
    private void Configure_TwoUp_TwoDown()
    {
        ColumnDefinitions.Clear();
        RowDefinitions.Clear();

        ColumnDefinitions.Add( new ColumnDefinition { Width = new GridLength( 1, GridUnitType.Star ) } );
        ColumnDefinitions.Add( new ColumnDefinition { Width = GridLength.Auto } );
        ColumnDefinitions.Add( new ColumnDefinition { Width = new GridLength( 1, GridUnitType.Star ) } );

        RowDefinitions.Add( new RowDefinition { Height = new GridLength( 1, GridUnitType.Star ) } );
        RowDefinitions.Add( new RowDefinition { Height = GridLength.Auto } );
        RowDefinitions.Add( new RowDefinition { Height = new GridLength( 1, GridUnitType.Star ) } );

        Grid.SetColumn( Splitter1, 1 );
        Grid.SetRow( Splitter2, 1 );
        Children.Add( Splitter2 );
    }

    /// <summary>
    /// Keeps columns 0 and 2 at equal weight and appends an Auto column 3 for Splitter2, sized to
    /// the splitter.
    /// </summary>
    private void Configure_TwoLeft_TwoRight()
    {
        ColumnDefinitions[ 0 ].Width = new GridLength( 1, GridUnitType.Star );
        ColumnDefinitions[ 2 ].Width = new GridLength( 1, GridUnitType.Star );
        ColumnDefinitions.Add( new ColumnDefinition { Width = GridLength.Auto } );

        Grid.SetColumn( Splitter2, 3 );
        Children.Add( Splitter2 );
    }
}
