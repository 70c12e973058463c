using System;
using System.IO;

namespace VELDELIA.Settings.Stores;

/// <summary>
/// User-level settings persisted on disk at:
/// <c>%APPDATA%\VELDELIA\Settings\user.json</c>
///
/// <para>
/// Stored outside any Revit project so values persist across projects on
/// the same machine and are NEVER shipped with a project file. Cross-tool
/// preferences (theme, paths, defaults) live here.
/// </para>
/// </summary>
internal class UserStore : FileStoreBase
{
    protected override string GetPath()
    {
        var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        // One file shared by all tools and projects for this Windows user.
        return Path.Combine(appData, "VELDELIA", "Settings", "user.json");
    }
}
