namespace VELDELIA.Settings;

/// <summary>
/// Marks a public settings-POCO property as a persisted VELDELIA setting.
/// Apply to leaf properties only — sub-objects are walked transparently
/// by <see cref="SettingsService"/>. A leaf needs a setter to be persisted;
/// a read-only property is instead treated as a container, and the object its
/// getter returns is walked for nested settings.
/// </summary>
/// <example>
/// <code>
/// public class ToolSettings
/// {
///     // Leaf — attribute lives directly on the property.
///     [VELDELIASetting(SettingScope.User)]
///     public string Theme { get; set; } = "Theme1";
///
///     // Nested container — no attribute needed. The service walks into
///     // .Document's properties and applies their attributes individually.
///     public ToolDocumentSettings Document { get; } = new();
/// }
///
/// public class ToolDocumentSettings
/// {
///     [VELDELIASetting(SettingScope.Project)]
///     public string Seed { get; set; } = string.Empty;
/// }
/// </code>
/// </example>
[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
public class VELDELIASettingAttribute : Attribute
{
    /// <summary>
    /// The attribute is looked up on the declared property only; a property marked but lacking a
    /// setter is walked as a container rather than stored.
    /// </summary>
    public VELDELIASettingAttribute(SettingScope scope = SettingScope.User) { Scope = scope; }

    /// <summary>
    /// Scope decides which store receives the value and whether it needs a document; Project and
    /// UserProject are skipped when no document is passed.
    /// </summary>
    public SettingScope Scope { get; }

    /// <summary>
    /// Stable identifier used as the storage key for this setting, prefixed with
    /// the declaring type's full name.
    /// <para>
    /// When <c>null</c> (the default), the property name is used.
    /// </para>
    /// <para>
    /// Set this explicitly when stored data must survive a rename of the C#
    /// property — the key then becomes part of the long-term contract.
    /// </para>
    /// </summary>
    public string? Key { get; set; }

    /// <summary>
    /// When <c>true</c>, the value is meant to be validated during load.
    /// Not currently consumed by the service.
    /// </summary>
    public bool ValidateOnLoad { get; set; }
}
