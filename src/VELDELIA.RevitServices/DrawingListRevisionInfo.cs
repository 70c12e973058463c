namespace VELDELIA.RevitServices;

/// <summary>
/// Revision information for a drawing list (e.g. VELDELIA_draw, VELDELIA_PDF).
/// </summary>
public class DrawingListRevisionInfo
{
    /// <summary>List name, e.g. VELDELIA_draw or VELDELIA_PDF.</summary>
    public string ListName { get; set; } = string.Empty;

    /// <summary>Document date, the value of the list's Project Information parameter.</summary>
    public string DocumentDate { get; set; } = string.Empty;

    /// <summary>Revision date, the value of the list's Project Information parameter.</summary>
    public string RevisionDate { get; set; } = string.Empty;

    /// <summary>Revision letter, the value of the list's Project Information parameter.</summary>
    public string Revision { get; set; } = "0";
}

/// <summary>
/// Parameter names for drawing list revision tracking in Project Information.
/// </summary>
public static class DrawingListParameterNames
{
    /// <summary>
    /// "VELDELIA_draw" gives "VELDELIA_draw_document_date"; the list name is used unchanged, so it
    /// must match the Project Information parameter names exactly.
    /// </summary>
    public static string DocumentDate(string listName) => $"{listName}_document_date";

    public static string RevisionDate(string listName) => $"{listName}_revision_date";

    /// <summary>
    /// Gives a name such as "VELDELIA_PDF_revision".
    /// </summary>
    public static string Revision(string listName) => $"{listName}_revision";
}
