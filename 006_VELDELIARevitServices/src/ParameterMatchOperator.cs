namespace VELDELIA.RevitServices;

/// <summary>
/// Contains matches part of a value; Equals requires the whole value.
/// </summary>
public enum ParameterMatchOperator
{
    Contains,
    Equals
}
