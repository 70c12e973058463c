namespace VELDELIA.Settings;

/// <summary>
/// Loads and saves user-editable settings, routing each property to the
/// store indicated by its <see cref="VELDELIASettingAttribute.Scope"/>. No
/// hardcoded mapping in C# — Scope lives on the property metadata.
/// </summary>
public interface ISettingsService
{
    /// <summary>
    /// Populate <paramref name="target"/>'s configurable properties from
    /// whichever stores apply in the current context. Pass
    /// <c>doc = null</c> when no Revit document is open — Project- and
    /// UserProject-scoped properties silently skip when no doc is available.
    /// </summary>
    void Load(Autodesk.Revit.DB.Document? doc, object target);

    /// <summary>
    /// Persist <paramref name="target"/>'s configurable properties to their
    /// declared scopes. Call explicitly when the user commits (e.g. on Run,
    /// OK, or Apply).
    /// </summary>
    void Save(Autodesk.Revit.DB.Document? doc, object target);

    /// <summary>
    /// Raised after Save commits properties to their backing stores, once per
    /// saved property. Subscribers MUST treat NewValue as informational and
    /// read their model directly.
    /// </summary>
    event EventHandler<SettingsChangedEventArgs>? SettingsChanged;
}
