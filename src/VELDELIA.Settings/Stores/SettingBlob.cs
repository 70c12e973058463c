namespace VELDELIA.Settings.Stores;

/// <summary>
/// Storage envelope shared by the stores. Carries a schema version so
/// future shape changes can be migrated on read without losing data.
/// </summary>
internal class SettingBlob
{
    /// <summary>Schema version of this blob's payload.</summary>
    public int SchemaVersion { get; set; } = 1;

    /// <summary>
    /// Key → JSON-encoded value. Keys are the declaring type's full name plus
    /// the setting key. The service layer owns the mapping between properties
    /// and these keys — this type just stores strings.
    /// </summary>
    public Dictionary<string, string> Values { get; set; } = new();
}
