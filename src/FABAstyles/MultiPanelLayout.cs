/*
 * Lists nine panel arrangements, from one panel up to four in two pairs.
 */
namespace FABAstyles
{
    public enum MultiPanelLayout
    {
        SinglePanel,
        TwoPanels_Horizontal,
        TwoPanels_Vertical,
        OneUp_TwoDown,
        TwoUp_OneDown,
        OneLeft_TwoRight,
        TwoLeft_OneRight,
        TwoUp_TwoDown,
        TwoLeft_TwoRight,
    }
}
