namespace VELDELIA.RevitServices;

/// <summary>Instance counts from one flip run.</summary>
public class FlipStateResult
{
    public int HingeSideCount { get; set; }
    public int MirroredCount { get; set; }
    /// <summary>
    /// Counts collected instances of both sections, not successful writes.
    /// </summary>
    public int TotalProcessed => HingeSideCount + MirroredCount;
}
