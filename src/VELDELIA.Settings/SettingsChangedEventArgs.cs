namespace VELDELIA.Settings;

/// <summary>
/// One instance is raised per saved property, after every scope has been written, so a handler sees
/// the whole save already committed.
/// </summary>
public class SettingsChangedEventArgs : EventArgs
{
    /// <summary>Storage key: the declaring type's full name, a dot, then the setting key.</summary>
    public string Key { get; init; } = string.Empty;
    /// <summary>
    /// Only scopes that applied in the save's context are reported; Project and UserProject never
    /// appear when no document was passed.
    /// </summary>
    public SettingScope Scope { get; init; }
    public object? NewValue { get; init; }
}
