/*
 * Revit elements held as plain data: a base class with ids, names and four parameter dictionaries,
 * plus sheet, view, type and schedule subclasses that add their own text and flag fields.
 * AllParameters chains the four dictionaries, and IsModified reads through it, so setting
 * IsUpdated on any parameter marks its element modified.
 */
namespace VELDELIARevitElement
{
    /// <summary>A Revit element as plain data: its id, names and parameters sorted by kind (keyed by parameter name).</summary>
    public class VELDELIARevitElement
    {
        public long Id { get; set; }
        public string UniqueId { get; set; } = "";
        public string Name { get; set; } = "";
        public string Category { get; set; } = "";

        /// <summary>
        /// The dictionaries cannot be replaced, only filled in place. Nothing stops one name from
        /// appearing in two of them.
        /// </summary>
        public Dictionary<string, VELDELIARevitParameter> TextParameters { get; } = new();
        public Dictionary<string, VELDELIARevitParameter> IntegerParameters { get; } = new();
        public Dictionary<string, VELDELIARevitParameter> NumberParameters { get; } = new();
        public Dictionary<string, VELDELIARevitParameter> YesNoParameters { get; } = new();

        public IEnumerable<VELDELIARevitParameter> AllParameters =>
            TextParameters.Values.Concat(IntegerParameters.Values).Concat(NumberParameters.Values).Concat(YesNoParameters.Values);

        /// <summary>
        /// Worked out again on every read, with no cached result. False when all four dictionaries
        /// are empty.
        /// </summary>
        public bool IsModified => AllParameters.Any(p => p.IsUpdated);
    }

    public class VELDELIARevitSheet : VELDELIARevitElement
    {
        public string SheetNumber { get; set; } = "";
        public string SheetName { get; set; } = "";
        public string IssueDate { get; set; } = "";
        public string RevisionDate { get; set; } = "";
        public string CurrentRevision { get; set; } = "";
        public string PaperSize { get; set; } = "";
        public string Scale { get; set; } = "";
    }

    public class VELDELIARevitView : VELDELIARevitElement
    {
        public string ViewType { get; set; } = "";
        public string Scale { get; set; } = "";
        public bool IsTemplate { get; set; }
    }

    public class VELDELIARevitType : VELDELIARevitElement
    {
        public string BuiltInCategory { get; set; } = "";
        public string FamilyName { get; set; } = "";
        public string TypeName { get; set; } = "";
    }

    public class VELDELIARevitSchedule : VELDELIARevitElement
    {
        public bool IsTemplate { get; set; }
    }
}
