namespace VELDELIA.Settings;

/// <summary>
/// Cross-tool, user-only preferences. Stored in %APPDATA%; identical for every
/// project. Per-tool, per-document, and per-user-per-document settings live on
/// their own observer classes — never here.
/// </summary>
public class UserPreferences
{
    /// <summary>
    /// All properties here are User scope, so Load and Save need no document for this class.
    /// </summary>
    [VELDELIASetting(SettingScope.User)]
    public string Theme { get; set; } = "Theme1";

    /// <summary>
    /// Last-used output folder. Empty by default.
    /// </summary>
    [VELDELIASetting(SettingScope.User)]
    public string DefaultOutputFolder { get; set; } = string.Empty;

    /// <summary>
    /// Family name of the last titleblock chosen for new sheets. Empty = unset.
    /// </summary>
    [VELDELIASetting(SettingScope.User)]
    public string DefaultTitleblockFamily { get; set; } = string.Empty;

    /// <summary>
    /// Default DWG version for exports.
    /// </summary>
    [VELDELIASetting(SettingScope.User)]
    public string DefaultDwgVersion { get; set; } = "R2010";

    /// <summary>
    /// Verbosity for the file logger.
    /// </summary>
    [VELDELIASetting(SettingScope.User)]
    public string LoggingVerbosity { get; set; } = "Info";

    /// <summary>
    /// Display unit used by unit-aware fields in tools. Internally Revit always
    /// stores feet — this is a presentation preference. Defaults to Millimeters.
    /// </summary>
    [VELDELIASetting(SettingScope.User)]
    public string DisplayUnit { get; set; } = DisplayUnits.Millimeters;
}

/// <summary>String constants for <see cref="UserPreferences.DisplayUnit"/>.
/// Strings (not enums) so they stay readable in JSON storage when the prefs
/// file is opened in a text editor.</summary>
public static class DisplayUnits
{
    /// <summary>
    /// These strings are what is stored; changing a value leaves older stored preferences
    /// unmatched.
    /// </summary>
    public const string Millimeters  = "Millimeters";
    public const string Centimeters  = "Centimeters";
    public const string Meters       = "Meters";
    public const string DecimalFeet  = "Decimal Feet";
    public const string Inches       = "Inches";
    public const string FeetAndInches = "Feet and Inches";
}
