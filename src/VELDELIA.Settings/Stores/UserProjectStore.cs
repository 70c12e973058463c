using System;
using System.IO;
using System.Text.Json;
using Autodesk.Revit.DB;

namespace VELDELIA.Settings.Stores;

/// <summary>
/// (User × Project) settings persisted on disk at:
/// <c>%APPDATA%\VELDELIA\Settings\projects\{ProjectKey}.json</c>
///
/// <para>
/// ProjectKey is the UniqueId of the document's <see cref="ProjectInfo"/> element.
/// If the document has no ProjectInformation element, falls back to a sanitized
/// version of the document Title so the store still has a key.
/// </para>
///
/// <para>
/// Stored on disk rather than inside the project file because "this user's
/// preferences for this project" is genuinely per-machine state — colleagues
/// opening the same project shouldn't inherit my choices.
/// </para>
/// </summary>
internal class UserProjectStore : FileStoreBase
{
    private readonly string _projectKey;

    public UserProjectStore(Document doc)
    {
        // Falls back to the document title when there is no ProjectInformation element.
        _projectKey = doc.ProjectInformation?.UniqueId ?? Sanitize(doc.Title);
    }

    protected override string GetPath()
    {
        var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        // Every document with the same key shares one file, whatever its path on disk.
        return Path.Combine(appData, "VELDELIA", "Settings", "projects", _projectKey + ".json");
    }

    private static string Sanitize(string name)
    {
        // Strip characters Windows refuses to put in a filename so the fallback
        // key can still be used as an actual file basename.
        foreach (var c in Path.GetInvalidFileNameChars())
            name = name.Replace(c, '_');
        return name;
    }
}
