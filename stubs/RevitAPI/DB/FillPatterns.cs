// Revit stand-in (RevitAPI): fill patterns made of grids, and the elements that hold them (names unique per target).
namespace Autodesk.Revit.DB
{
    public enum FillPatternTarget { Drafting, Model }
    public enum FillPatternHostOrientation { ToView, ToHost }

    public class FillGrid
    {
        private IList<double> _segments = new List<double>();
        public UV Origin { get; set; } = new UV(0, 0);
        public double Angle { get; set; }
        public double Offset { get; set; }
        public double Shift { get; set; }
        public IList<double> GetSegments() => _segments;
        public void SetSegments(IList<double> segments) => _segments = segments.ToList();
    }

    public class FillPattern
    {
        private IList<FillGrid> _grids = new List<FillGrid>();

        public FillPattern(string name, FillPatternTarget target, FillPatternHostOrientation hostOrientation)
        {
            Name = name;
            Target = target;
            HostOrientation = hostOrientation;
        }

        public string Name { get; }
        public FillPatternTarget Target { get; }
        public FillPatternHostOrientation HostOrientation { get; }
        public IList<FillGrid> GetFillGrids() => _grids;
        public void SetFillGrids(IList<FillGrid> fillGrids) => _grids = fillGrids.ToList();
    }

    public class FillPatternElement : Element
    {
        private FillPattern _pattern;

        private FillPatternElement(Document document, FillPattern pattern) : base(document)
        {
            _pattern = pattern;
            Name = pattern.Name;
        }

        public FillPattern GetFillPattern() => _pattern;

        public void SetFillPattern(FillPattern fillPattern)
        {
            Document.RequireTransaction();
            var old = _pattern;
            _pattern = fillPattern;
            Document.Record(() => _pattern = old);
        }

        public static FillPatternElement GetFillPatternElementByName(Document document, FillPatternTarget target, string name) =>
            document.Elements.OfType<FillPatternElement>().FirstOrDefault(e => e.Name == name && e._pattern.Target == target);

        public static FillPatternElement Create(Document document, FillPattern fillPattern)
        {
            document.RequireTransaction();
            if (document.Elements.OfType<FillPatternElement>().Any(e => e.Name == fillPattern.Name && e._pattern.Target == fillPattern.Target))
                throw new Exceptions.ArgumentException($"A fill pattern named '{fillPattern.Name}' already exists.");
            return new FillPatternElement(document, fillPattern);
        }
    }
}
