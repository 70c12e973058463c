/*
 * Split view that passes true to VELDELIASplitBase and adds nothing else.
 */
namespace FABAstyles;

public class VELDELIADualHorizontalView : VELDELIASplitBase
{
    public VELDELIADualHorizontalView() : base( true )
    {
    }
}
