/*
 * Holds the parameter names and the text values that FlipStateService compares and writes; the
 * hinge-side and mirrored sections share the two parameter names.
 */
using VELDELIA.Settings;

namespace VELDELIA.RevitServices;

/// <summary>Parameter names and classification values for flip-state runs.</summary>
public class FlipStateSettings
{
    /// <summary>
    /// Unlike the other properties, it has no VELDELIASetting attribute. When true, types with an
    /// unrecognised value get NoMatchHinge or NoMatchMirror written.
    /// </summary>
    public bool OverwriteOnNoMatch { get; set; }

    /// <summary>
    /// Read from the type in both sections, including generic models and casework.
    /// </summary>
    [VELDELIASetting(SettingScope.Persistent)]
    public string OriginalParamName { get; set; } = "Hinge side, original";

    /// <summary>
    /// Written on the instance in both sections.
    /// </summary>
    [VELDELIASetting(SettingScope.Persistent)]
    public string InstanceParamName { get; set; } = "Hinge side";

    [VELDELIASetting(SettingScope.Persistent)]
    public string OriginalLeft { get; set; } = "Left";

    [VELDELIASetting(SettingScope.Persistent)]
    public string OriginalRight { get; set; } = "Right";

    [VELDELIASetting(SettingScope.Persistent)]
    public string OriginalMirrored { get; set; } = "Mirrored";

    [VELDELIASetting(SettingScope.Persistent)]
    public string OriginalNotMirrored { get; set; } = "Not Mirrored";

    /// <summary>
    /// Checked before OriginalLeft and OriginalRight, so it takes priority if the values coincide.
    /// </summary>
    [VELDELIASetting(SettingScope.Persistent)]
    public string OriginalNotApplicableHinge { get; set; } = "Not Applicable";

    [VELDELIASetting(SettingScope.Persistent)]
    public string OriginalNotApplicableMirror { get; set; } = "Not Applicable";

    [VELDELIASetting(SettingScope.Persistent)]
    public string InstanceLeft { get; set; } = "Left";

    [VELDELIASetting(SettingScope.Persistent)]
    public string InstanceRight { get; set; } = "Right";

    [VELDELIASetting(SettingScope.Persistent)]
    public string InstanceMirrored { get; set; } = "Mirrored";

    [VELDELIASetting(SettingScope.Persistent)]
    public string InstanceNotMirrored { get; set; } = "Not Mirrored";

    [VELDELIASetting(SettingScope.Persistent)]
    public string InstanceNotApplicableHinge { get; set; } = "Not Applicable";

    [VELDELIASetting(SettingScope.Persistent)]
    public string InstanceNotApplicableMirror { get; set; } = "Not Applicable";

    /// <summary>
    /// Written only when OverwriteOnNoMatch is true.
    /// </summary>
    [VELDELIASetting(SettingScope.Persistent)]
    public string NoMatchHinge { get; set; } = "";

    [VELDELIASetting(SettingScope.Persistent)]
    public string NoMatchMirror { get; set; } = "";
}
