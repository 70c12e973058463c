namespace VELDELIA.Settings;

/// <summary>
/// User preference for what happens when a VELDELIA pane closes with unsaved
/// changes. Default is <see cref="None"/>.
/// </summary>
public enum SaveOnCloseBehavior
{
    /// <summary>Discard unsaved changes silently. The default.</summary>
    None,

    /// <summary>Ask before writing.</summary>
    Prompt,

    /// <summary>Commit automatically, no confirmation.</summary>
    Silent,
}
