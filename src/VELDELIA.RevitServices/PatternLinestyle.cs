namespace VELDELIA.RevitServices;

/// <summary>
/// パターン線の線種。
/// </summary>
internal enum PatternLinestyle
{
    Dash,
    DashDot,
    Continuous
}
