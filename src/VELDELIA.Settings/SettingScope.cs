namespace VELDELIA.Settings;

/// <summary>
/// Where a setting is persisted. Scope is declared per-property via
/// <see cref="VELDELIASettingAttribute"/> on the setting's metadata. No hardcoded
/// per-observer scope mapping in C#.
/// </summary>
public enum SettingScope
{
    /// <summary>
    /// Same value for you across every project. Stored in
    /// <c>%APPDATA%\VELDELIA\Settings\user.json</c>.
    /// </summary>
    User,

    /// <summary>
    /// Durable, team-facing data. Value is read by anyone with the document,
    /// regardless of which user wrote it. Stored in ExtensibleStorage inside
    /// the .rvt file.
    /// </summary>
    Project,

    /// <summary>
    /// Your state for a specific project. Stored in
    /// <c>%APPDATA%\VELDELIA\Settings\projects\{ProjectKey}.json</c>.
    /// </summary>
    UserProject,

    // Other names the callers use for the same three stores.
    Default = User, Global = User,
    Persistent = Project, Document = Project,
    UIState = UserProject, ViewModel = UserProject,
}
