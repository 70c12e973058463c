// Revit stand-in (RevitAPI): a schedule lists the instances of one category, one row per element and one column
// per field (a parameter name). Its header section holds the title; its body starts with the field names.
namespace Autodesk.Revit.DB
{
    public enum SectionType { None, Header, Body, Summary, Footer }

    public enum ExportTextQualifier { None, Quote, DoubleQuote }

    public class ViewScheduleExportOptions
    {
        public string FieldDelimiter { get; set; } = "\t";
        public ExportTextQualifier TextQualifier { get; set; } = ExportTextQualifier.DoubleQuote;
    }

    public class TableSectionData
    {
        internal TableSectionData(int rows, int columns) { NumberOfRows = rows; NumberOfColumns = columns; }
        public int NumberOfRows { get; }
        public int NumberOfColumns { get; }
    }

    public class TableData
    {
        private readonly ViewSchedule _schedule;
        internal TableData(ViewSchedule schedule) { _schedule = schedule; }
        public TableSectionData GetSectionData(SectionType sectionType) =>
            new TableSectionData(_schedule.Rows(sectionType).Count, _schedule.Fields.Count);
    }

    public class ViewSchedule : View
    {
        /// <summary>Stand-in only: a schedule of the <paramref name="category"/> instances showing <paramref name="fields"/>.</summary>
        public ViewSchedule(Document document, string name, BuiltInCategory category, params string[] fields) : base(document, ViewType.Schedule)
        {
            Category = Category.Of(BuiltInCategory.OST_Schedules);
            ScheduledCategory = category;
            Fields = fields;
            Name = name;
        }

        internal BuiltInCategory ScheduledCategory { get; }
        internal IList<string> Fields { get; }

        public TableData GetTableData() => new TableData(this);

        public string GetCellText(SectionType sectionType, int row, int column)
        {
            var rows = Rows(sectionType);
            if (row < 0 || row >= rows.Count || column < 0 || column >= Fields.Count)
                throw new Exceptions.ArgumentException("The cell is outside the section.");
            return rows[row][column];
        }

        /// <summary>Writes the title, the field names and the rows into <paramref name="folder"/>/<paramref name="name"/>.</summary>
        public bool Export(string folder, string name, ViewScheduleExportOptions options)
        {
            var q = options.TextQualifier switch { ExportTextQualifier.Quote => "'", ExportTextQualifier.DoubleQuote => "\"", _ => "" };
            var lines = Rows(SectionType.Header).Concat(Rows(SectionType.Body))
                .Select(r => string.Join(options.FieldDelimiter, r.Select(c => q + c + q)));
            File.WriteAllLines(Path.Combine(folder, name), lines);
            return true;
        }

        internal List<string[]> Rows(SectionType section)
        {
            string[] Row(Func<string, string> cell) => Fields.Select(cell).ToArray();
            // Rows follow collector order with no sorting, grouping or filtering, which a Revit
            // schedule applies from its definition; summary and footer stay empty.
            return section switch
            {
                SectionType.Header => new List<string[]> { Row(f => f == Fields[0] ? Name : "") },
                SectionType.Body => new[] { Row(f => f) }.Concat(new FilteredElementCollector(Document)
                    .OfCategory(ScheduledCategory).WhereElementIsNotElementType()
                    .Select(e => Row(f => e.LookupParameter(f)?.AsValueString() ?? ""))).ToList(),
                _ => new List<string[]>(),
            };
        }
    }
}
