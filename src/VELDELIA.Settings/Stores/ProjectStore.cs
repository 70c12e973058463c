using System;
using System.Collections.Generic;
using System.Text.Json;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace VELDELIA.Settings.Stores;

/// <summary>
/// Document-scoped settings persisted inside the Revit project file via
/// ExtensibleStorage. Attaches an Entity to the project's
/// <see cref="ProjectInfo"/> element so the values travel with the .rvt
/// (e.g. when a project is shared with colleagues).
///
/// Uses a single JSON-payload field rather than one Revit Field per setting
/// because the schema is intentionally tiny and serialization keeps it
/// trivially extensible without schema migrations.
/// </summary>
internal class ProjectStore
{
    /// <summary>
    /// Stable GUID for the Project-scope ES schema. Never regenerate — would orphan
    /// every project file previously written with this schema.
    /// </summary>
    private static readonly Guid _schemaGuid = new("3d1a8c52-4e6f-4d6a-9f47-5a1b2c9d8e70");
    /// <summary>
    /// Used only when creating the schema; lookup goes by the GUID alone.
    /// </summary>
    private const string SchemaName = "VELDELIASettings";
    private const string FieldName  = "Payload";

    private static readonly System.Text.Json.JsonSerializerOptions _jsonOptions = new()
    {
        WriteIndented      = false,
        PropertyNamingPolicy = null,
    };

    private readonly Document _doc;
    public ProjectStore(Document doc) { _doc = doc; }

    public string? GetValue(string key)
        => Read().Values.TryGetValue(key, out var v) ? v : null;

    public void SetValue(string key, string value) =>
        SetValues(new Dictionary<string, string?> { [key] = value });

    /// <summary>
    /// Apply many key→value entries inside one Revit transaction. Used by
    /// <see cref="SettingsService.Save"/> when multiple Project-scoped
    /// properties are saved at the same commit time.
    /// </summary>
    public void SetValues(IDictionary<string, string?> pairs)
    {
        // An empty batch opens no transaction.
        if (pairs.Count == 0) return;
        // Merges into the existing payload so keys this call does not mention are kept.
        var blob = Read();
        foreach (var (k, v) in pairs) blob.Values[k] = v!;
        Write(blob);
    }

    // -------- Internals ----------

    private SettingBlob Read()
    {
        // Each read fetches the entity anew; nothing is cached in this object.
        var pi = _doc.ProjectInformation;
        if (pi is null) return new();

        var schema = Schema.Lookup(_schemaGuid);
        // No schema in the session means nothing was ever written, so the result is empty.
        if (schema is null) return new();

        Entity? entity = pi.GetEntity(schema);
        if (entity is null || !entity.IsValid()) return new();

        var json = entity.Get<string>(FieldName);
        if (string.IsNullOrEmpty(json)) return new();

        try
        {
            return JsonSerializer.Deserialize<SettingBlob>(json, _jsonOptions) ?? new();
        }
        catch
        {
            return new();
        }
    }

    private void Write(SettingBlob blob)
    {
        var pi = _doc.ProjectInformation;
        if (pi is null) return;

        // The schema is created on the first write in a session where it is not yet registered.
        var schema = Schema.Lookup(_schemaGuid) ?? CreateSchema();
        var entity = new Entity(schema);
        entity.Set(FieldName, JsonSerializer.Serialize(blob, _jsonOptions));

        // Revit only allows SetEntity inside an open transaction; Start throws if another
        // transaction is already active and that error is not caught here.
        using var trans = new Transaction(_doc, "VELDELIA: save project settings");
        trans.Start();
        try
        {
            pi.SetEntity(entity);
            // If SetEntity throws, Commit is skipped and disposing the transaction rolls it back,
            // so the payload is left unchanged.
            trans.Commit();
        }
        catch
        {
            // Failed write (e.g. document is read-only). Swallow here — callers
            // prefer a no-op over a crash.
        }
    }

    private static Schema CreateSchema()
    {
        var builder = new SchemaBuilder(_schemaGuid);
        builder.SetSchemaName(SchemaName);
        builder.SetVendorId("FABAtool");
        builder.SetReadAccessLevel(AccessLevel.Public);
        builder.SetWriteAccessLevel(AccessLevel.Public);
        // A single string field holds the whole blob, so new keys need no schema change.
        builder.AddSimpleField(FieldName, typeof(string))
               .SetDocumentation("JSON-encoded VELDELIA settings (SettingBlob)");
        return builder.Finish();
    }
}
