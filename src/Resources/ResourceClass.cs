namespace Resources
{
    /// <summary>
    /// Marks the assembly that holds the embedded ribbon icons (ButtonIcons/ButtonIcon_{name}_{16px|32px|1200px}.png);
    /// the Default icons stand in for any command without its own.
    /// </summary>
    public class ResourceClass
    {
    }
}
