namespace VELDELIA.Settings.Stores;

using System.IO;
using System.Text.Json;

/// <summary>
/// Common file-backed read/modify/write helpers shared by <see cref="UserStore"/> and
/// <see cref="UserProjectStore"/>. Each derived class supplies only its own path.
///
/// Caching is intentionally omitted — every Load/Save call hits disk. For our
/// workload (a few hundred bytes of settings, only fetched at tool startup and
/// written on confirm) this is fine and avoids cross-tool staleness bugs.
/// </summary>
internal abstract class FileStoreBase
{
    /// <summary>
    /// Indented output keeps the settings files readable; key naming is left unchanged so stored
    /// keys match exactly.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        WriteIndented      = true,
        PropertyNamingPolicy = null,
    };

    /// <summary>Returns the absolute file path this store reads from / writes to.</summary>
    protected abstract string GetPath();

    protected SettingBlob Read()
    {
        var path = GetPath();
        // A missing file reads as an empty blob, so every key is absent and defaults stay.
        if (!File.Exists(path)) return new();
        try
        {
            var json = File.ReadAllText(path);
            // A file holding the JSON literal null also yields an empty blob.
            return JsonSerializer.Deserialize<SettingBlob>(json, _jsonOptions) ?? new();
        }
        catch (JsonException)
        {
            // Corrupt file → start empty rather than crash the host.
            // The next Save will overwrite cleanly. A file that cannot be read (locked, no access)
            // throws instead, so a Save does not overwrite the settings it holds.
            return new();
        }
    }

    protected void Write(SettingBlob blob)
    {
        var path = GetPath();
        // Creates the folder tree on first write; the path always has a directory part here.
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path)!);
        var json = JsonSerializer.Serialize(blob, _jsonOptions);
        // Writes the whole blob; keys from other types and scopes survive because the blob was
        // read first.
        File.WriteAllText(path, json);
    }

    public string? GetValue(string key)
        => Read().Values.TryGetValue(key, out var v) ? v : null;

    /// <summary>
    /// Write a single value. For batch saves, prefer <see cref="SetValues"/> —
    /// it opens the file once and writes once instead of N round-trips.
    /// </summary>
    public void SetValue(string key, string value)
    {
        // Read, change and write are not locked, so two concurrent writers can lose one update.
        var blob = Read();
        blob.Values[key] = value;
        Write(blob);
    }

    /// <summary>
    /// Apply many key→value entries in one disk round-trip. Used by
    /// <see cref="SettingsService.Save"/> when an observer has multiple
    /// properties under one scope.
    /// </summary>
    public void SetValues(IDictionary<string, string?> pairs)
    {
        // An empty batch skips both the read and the disk write.
        if (pairs.Count == 0) return;
        var blob = Read();
        // Null values are stored as null despite the non-null dictionary type.
        foreach (var (k, v) in pairs) blob.Values[k] = v!;
        Write(blob);
    }
}
