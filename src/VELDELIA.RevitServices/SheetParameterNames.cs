/*
 * Holds the parameter names used on sheets and title blocks as constants, so every caller uses the
 * same spelling.
 */
namespace VELDELIA.RevitServices;

/// <summary>
/// 図面シートのパラメータ名。
/// </summary>
public static class SheetParameterNames
{
    /// <summary>
    /// Written as one word, unlike the other names, so keep this exact spelling.
    /// </summary>
    public const string PaperSize = "Papersize";

    /// <summary>
    /// This is the sheet-side scale; TitleblockScale below holds the one on the title block family.
    /// </summary>
    public const string Scale = "Drawing scale";

    public const string Preliminary = "Preliminary";

    public const string DrawnBy = "Drawn By";

    public const string CheckedBy = "Checked By";

    public const string ApprovedBy = "Approved By";

    public const string ProjectTeam = "Project Team";

    public const string ProjectApprover = "Project Approver";

    public const string SheetsApprovedGlobal = "Sheets Approved for Delivery";

    /// <summary>枠ファミリ側の縮尺パラメータ</summary>
    public const string TitleblockScale = "Titleblock_scale";
}
