using VELDELIA.Settings;

namespace VELDELIA.RevitServices;

/// <summary>
/// Per-app settings for the multi-rule element selection filter.
/// </summary>
public class SelectionFilterSettings
{
    [VELDELIASetting] public bool IsEnabled { get; set; }
    /// <summary>
    /// Stored by name rather than id.
    /// </summary>
    [VELDELIASetting] public List<string> SelectedCategoryNames { get; set; } = new();
    [VELDELIASetting] public List<ParameterRule> Rules { get; set; } = new();
}

/// <summary>One filter rule. Rules are AND-combined.</summary>
public class ParameterRule
{
    public string ParameterName { get; set; } = "";
    /// <summary>
    /// Stored as text. Defaults to "Contains", one of the ParameterMatchOperator names.
    /// </summary>
    public string Operator      { get; set; } = "Contains";
    public string Value         { get; set; } = "";
}

/// <summary>
/// Comparison operator offered in the UI.
/// </summary>
public enum ParameterMatchOperator
{
    /// <summary>
    /// Every member compares case-insensitively.
    /// </summary>
    Equals,
    DoesNotEqual,
    Contains,
    DoesNotContain,
    MatchesRegex,
    DoesNotMatch
}
