/*
 * Turns detail lines picked in the active Revit view into a repeating fill pattern. CreatePattern
 * splits the picked curves into boundary points and pattern segments. FindBoundary reduces the
 * points to one tile rectangle, and only segments inside that tile are kept. Each kept segment is
 * snapped to horizontal, vertical, or a diagonal that lands on a tile-grid corner from
 * ExpandBoundary, and is duplicated where it spans several tiles. BuildPatternLines then turns the
 * segments into origin, shift, offset and pens in feet, which are saved as a model
 * FillPatternElement and as a millimetre .pat file. PatternSegment.Partner carries the repeat
 * source from snapping to pen building, so these steps must run in this order.
 */
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using VELDELIA.Infrastructure;

namespace VELDELIA.RevitServices;

/// <summary>
/// A straight line between two points. Its deltas, length and angle are computed once in the
/// constructor and rounded to 9 decimals, so later changes to Min or Max do not update them. It
/// also holds its 1-based tile-grid position and the Partner that sets its repeat length.
/// </summary>
internal class PatternSegment
{
    public PatternPoint Min { get; set; }
    public PatternPoint Max { get; set; }

    public double LengthX { get; set; }
    /// <summary>
    /// LengthY is negative when Max lies below Min; for example Min (0,1) and Max (2,0) give
    /// LengthY -1 and an angle of about -26.6 degrees.
    /// </summary>
    public double LengthY { get; set; }
    public double DistanceBetweenPoints { get; set; }
    public double AngleRadians { get; set; }
    public double AngleDegrees { get; set; }

    /// <summary>
    /// Setting the angle here keeps radians and degrees in step; the degrees, rounded to 7
    /// decimals, are what the .pat row writes.
    /// </summary>
    public double InputAngleRadians
    {
        set
        {
            AngleRadians = value;
            AngleDegrees = Math.Round(value * 180.0 / Math.PI, 7);
        }
    }

    public int XPosition { get; set; }
    public int YPosition { get; set; }

    public PatternLinestyle Linestyle { get; set; }

    /// <summary>
    /// Sets how far the dash pattern repeats along this line: the boundary for horizontal, vertical
    /// and continuous lines, or the matched tile-grid segment for other diagonals.
    /// </summary>
    public PatternSegment Partner { get; set; }

    public PatternSegment(PatternPoint min, PatternPoint max)
    {
        Min = min;
        Max = max;
        LengthX = Math.Round(max.X - min.X, 9);
        LengthY = Math.Round(max.Y - min.Y, 9);
        DistanceBetweenPoints = Math.Round(Math.Sqrt(
            (max.X - min.X) * (max.X - min.X) + (max.Y - min.Y) * (max.Y - min.Y)), 9);
        // Atan2 of the rounded deltas; since Min has the lower X, angles fall in -90..90 degrees,
        // or exactly 90 for vertical lines.
        InputAngleRadians = Math.Round(Math.Atan2(LengthY, LengthX), 9);
    }

    /// <summary>
    /// The constructor recomputes lengths and angle from the cloned points, then InputAngleRadians
    /// copies the stored angle back so a snapped angle survives; Partner refers to the same segment
    /// as the original's.
    /// </summary>
    public PatternSegment Clone()
    {
        return new PatternSegment(Min.Clone(), Max.Clone())
        {
            XPosition = XPosition,
            YPosition = YPosition,
            Partner = Partner,
            Linestyle = Linestyle,
            InputAngleRadians = AngleRadians
        };
    }
}

/// <summary>
/// One row of a pattern definition, with all lengths in feet: angle, origin relative to the tile's
/// min corner, shift along the line, offset between parallel copies, and pens, where positive
/// strokes are dashes and negative strokes are gaps.
/// </summary>
internal class PatternLine
{
    public double AngleRadian { get; set; }
    public double AngleDegrees { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
    public double Shift { get; set; }
    public double Offset { get; set; }
    public IList<PatternPen> Pens { get; set; }

    public PatternLine(
        double angleRad,
        double angleDeg,
        double x,
        double y,
        double shift,
        double offset,
        IList<PatternPen> pens)
    {
        AngleRadian = angleRad;
        AngleDegrees = angleDeg;
        X = x;
        Y = y;
        Shift = shift;
        Offset = offset;
        Pens = pens;
    }
}

internal class PatternData
{
    public string Name { get; set; }
    public IList<PatternLine> Lines { get; set; }
    public bool IsModelPattern { get; set; }

    public string TypeOfPattern => IsModelPattern ? "MODEL" : "DRAFTING";
    /// <summary>
    /// The unit is fixed, and WritePatFile passes every length through FeetToMm so the written
    /// numbers match this header.
    /// </summary>
    public string Units => "MM";

    public PatternData(string name, IList<PatternLine> lines, bool isModelPattern = true)
    {
        Name = name;
        Lines = lines;
        IsModelPattern = isModelPattern;
    }
}

/// <summary>
///     Allows selection of only DetailCurve elements of the lines category (category ID -2000051).
/// </summary>
internal sealed class DetailLineSelectionFilter : ISelectionFilter
{
    public bool AllowElement(Element el)
    {
        if (el == null) return false;
        var categoryId = el.Category?.Id?.Value;
        // An element without a category yields a null id, which never equals the OST_Lines value,
        // so it is rejected.
        return categoryId == (long)BuiltInCategory.OST_Lines && el is DetailCurve;
    }

    public bool AllowReference(Autodesk.Revit.DB.Reference reference, XYZ position)
    {
        // Rejecting every sub-element reference means only whole elements can be picked.
        return false;
    }
}

public class PatternService : IPatternService, IRegisterAsService
{
    /// <summary>
    /// Angle tolerance: within this of zero a segment counts as horizontal. ThresholdRadianInverted
    /// equals Degrees90InRadians minus this value, giving the same tolerance around ±90 degrees.
    /// AssignTilingPositions and BuildPatternLines use the same tests, so a snapped segment is
    /// classified alike in both.
    /// </summary>
    private const double ThresholdRadian = 0.00872664625995;
    private const double Degrees90InRadians = Math.PI / 2.0;
    private const double ThresholdRadianInverted = 1.5620696805349465;
    private const double MinLengthModel = 0.03125; // 3/8 inch in feet

    /// <summary>
    ///     Creates a FillPattern from picked detail curves; curves with "Boundary" in their line style name define the tile rectangle.
    ///     Registers the pattern in the Revit document and writes a .pat file to disk.
    /// </summary>
    public void CreatePattern(
        Autodesk.Revit.UI.UIApplication uiApp,
        Autodesk.Revit.DB.Document doc,
        string patternName,
        int precision)
    {
        // The name, blank input included, also names the Revit fill pattern and the .pat file.
        if (string.IsNullOrWhiteSpace(patternName))
            patternName = "VELDELIAPattern";

        var uiDoc = uiApp.ActiveUIDocument;

        IList<Autodesk.Revit.DB.Reference> refs;
        try
        {
            // Cancelling the pick throws OperationCanceledException, which ends the command with
            // nothing created or written.
            refs = uiDoc.Selection.PickObjects(
                ObjectType.Element,
                new DetailLineSelectionFilter(),
                "Pick detail lines — lines with 'Boundary' in style name define the rectangle");
        }
        catch (Autodesk.Revit.Exceptions.OperationCanceledException)
        {
            return;
        }

        var points = new List<PatternPoint>();
        var segments = new List<PatternSegment>();

        foreach (var r in refs)
        {
            if (doc.GetElement(r) is not CurveElement ce) continue;

            var curve = ce.GeometryCurve;
            var lineStyleName = ce.LineStyle.Name;
            var ep0 = curve.GetEndPoint(0);
            var ep1 = curve.GetEndPoint(1);

            // The test is a case-sensitive substring match, so a style named "Boundary Thin"
            // counts and "boundary" does not; boundary curves add only their endpoints.
            if (lineStyleName.Contains("Boundary"))
            {
                points.Add(new PatternPoint(ep0.X, ep0.Y, ep0.Z));
                points.Add(new PatternPoint(ep1.X, ep1.Y, ep1.Z));
            }
            else
            {
                var endPoints = new List<PatternPoint>
                {
                    new PatternPoint(ep0.X, ep0.Y, ep0.Z),
                    new PatternPoint(ep1.X, ep1.Y, ep1.Z)
                };

                // Ordering by X then Y makes Min the left end, so the angle lies in -90..90 degrees
                // and only near-vertical lines come close to +-90.
                var sorted = endPoints.OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
                var seg = new PatternSegment(sorted[0], sorted[1]);
                // The style name also picks dash, dash-dot or continuous pens for this segment.
                seg.Linestyle = ResolveLinestyle(lineStyleName);
                segments.Add(seg);
            }
        }

        // At least one boundary curve is needed; with just one, its two endpoints become the
        // tile's opposite corners.
        if (points.Count < 2)
        {
            MessageBox.Show(
                "No boundary lines found. Draw lines with 'Boundary' in their line style name to define the pattern tile rectangle.",
                "Create Pattern", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // Step 2: Find boundary from points
        var boundary = FindBoundary(points);

        // Step 3: Expand boundary into grid
        var expandedPoints = ExpandBoundary(boundary, precision);

        // Step 4: Prepare patternlines — filter to those within boundary
        segments = FilterWithinBoundary(boundary, segments);
        // Snapping must follow filtering because the grid positions it sets drive
        // CreateTilingDuplicates. precision must be at least 1 whenever a dashed diagonal is kept,
        // since snapping starts from the grid's first entry.
        AssignTilingPositions(segments, expandedPoints, boundary);
        var tiledExtra = CreateTilingDuplicates(segments, boundary);
        // Duplicates join the list before sorting, so each becomes a pattern line of its own.
        segments.AddRange(tiledExtra);

        // Step 5: Sort and build pattern lines
        segments = segments
            .OrderBy(s => s.Min.X)
            .ThenBy(s => s.Min.Y)
            .ToList();

        // The Min.X then Min.Y order above fixes the row order of the pattern.
        var patternLines = BuildPatternLines(segments, boundary);

        // Step 6: Create and save pattern
        var pattern = new PatternData(patternName, patternLines, isModelPattern: true);
        CreateRevitFillPattern(doc, pattern);

        // Step 7: Save .pat file
        var outputFolder = GetOutputFolder(doc, patternName);
        WritePatFile(outputFolder, pattern);

        MessageBox.Show(
            $"Pattern '{patternName}' created.\n.pat file saved to:\n{outputFolder}",
            "Create Pattern", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    //  Internal methods

    private static PatternSegment FindBoundary(IList<PatternPoint> points)
    {
        // For boundary lines with corners (0,0) and (2,1), Min is (0,0) and Max is (2,1), giving
        // LengthX 2 and LengthY 1; ties in X are broken by the lowest Y for Min and the highest Y
        // for Max.
        var min = points.OrderBy(p => p.X).ThenBy(p => p.Y).First();
        var max = points.OrderByDescending(p => p.X).ThenByDescending(p => p.Y).First();

        return new PatternSegment(min, max);
    }

    /// <summary>
    /// Builds a precision × precision grid of segments from the tile's Min corner to the Max corner
    /// moved by whole tiles, each tagged with its 1-based column and row. On a 2×1 tile with
    /// precision 2 the ends are (2,1), (2,2), (4,1) and (4,2), at about 26.6, 45, 14.0 and 26.6
    /// degrees. Precision 0 gives an empty list.
    /// </summary>
    private static List<PatternSegment> ExpandBoundary(PatternSegment boundary, int precision)
    {
        var result = new List<PatternSegment>();
        var xPos = boundary.Max.X;
        var xIdx = 1;

        for (var xI = 0; xI < precision; xI++)
        {
            var yPos = boundary.Max.Y;
            var yIdx = 1;

            for (var yI = 0; yI < precision; yI++)
            {
                var seg = new PatternSegment(
                    boundary.Min,
                    new PatternPoint(xPos, yPos, boundary.Max.Z))
                {
                    XPosition = xIdx,
                    YPosition = yIdx
                };
                result.Add(seg);
                yPos += boundary.LengthY;
                yIdx++;
            }

            xPos += boundary.LengthX;
            xIdx++;
        }

        return result;
    }

    /// <summary>
    /// A segment reaching outside the tile is dropped whole, not clipped.
    /// </summary>
    private static List<PatternSegment> FilterWithinBoundary(
        PatternSegment boundary,
        IList<PatternSegment> segments)
    {
        // Containment is tested on both endpoints, the lower and the upper one for a falling line too,
        // so a line touching the rectangle edge still passes.
        return segments.Where(s =>
            s.Min.X >= boundary.Min.X &&
            Math.Min(s.Min.Y, s.Max.Y) >= boundary.Min.Y &&
            s.Max.X <= boundary.Max.X &&
            Math.Max(s.Min.Y, s.Max.Y) <= boundary.Max.Y
        ).ToList();
    }

    /// <summary>
    /// Sets each segment's angle, grid position and Partner, which CreateTilingDuplicates and
    /// BuildPatternLines read.
    /// </summary>
    private static void AssignTilingPositions(
        IList<PatternSegment> segments,
        IList<PatternSegment> expandedPoints,
        PatternSegment boundary)
    {
        foreach (var segment in segments)
        {
            var angle = segment.AngleRadians;

            if (angle < ThresholdRadian && angle > -ThresholdRadian)
            {
                // Horizontal
                segment.InputAngleRadians = 0;
                segment.XPosition = 1;
                segment.YPosition = 1;
                segment.Partner = boundary;
            }
            else if (Math.Abs(angle) > ThresholdRadianInverted)
            {
                // Vertical (near 90 degrees): the line starts at its low end, as a 90 degree line runs upward.
                segment.InputAngleRadians = Degrees90InRadians;
                if (segment.Min.Y > segment.Max.Y) (segment.Min, segment.Max) = (segment.Max, segment.Min);
                segment.XPosition = 1;
                segment.YPosition = 1;
                segment.Partner = boundary;
            }
            else if (segment.Linestyle == PatternLinestyle.Continuous)
            {
                segment.XPosition = 1;
                segment.YPosition = 1;
                segment.Partner = boundary;
            }
            else
            {
                // Diagonal: snap angle and position to closest tile
                var absAngle = Math.Abs(angle);
                // The absolute angle is compared because grid angles lie between 0 and 90 when the
                // tile lengths are positive. Example: a 44-degree dashed line on a 2×1 tile with
                // precision 2 matches the (2,2) entry at 45 degrees, so it gets XPosition 1,
                // YPosition 2 and a 45-degree angle.
                var nearest = expandedPoints.First();
                var nearestDif = Math.Abs(absAngle - nearest.AngleRadians);

                foreach (var expanded in expandedPoints)
                {
                    var dif = Math.Abs(absAngle - expanded.AngleRadians);
                    if (dif < nearestDif)
                    {
                        nearestDif = dif;
                        nearest = expanded;
                        // The search stops early only when an improved match also lies within
                        // ThresholdRadian.
                        if (nearestDif < ThresholdRadian) break;
                    }
                }

                segment.YPosition = nearest.YPosition;
                segment.XPosition = nearest.XPosition;
                // The sign check keeps the angle of a falling ("\" shaped) line negative.
                segment.InputAngleRadians = angle < 0 ? -nearest.AngleRadians : nearest.AngleRadians;
                segment.Partner = nearest;
            }
        }
    }

    /// <summary>
    /// A rising diagonal snapped to column n &gt; 1 crosses n tiles, so n-1 copies are added,
    /// shifted by 1 to n-1 tile widths; falling lines use the row and the tile height instead. For
    /// example XPosition 3 on a 2-wide tile gives clones with Min.X raised by 2 and 4. Only Min
    /// moves, which BuildPatternLines reads as the origin.
    /// </summary>
    private static List<PatternSegment> CreateTilingDuplicates(
        IList<PatternSegment> segments,
        PatternSegment boundary)
    {
        var result = new List<PatternSegment>();

        foreach (var seg in segments)
        {
            if (seg.AngleRadians > 0 && seg.XPosition > 1)
            {
                for (int i = 1; i < seg.XPosition; i++)
                {
                    var clone = seg.Clone();
                    clone.Min.X += boundary.LengthX * i;
                    result.Add(clone);
                }
            }
            else if (seg.AngleRadians < 0 && seg.YPosition > 1)
            {
                for (int i = 1; i < seg.YPosition; i++)
                {
                    var clone = seg.Clone();
                    clone.Min.Y += boundary.LengthY * i;
                    result.Add(clone);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Converts each segment to one PatternLine in feet, choosing offset, shift and trailing gap by
    /// the same angle classes used for snapping.
    /// </summary>
    private static List<PatternLine> BuildPatternLines(
        IList<PatternSegment> segments,
        PatternSegment boundary)
    {
        var result = new List<PatternLine>();

        foreach (var segment in segments)
        {
            var pens = new List<PatternPen>();
            var shift = 0.0;

            // The line's origin, relative to the tile's min corner.
            var originX = Math.Round(Math.Abs(segment.Min.X - boundary.Min.X), 9);
            var originY = Math.Round(Math.Abs(segment.Min.Y - boundary.Min.Y), 9);
            var drawnPart = segment.DistanceBetweenPoints;
            var angleRad = segment.AngleRadians;

            if (segment.Linestyle == PatternLinestyle.DashDot)
            {
                // A 0.1 ft dash-dot line splits into two 0.05 parts, giving pens 0.05 and -0.05.
                var parts = DivideLength(drawnPart, MinLengthModel);
                for (int i = 0; i < parts.Count; i++)
                {
                    pens.Add(new PatternPen(i % 2 == 0 ? parts[i] : -parts[i]));
                }
            }
            else
            {
                pens.Add(new PatternPen(drawnPart));
            }

            double offset;
            // A horizontal line repeats one tile height up, and its gap fills the rest of the tile
            // width; 1.5 drawn on a 2-wide tile gives pens 1.5 and -0.5.
            if (angleRad < ThresholdRadian && angleRad > -ThresholdRadian)
            {
                // Horizontal
                offset = boundary.LengthY;
                pens.Add(new PatternPen(-(boundary.LengthX - drawnPart)));
            }
            else if (Math.Abs(angleRad) > ThresholdRadianInverted)
            {
                // Vertical
                offset = boundary.LengthX;
                pens.Add(new PatternPen(-(boundary.LengthY - drawnPart)));
            }
            else
            {
                var partner = segment.Partner;
                // The partner's length is the distance along the line before the pattern repeats.
                var partnerLength = Math.Sqrt(
                    partner.LengthX * partner.LengthX +
                    Math.Abs(partner.LengthY) * Math.Abs(partner.LengthY));
                if (segment.Linestyle == PatternLinestyle.Continuous)
                {
                    // For a continuous diagonal the partner is the boundary, so one dash of the
                    // tile diagonal with a zero gap draws it solid.
                    pens.Clear();
                    pens.Add(new PatternPen(partnerLength));
                    pens.Add(new PatternPen(0));
                }
                else
                {
                    pens.Add(new PatternPen(-(partnerLength - drawnPart)));
                }

                // Shift and offset split one tile step into its along-line and across-line parts:
                // rising lines use the vertical step (0, LengthY), falling lines the horizontal
                // step (LengthX, 0). At -45 degrees with LengthX 2, both come to about
                // 1.414213562.
                if (angleRad < 0)
                {
                    // Negative angle (crosses Y axis first)
                    shift = Math.Round(boundary.LengthX * Math.Sin(Degrees90InRadians + angleRad), 9);
                    offset = Math.Round(boundary.LengthX * Math.Cos(Degrees90InRadians + angleRad), 9);
                }
                else
                {
                    // Positive angle (crosses X axis first)
                    shift = Math.Round(boundary.LengthY * Math.Sin(angleRad), 9);
                    offset = Math.Round(boundary.LengthY * Math.Cos(angleRad), 9);
                }
            }

            // A DashDot line ends on a gap, which takes the tile's rest, so dash and gap alternate as a fill grid reads them.
            if (pens.Count > 2 && pens[^2].Stroke < 0)
            {
                pens[^2] = new PatternPen(pens[^2].Stroke + pens[^1].Stroke);
                pens.RemoveAt(pens.Count - 1);
            }

            result.Add(new PatternLine(
                angleRad,
                segment.AngleDegrees,
                originX,
                originY,
                shift,
                offset,
                pens));
        }

        return result;
    }

    //  Revit API: create FillPatternElement

    private static void CreateRevitFillPattern(Autodesk.Revit.DB.Document doc, PatternData pattern)
    {
        var fillPattern = new Autodesk.Revit.DB.FillPattern(
            pattern.Name,
            Autodesk.Revit.DB.FillPatternTarget.Model,
            Autodesk.Revit.DB.FillPatternHostOrientation.ToHost);

        var fillGrids = new List<Autodesk.Revit.DB.FillGrid>();

        foreach (var line in pattern.Lines)
        {
            // FillGrid segments are unsigned lengths read alternately as dash and space, so the
            // signs are dropped and the order of the pens carries their meaning.
            var segments = line.Pens
                .Select(p => Math.Abs(p.Stroke))
                .ToList();

            var grid = new Autodesk.Revit.DB.FillGrid
            {
                Origin = new Autodesk.Revit.DB.UV(line.X, line.Y),
                Angle = line.AngleRadian,
                Offset = line.Offset,
                Shift = line.Shift
            };
            grid.SetSegments(segments);
            fillGrids.Add(grid);
        }

        fillPattern.SetFillGrids(fillGrids);

        using var transaction = new Autodesk.Revit.DB.Transaction(doc, "Create Fill Pattern");
        transaction.Start();
        try
        {
            // A model pattern of that name is given the new grids, so the model matches the .pat file.
            var existing = Autodesk.Revit.DB.FillPatternElement.GetFillPatternElementByName(doc, Autodesk.Revit.DB.FillPatternTarget.Model, pattern.Name);
            if (existing != null) existing.SetFillPattern(fillPattern);
            else Autodesk.Revit.DB.FillPatternElement.Create(doc, fillPattern);
            transaction.Commit();
        }
        catch
        {
            // A failure leaves the model as it was: the transaction rolls back when disposed, and the
            // error reaches the caller, so no .pat file is written and no success is reported.
            throw;
        }
    }

    //  Writes the .pat format manually

    private static void WritePatFile(string folder, PatternData pattern)
    {
        // The folder is created if missing, and the file is overwritten rather than appended.
        Directory.CreateDirectory(folder);
        var filePath = Path.Combine(folder, pattern.Name + ".pat");

        using var sw = new StreamWriter(filePath, false, Encoding.UTF8);
        // The header names the format, unit, pattern and type before the rows, in this order.
        sw.WriteLine(";%VERSION=3.0");
        sw.WriteLine($";%UNITS={pattern.Units}");
        sw.WriteLine($"*{pattern.Name}");
        sw.WriteLine($";%TYPE={pattern.TypeOfPattern}");

        foreach (var line in pattern.Lines)
        {
            // Invariant culture keeps "." as the decimal mark so commas only separate fields; the
            // format keeps up to 10 decimals without trailing zeros.
            var penStrings = line.Pens.Select(p => FeetToMm(p.Stroke).ToString("0.##########", CultureInfo.InvariantCulture));
            var xMm = FeetToMm(line.X).ToString("0.##########", CultureInfo.InvariantCulture);
            var yMm = FeetToMm(line.Y).ToString("0.##########", CultureInfo.InvariantCulture);
            var shiftMm = FeetToMm(line.Shift).ToString("0.##########", CultureInfo.InvariantCulture);
            var offsetMm = FeetToMm(line.Offset).ToString("0.##########", CultureInfo.InvariantCulture);
            var penPart = string.Join(",", penStrings);

            // Each row reads angle in degrees, origin x and y, shift, offset, then the pens.
            sw.WriteLine($"{line.AngleDegrees.ToString("0.##########", CultureInfo.InvariantCulture)},{xMm},{yMm},{shiftMm},{offsetMm},{penPart}");
        }
    }

    //  Helpers

    private static PatternLinestyle ResolveLinestyle(string styleName)
    {
        // "Continuous" is checked first, so a name holding both words is continuous; any other
        // name falls back to plain dashes.
        if (styleName.Contains("Continuous")) return PatternLinestyle.Continuous;
        if (styleName.Contains("DashDot")) return PatternLinestyle.DashDot;
        return PatternLinestyle.Dash;
    }

    /// <summary>
    ///     Divides a segment into sub-parts for DashDot drawing.
    /// </summary>
    internal static List<double> DivideLength(double length, double minSegmentLength)
    {
        if (length <= 0 || minSegmentLength <= 0)
            throw new ArgumentException("Length and min segment length must be > 0");

        // Example: 0.1 ft with a 0.03125 minimum gives 3, reduced to 2 parts of 0.05; 0.05 ft
        // gives 1, reduced to 0, so the length stays one part.
        var partsNeeded = (int)(length / minSegmentLength);

        if (partsNeeded == 0) return new List<double> { length };

        // Ensure even number of parts
        if (partsNeeded % 2 != 0) partsNeeded--;
        if (partsNeeded == 0) return new List<double> { length };

        var baseLength = length / partsNeeded;
        var result = new List<double>(partsNeeded + 1);

        for (int i = 0; i < partsNeeded; i++)
            result.Add(baseLength);

        // Because baseLength divides length evenly, any remainder is rounding residue, and it is
        // added only above 1e-9.
        var remainder = length - (partsNeeded * baseLength);
        if (remainder > 1e-9)
            result.Add(remainder);

        return result;
    }

    private static double FeetToMm(double feet)
    {
        // Revit's internal unit is the foot, which is 304.8 mm.
        return feet * 304.8;
    }

    private static string GetOutputFolder(Autodesk.Revit.DB.Document doc, string patternName)
    {
        // Save .pat files in a subfolder next to the Revit document, or in My Documents if it is unsaved
        var basePath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        if (!string.IsNullOrEmpty(doc.PathName))
            basePath = Path.GetDirectoryName(doc.PathName) ?? basePath;

        // Every pattern shares this folder; WritePatFile names the file after the pattern.
        return Path.Combine(basePath, "VELDELIA", "Patterns");
    }
}
