/*
 * Immutable entry for one drawing list: lookup key, shown text, and whether it comes from a
 * built-in parameter.
 */
namespace Command_Sheets;

public class DrawingListEntry
{
    public string Name      { get; }
    public string DisplayName { get; }
    public bool   IsBuiltIn { get; }

    public DrawingListEntry(string name, string displayName, bool isBuiltIn)
    {
        Name        = name;
        DisplayName = displayName;
        IsBuiltIn   = isBuiltIn;
    }
}
