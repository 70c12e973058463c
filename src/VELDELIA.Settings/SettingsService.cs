using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;

namespace VELDELIA.Settings;

/// <summary>
/// Three-scope settings host. Per-property routing based on
/// <see cref="VELDELIASettingAttribute.Scope"/>. User-scoped and userproject-scoped
/// values live in JSON files in %APPDATA%; project-scoped values live
/// inside the active Revit document — no C# code chooses a storage target,
/// it's read from the property's metadata.
///
/// <para>
/// Writes are immediate; rapid changes are not batched.
/// </para>
/// </summary>
public class SettingsService : ISettingsService
{
    /// <summary>
    /// Reusable JsonSerializerOptions. Constructing a new one on every Load/Save
    /// call defeats .NET's internal type-metadata cache, so a single shared
    /// instance is significantly faster.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        WriteIndented = false,
        PropertyNamingPolicy = null,
    };

    /// <summary>
    /// Cache of "does the type graph rooted at this type contain [VELDELIASetting]?".
    /// Avoids walking the same type graph on every Load/Save call. Populated
    /// lazily; never invalidated because attributes don't change at runtime.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, bool> _hasSettingsCache = new();

    /// <summary>
    /// One instance per service; it keeps no state, so every read and write still goes to disk.
    /// </summary>
    private readonly VELDELIA.Settings.Stores.UserStore _userStore = new();

    /// <summary>
    /// Walk a settings root, locate every property decorated with
    /// [VELDELIASetting], and remember how to find its owner at read/write time.
    /// </summary>
    private static List<SettingEntry> CollectEntries(object root)
    {
        // The visited set compares by reference, so an object reachable by two paths, or a cycle,
        // is walked once and yields its entries once.
        var result = new List<SettingEntry>();
        var visited = new HashSet<object>(ReferenceEqualityComparer.Instance);
        Walk(root, visited, result);
        return result;

        static void Walk(object? target, HashSet<object> visited, List<SettingEntry> result)
        {
            // Add returns false for an object already seen, which stops both repeats and endless
            // recursion on cycles.
            if (target is null || !visited.Add(target)) return;

            var type = target.GetType();
            foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Write-only properties are skipped: they can be neither serialized nor walked.
                if (!prop.CanRead) continue;

                var attr = prop.GetCustomAttribute<VELDELIASettingAttribute>();
                if (attr is not null && prop.CanWrite)
                {
                    // Leaf — the explicit Key wins; otherwise the property name
                    // doubles as a unique-within-type key.
                    var key = attr.Key ?? prop.Name;
                    // Example: Theme on VELDELIA.Settings.UserPreferences gives the key
                    // "VELDELIA.Settings.UserPreferences.Theme". Two types with one full name
                    // would share keys.
                    result.Add(new SettingEntry(target, prop, attr.Scope, $"{type.FullName}.{key}", attr));
                    continue;
                }

                // Container — auto-walk declared property types that themselves
                // declare settings. Read-only properties are also walked — we just
                // can't persist the container itself because there's no setter to
                // receive a re-loaded instance.
                var t = prop.PropertyType;
                // Value types and strings cannot hold nested settings, so they are never walked
                // even when unmarked.
                if (t.IsValueType || t == typeof(string)) continue;
                // Uses the declared type, so a subclass instance that adds settings behind a
                // base-typed property is not walked.
                if (!TypeDeclaresSettings(t)) continue;

                object? child;
                // A throwing getter drops that branch only, so one bad property does not abort the
                // load or save.
                try { child = prop.GetValue(target); }
                catch { continue; }
                if (child is not null) Walk(child, visited, result);
            }
        }
    }

    /// <summary>
    /// Returns true if the type graph rooted at <paramref name="type"/> contains
    /// any property decorated with [VELDELIASetting]. Cached per type — the result
    /// is invariant for the lifetime of the process because attribute sets on
    /// loaded types do not change at runtime.
    ///
    /// <para>
    /// The cache lets the Walk skip child graphs that contain only
    /// strings/value-types (e.g. a POCO whose every property is a primitive
    /// without attributes) without paying the reflection cost on every Load
    /// and Save call.
    /// </para>
    /// </summary>
    private static bool TypeDeclaresSettings(Type type)
    {
        // Reads outside any lock; two threads may compute the same type at once, which only
        // repeats the work.
        if (_hasSettingsCache.TryGetValue(type, out var cached))
            return cached;

        // Pre-seed true; updated with the real answer below.
        _hasSettingsCache[type] = true;

        bool found = false;
        var visited = new HashSet<Type>();
        var stack = new Stack<Type>();
        stack.Push(type);

        // Stops at the first marked property found anywhere in the graph; the rest is not
        // searched.
        while (stack.Count > 0 && !found)
        {
            var t = stack.Pop();
            // The visited set guards against self-referencing types, such as a type with a
            // property of its own type.
            if (!visited.Add(t)) continue;

            foreach (var prop in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (prop.GetCustomAttribute<VELDELIASettingAttribute>() is not null)
                {
                    found = true;
                    break;
                }
                var pt = prop.PropertyType;
                if (pt.IsValueType || pt == typeof(string)) continue;
                // Generic, interface and collection types are pushed too; their public properties
                // are searched the same way.
                stack.Push(pt);
            }
        }

        // Overwrites the seeded true with the real result.
        _hasSettingsCache[type] = found;
        return found;
    }

    /// <summary>
    /// True when the caller's context (presence of a document) supports the scope.
    /// User scope always applies; Project and UserProject need a document.
    /// </summary>
    private static bool AppliesInContext(SettingScope scope, Autodesk.Revit.DB.Document? doc) => scope switch
    {
        SettingScope.User => true,
        SettingScope.Project => doc is not null,
        SettingScope.UserProject => doc is not null,
        _ => false,
    };

    /// <summary>
    /// Store objects for Project and UserProject are built per call; each read opens the document
    /// entity or the file afresh.
    /// </summary>
    private string? ReadValue(SettingScope scope, Autodesk.Revit.DB.Document? doc, string key) => scope switch
    {
        SettingScope.User => _userStore.GetValue(key),
        SettingScope.Project => doc is null ? null : new VELDELIA.Settings.Stores.ProjectStore(doc).GetValue(key),
        SettingScope.UserProject => doc is null ? null : new VELDELIA.Settings.Stores.UserProjectStore(doc).GetValue(key),
        _ => null,
    };

    private void WriteValues(SettingScope scope, Autodesk.Revit.DB.Document? doc, IDictionary<string, string?> pairs)
    {
        switch (scope)
        {
            case SettingScope.User:
                _userStore.SetValues(pairs);
                break;
            // Without a document these cases fall through the switch and nothing is written.
            case SettingScope.Project when doc is not null:
                new VELDELIA.Settings.Stores.ProjectStore(doc).SetValues(pairs);
                break;
            case SettingScope.UserProject when doc is not null:
                new VELDELIA.Settings.Stores.UserProjectStore(doc).SetValues(pairs);
                break;
                // Project/UserProject with no doc are silently skipped.
        }
    }

    /// <inheritdoc/>
    public void Load(Autodesk.Revit.DB.Document? doc, object target)
    {
        foreach (var entry in CollectEntries(target))
        {
            if (!AppliesInContext(entry.Scope, doc)) continue;

            // Null means the key is absent from the store, so the property keeps its current
            // value.
            var raw = ReadValue(entry.Scope, doc, entry.Key);
            if (raw is null) continue;

            try
            {
                // Deserializes to the declared property type; a stored "null" yields null, which
                // is never assigned.
                var value = JsonSerializer.Deserialize(raw, entry.Property.PropertyType, _jsonOptions);
                if (value is not null)
                    entry.Property.SetValue(entry.Owner, value);
            }
            catch
            {
                // Corrupt value or type mismatch — leave the in-memory default in
                // place rather than crashing the caller.
            }
        }
    }

    /// <inheritdoc/>
    public void Save(Autodesk.Revit.DB.Document? doc, object target)
    {
        // Entries are collected once and reused for the notifications, so events cover the same
        // properties that were written.
        var entries = CollectEntries(target);

        // Group by scope so each scope's store is opened/committed only once.
        var byScope = new Dictionary<SettingScope, Dictionary<string, string?>>();
        foreach (var entry in entries)
        {
            // Without a document Project and UserProject entries are neither serialized nor
            // written nor announced.
            if (!AppliesInContext(entry.Scope, doc)) continue;

            // Serialization errors are not caught here and stop the whole save before any store is
            // written.
            var json = JsonSerializer.Serialize(entry.Property.GetValue(entry.Owner), entry.Property.PropertyType, _jsonOptions);
            if (!byScope.TryGetValue(entry.Scope, out var bucket))
                byScope[entry.Scope] = bucket = new Dictionary<string, string?>();
            // Duplicate keys inside one scope keep the last value walked.
            bucket[entry.Key] = json;
        }

        // Each scope's store is opened and written once; a failure in one scope stops later scopes
        // and all events.
        foreach (var (scope, pairs) in byScope)
            WriteValues(scope, doc, pairs);

        // Surface the commit through the event so views can refresh and other
        // tools can react to cross-tool setting changes. NewValue is informational
        // — observers should still treat their live model as authoritative.
        foreach (var entry in entries)
        {
            // Same filter as the write loop, so no event is raised for a value that was not
            // stored.
            if (!AppliesInContext(entry.Scope, doc)) continue;
            // NewValue is read again from the owner, so it reflects any change made by an earlier
            // handler.
            SettingsChanged?.Invoke(this, new SettingsChangedEventArgs
            {
                Key      = entry.Key,
                Scope    = entry.Scope,
                NewValue = entry.Property.GetValue(entry.Owner),
            });
        }
    }

    /// <inheritdoc/>
    public event EventHandler<SettingsChangedEventArgs>? SettingsChanged;

    /// <summary>One-property record: enough to read/write a single setting at any scope.</summary>
    private record SettingEntry(
        object Owner,
        PropertyInfo Property,
        SettingScope Scope,
        string Key,
        VELDELIASettingAttribute Attribute);
}
