namespace VELDELIA.RevitServices;

/// <summary>Outcome of an area-distribution run.</summary>
public class AreaUnitsResult
{
    /// <summary>
    /// Areas that had both the entrance and common-room parameter.
    /// </summary>
    public int AreasProcessed { get; set; }
    /// <summary>
    /// Areas whose two target parameters were both set.
    /// </summary>
    public int AreasWritten { get; set; }
    public List<string> Warnings { get; } = new();
}
