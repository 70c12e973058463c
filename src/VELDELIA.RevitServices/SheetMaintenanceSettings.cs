/*
 * Holds the switches for each maintenance step and the options they use. Most switches default to
 * on, while RunRemoveInvalidTags and MultipleScales default to off.
 */
using VELDELIA.Settings;

namespace VELDELIA.RevitServices;

/// <summary>
/// Properties with VELDELIASetting are stored; Preliminary has no attribute, so its value is set
/// for each run.
/// </summary>
public class SheetMaintenanceSettings
{
    [VELDELIASetting(SettingScope.Default)]
    public bool RunEnsureSharedParameters { get; set; } = true;

    [VELDELIASetting(SettingScope.Default)]
    public bool RunRemoveInvalidTags { get; set; }

    [VELDELIASetting(SettingScope.Default)]
    public bool RunMarkAsPreliminary { get; set; } = true;

    /// <summary>
    /// Preliminary is combined with the delivery global parameter. Marking happens only when
    /// RunMarkAsPreliminary is also on.
    /// </summary>
    public bool Preliminary { get; set; }

    [VELDELIASetting(SettingScope.Default)]
    public bool RunSanitizeIdentifiers { get; set; } = true;

    [VELDELIASetting(SettingScope.Default)]
    public bool RunStandardizeIssueDate { get; set; } = true;

    [VELDELIASetting(SettingScope.Default)]
    public bool RunPopulateResponsibility { get; set; } = true;

    [VELDELIASetting(SettingScope.Default)]
    public bool RunSyncTitleblockMetadata { get; set; } = true;

    /// <summary>
    /// When true, an "As indicated" sheet lists every view scale, for example "1:20/1:100". When
    /// false, it shows only the smallest scale number.
    /// </summary>
    [VELDELIASetting(SettingScope.Default)]
    public bool MultipleScales { get; set; }

    [VELDELIASetting(SettingScope.Default)]
    public bool RunSyncTemporaryRevisionDate { get; set; } = true;

    /// <summary>
    /// Tag removal is skipped while this is blank, even when RunRemoveInvalidTags is on.
    /// </summary>
    [VELDELIASetting(SettingScope.Default)]
    public string TagFilterString { get; set; } = string.Empty;
}
