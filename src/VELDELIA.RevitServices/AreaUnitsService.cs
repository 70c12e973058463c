/*
 * Lists area schemes and area parameter names to choose from, then splits each shared area's net
 * area among the areas that list it as an entrance or common room, and writes the results back.
 * DistributeAreas reads the qualifying areas of one scheme into AreaEntry rows. It builds one
 * aggregate row for each distinct entrance code and each distinct common-room code, and counts how
 * many other areas share each one. Each sharer then gets its portion added to its own area. Shared
 * source areas end at zero with the configured marker text. All computation happens in memory, so
 * the document is only changed inside the final transaction.
 */
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using VELDELIA.Infrastructure;


namespace VELDELIA.RevitServices;

/// <summary>Distributes net areas across apartments, entrances and common rooms.</summary>
public class AreaUnitsService : IAreaUnitsService, IRegisterAsService
{
    /// <summary>Names of all area schemes, sorted.</summary>
    public IList<string> GetAreaSchemes(Document doc) =>
        new FilteredElementCollector(doc).OfClass(typeof(AreaScheme)).Cast<AreaScheme>()
            .Select(s => s.Name).OrderBy(n => n).ToList();

    /// <summary>Every non-empty parameter name over area elements.</summary>
    public IList<string> GetAreaParameterNames(Document doc)
    {
        // The set drops names repeated across areas; names come from every area in the document,
        // whatever its scheme.
        var names = new HashSet<string>();
        var areas = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Areas).WhereElementIsNotElementType().ToElements();
        foreach (var el in areas)
            foreach (Parameter p in el.Parameters)
                if (p.Definition is not null) names.Add(p.Definition.Name);
        return names.OrderBy(n => n).ToList();
    }

    /// <summary>Computes the distributed areas and writes them in one transaction inside
    /// one transaction group.</summary>
    public AreaUnitsResult DistributeAreas(Document doc, AreaUnitsSettings settings)
    {
        var result = new AreaUnitsResult();

        // Abort when parameter names collide.
        string[] chosen = [settings.ApartmentNumberParameter, settings.EntranceNumberParameter,
            settings.CommonRoomNumberParameter, settings.DistributedAreaParameter, settings.DistributedAreaTextParameter];
        // If two of the five names match, Distinct returns four, so the run stops before any area
        // is read.
        if (chosen.Distinct().Count() != chosen.Length)
        {
            result.Warnings.Add("Some parameters are configured identically — aborting.");
            // AreasProcessed and AreasWritten stay 0 on this path.
            return result;
        }

        // An unknown scheme name yields no areas; the run still opens and commits the transaction
        // with nothing written.
        var areas = CollectAreasByScheme(doc, settings.AreaScheme);

        // Collect area data for areas that carry both the entrance and the
        // common-room parameter.
        var dataList = new List<AreaEntry>();
        foreach (Area area in areas)
        {
            try
            {
                // A missing entrance or common-room parameter returns null and skips the area
                // without a warning; a blank value gives an empty list and keeps it.
                var entrances = SplitCsvParameter(area, settings.EntranceNumberParameter);
                if (entrances is null) continue;
                var rooms = SplitCsvParameter(area, settings.CommonRoomNumberParameter);
                if (rooms is null) continue;

                // ApartmentNumber falls back to an empty string when its parameter is missing;
                // later matching uses this number to tell an entrance or common room from its
                // sharers. Area values are in Revit internal units.
                dataList.Add(new AreaEntry
                {
                    Id = area.Id,
                    ApartmentName = area.Name,
                    ApartmentNumber = area.LookupParameter(settings.ApartmentNumberParameter)?.AsString() ?? string.Empty,
                    Area = area.Area,
                    DistributedArea = area.Area,
                    DistributedAreaText = area.Area.ToString(),
                    Entrances = entrances,
                    CommonRooms = rooms,
                });
            }
            catch (Exception ex)
            {
                // An exception while reading one area drops only that area, and the loop goes on.
                result.Warnings.Add($"Area {area.Id}: {ex.Message}");
            }
        }

        // Counts only areas that reached dataList, not every area of the scheme.
        result.AreasProcessed = dataList.Count;

        // Empty codes from a value such as "A,,B" are dropped for entrances only; common-room
        // codes are taken as they are.
        var allEntrances = dataList.SelectMany(a => a.Entrances)
            .Where(s => !string.IsNullOrEmpty(s)).Distinct().ToList();
        var allCommonRooms = dataList.SelectMany(a => a.CommonRooms).Distinct().ToList();

        // Each aggregate row holds its code both as ApartmentNumber and as its single list entry,
        // so index 0 exists in every later lookup.
        var apartments = allEntrances
            .Select(n => new AreaEntry { ApartmentNumber = n, Entrances = new List<string> { n } }).ToList();
        var commonEntities = allCommonRooms
            .Select(n => new AreaEntry { ApartmentNumber = n, CommonRooms = new List<string> { n } }).ToList();

        // Stack identical-apartment areas and count divisions.
        foreach (var apt in apartments)
            foreach (var src in dataList)
                if (src.Entrances.Contains(apt.Entrances[0]))
                {
                    // An area whose number equals the entrance code is the entrance itself: its
                    // area is added in, and several such areas stack. Every other listing area is
                    // one sharer. Example: entrance E1 of 30, listed by itself and by apartments A
                    // and B, ends with Area 30 and Division 2.
                    if (src.ApartmentNumber == apt.ApartmentNumber)
                    {
                        apt.Area += src.Area;
                        apt.NumberOfIdenticalAreas++;
                    }
                    else
                    {
                        apt.Division++;
                    }
                }

        foreach (var common in commonEntities)
        {
            foreach (var src in dataList)
            {
                if (!src.CommonRooms.Contains(common.CommonRooms[0])) continue;
                // An area whose number equals its first listed entrance is itself an entrance, so
                // it is not counted as a sharer of the common room.
                if (src.ApartmentNumber == common.ApartmentNumber)
                {
                    // The common room's own area also brings the entrances it lists.
                    common.Area += src.Area;
                    // common.Entrances starts empty, so only entrances listed on the common room's
                    // own areas pull entrance shares into it below.
                    common.Entrances.AddRange(src.Entrances);
                    common.NumberOfIdenticalAreas++;
                }
                else if (src.Entrances.Count == 0 || src.ApartmentNumber != src.Entrances[0])
                {
                    // Example: common room C of 20, listed by A and B, gets Division 2; entrance
                    // E1 listing C is not counted.
                    common.Division++;
                }
            }

            // Add the divided area of each entrance this common room lists.
            foreach (var apt in apartments)
                if (common.Entrances.Count > 0 && common.Entrances.Contains(apt.Entrances[0]) && apt.Division > 0)
                    common.Area += apt.Area / apt.Division;
        }

        // Planning: each area collects the shares it claims.
        foreach (var area in dataList)
        {
            // Each area starts from its own raw area before shares are added.
            area.DistributedArea = area.Area;

            foreach (var row in apartments)
                if (area.Entrances.Contains(row.Entrances[0]))
                {
                    // The entrance is zeroed and marked only when it has sharers; with none, it
                    // keeps its own area. In the E1 example, A of 50 ends at 50 + 30/2 = 65 and B
                    // of 40 at 55.
                    if (area.ApartmentNumber == row.Entrances[0])
                    {
                        if (row.Division >= 1)
                        {
                            area.DistributedArea = 0;
                            area.DistributedAreaText = settings.DistributedText;
                        }
                    }
                    else if (row.Division > 0)
                    {
                        area.DistributedArea += row.Area / row.Division;
                    }
                }

            foreach (var cr in commonEntities)
            {
                if (!area.CommonRooms.Contains(cr.CommonRooms[0])) continue;
                // A common room without sharers takes cr.Area, which already holds any entrance
                // shares. Its text is not the marker, so the square-metre text below replaces it.
                if (area.ApartmentNumber == cr.CommonRooms[0])
                {
                    if (cr.Division < 1) { area.DistributedArea = cr.Area; area.DistributedAreaText = cr.Area.ToString(); }
                    else { area.DistributedArea = 0; area.DistributedAreaText = settings.DistributedText; }
                }
                else if (cr.Division > 0 && (area.Entrances.Count == 0 || area.ApartmentNumber != area.Entrances[0]))
                {
                    // Shares add up across every entrance and common room the area lists; an
                    // entrance is no sharer of a common room, as in its division above.
                    area.DistributedArea += cr.Area / cr.Division;
                }
            }

            // Text for rows that stayed unmarked: 0 area becomes the marker, otherwise
            // converted internal → square metres and rounded.
            if (area.DistributedAreaText != settings.DistributedText)
            {
                // A source area of exactly 0 is also marked, even when shares were added to it.
                if (area.Area == 0)
                {
                    area.DistributedArea = 0;
                    area.DistributedAreaText = settings.DistributedText;
                }
                else
                {
                    // Converts from internal units (square feet); with Precision 1, 12.345 square
                    // metres prints "12.3m²".
                    var sqm = UnitUtils.ConvertFromInternalUnits(area.DistributedArea, UnitTypeId.SquareMeters);
                    area.DistributedAreaText = Math.Round(sqm, settings.Precision) + "m²";
                }
            }
        }

        // One Transaction inside one TransactionGroup.
        using var transactionGroup = new TransactionGroup(doc, "VELDELIA: distribute area units");
        // Assimilate later merges the inner transaction into a single undo entry.
        transactionGroup.Start();
        using (var tr = new Transaction(doc, "VELDELIA: write distributed areas"))
        {

            tr.Start();
            // Each row's failure is recorded and skipped, so the other rows are still written.
            foreach (var area in dataList)
            {
                var el = doc.GetElement(area.Id);
                var distParam = el.LookupParameter(settings.DistributedAreaParameter);
                var distTextParam = el.LookupParameter(settings.DistributedAreaTextParameter);

                // A missing or read-only target adds a warning naming the apartment number, and
                // the row does not count toward AreasWritten.
                if (distParam is null || distTextParam is null || distParam.IsReadOnly || distTextParam.IsReadOnly)
                {
                    result.Warnings.Add($"Area {area.ApartmentNumber}: distributed parameter missing or read-only.");
                    continue;
                }
                // AreasWritten rises only when both Set calls finish; if the text fails after the
                // number was set, the number stays.
                try { distParam.Set(area.DistributedArea); distTextParam.Set(area.DistributedAreaText); result.AreasWritten++; }
                catch (Exception ex) { result.Warnings.Add($"Area {area.ApartmentNumber}: {ex.Message}"); }
            }
            // Commit runs even when some rows failed, so the successful writes are kept.
            tr.Commit();
        }

        transactionGroup.Assimilate();
        return result;
    }

    /// <summary>Areas that belong to the scheme with the given name; empty when no
    /// scheme has that name.</summary>
    private static IList<Element> CollectAreasByScheme(Document doc, string schemeName)
    {
        // The first scheme with an exactly matching name is used.
        var scheme = new FilteredElementCollector(doc).OfClass(typeof(AreaScheme)).Cast<AreaScheme>()
            .FirstOrDefault(s => s.Name == schemeName);
        if (scheme is null) return new List<Element>();

        // Areas are matched on scheme id; areas without a scheme fall out.
        return new FilteredElementCollector(doc)
            .OfCategory(BuiltInCategory.OST_Areas).WhereElementIsNotElementType()
            .Cast<Area>()
            .Where(a => a.AreaScheme?.Id == scheme.Id)
            .Cast<Element>().ToList();
    }



    /// <summary>Splits a parameter value on ',' after removing all whitespace —
    /// "U5-01, U5-02" → [U5-01, U5-02]. Null when the parameter is absent, empty
    /// when the value is blank.</summary>
    private static List<string>? SplitCsvParameter(Element el, string paramName)
    {
        // Null and empty mean different things: null makes DistributeAreas skip the area, while an
        // empty list keeps it with no codes.
        var p = el.LookupParameter(paramName);
        if (p is null) return null;
        var text = p.AsString();
        if (string.IsNullOrWhiteSpace(text)) return new List<string>();
        // Whitespace inside a code is removed too, so "U5 01" becomes "U501".
        return Regex.Replace(text, @"\s", "").Split(',').ToList();
    }

    /// <summary>
    /// Used both for per-area rows read from Revit and for aggregate rows per code; only aggregate
    /// rows fill Division and NumberOfIdenticalAreas.
    /// </summary>
    private class AreaEntry
    {
        public ElementId Id { get; set; } = ElementId.InvalidElementId;
        public string ApartmentName { get; set; } = "";
        public string ApartmentNumber { get; set; } = "";
        public double Area { get; set; }
        public double DistributedArea { get; set; }
        public string DistributedAreaText { get; set; } = "";
        public List<string> Entrances { get; set; } = new();
        public List<string> CommonRooms { get; set; } = new();
        /// <summary>
        /// Number of other areas that share this row's area.
        /// </summary>
        public int Division { get; set; }
        /// <summary>
        /// Number of source areas stacked into this aggregate row.
        /// </summary>
        public int NumberOfIdenticalAreas { get; set; }
    }
}
