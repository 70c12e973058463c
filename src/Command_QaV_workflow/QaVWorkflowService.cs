/*
 * Writes classification parameters onto Revit model elements and can create rooms from selected
 * floors. WriteParameters gathers target ids from design options, and optionally from the main
 * model, then runs a series of optional passes inside one transaction group, each in its own
 * transaction. The passes are: room containment for Baufeld and Flaechenkategorie,
 * intersection-based transfers from nurse call devices picked by their Comments value, area and
 * surface-material writes, and a final slab-shape reset. CreateRoomsFromFloors first makes walls
 * non-bounding and then places a room with boundary lines drawn from each selected floor's sketch.
 * Several geometry steps share one pattern: triangulate an upward face, keep the triangle
 * centroids that lie inside it, and pick the one nearest their mean as an interior point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using VELDELIA.Infrastructure;

namespace Command_QaV_workflow
{
    /// <summary>
    /// Holds no instance state; every method takes the document it works on and starts its own
    /// transactions, so callers must be in a context where Revit allows model changes.
    /// </summary>
    public class QaVWorkflowService : IQaVWorkflowService, IRegisterAsService
    {
        /// <summary>
        /// Tolerance shared by the upward-face test and the minimum solid volumes; with 1e-9, a
        /// normal of (1e-8, 0, 1) already fails the straight-up test.
        /// </summary>
        private const double _eps = 1.0e-9;

        /// <summary>
        /// Converts millimetres to Revit's internal feet: 500 mm gives 500 / 304.8 ≈ 1.6404 ft and
        /// 40500 mm gives about 132.87 ft.
        /// </summary>
        private static double FeetFromMm(double mm) { return mm / 304.8; }
        private static double CubicFeetFromCubicMeters(double m3) { return m3 / 0.028316846592; } // 1 m3 = 35.3147 ft3

        /// <summary>
        /// Passes run in the order written and each one sees what the earlier ones committed; the
        /// flags in p only switch passes on or off. The target id list is built once, before any
        /// transaction starts, and reused by every pass that works on targets.
        /// </summary>
        public void WriteParameters(Document doc, QaVWorkflowParameters p)
        {
            // Only these six categories count as targets; the same filter narrows both the
            // design-option members and the main-model collection.
            var analyzedCategoryFilter = new ElementMulticategoryFilter(
                new List<BuiltInCategory>
                {
                    BuiltInCategory.OST_Floors,
                    BuiltInCategory.OST_GenericModel,
                    BuiltInCategory.OST_Planting,
                    BuiltInCategory.OST_LightingFixtures,
                    BuiltInCategory.OST_Parking,
                    BuiltInCategory.OST_SpecialityEquipment
                });

            // Option members are reached in two hops below: from each design option set to its
            // dependent DesignOption elements, then to their dependents in the analysed
            // categories.
            var designOptionSets = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_DesignOptionSets)
                .WhereElementIsNotElementType();

            ICollection<ElementId> targetIds = new List<ElementId>();
            var designOptionsCatFilter = new ElementCategoryFilter(BuiltInCategory.OST_DesignOptions);

            foreach( Autodesk.Revit.DB.Element designOptionSet in designOptionSets )
            {
                ICollection<ElementId> dependentOptionIds = designOptionSet.GetDependentElements(designOptionsCatFilter);
                foreach( ElementId dependentId in dependentOptionIds )  // DesignOption(s) may contain PromotedDependencies of each DesignOption. We check whether it contains DesignOption elements
                {
                    Element designOptionElement = doc.GetElement(dependentId);
                    if( designOptionElement is DesignOption )
                    {
                        // Store ID of dependent elements of DesignOption element (when they are in the list of model categories we want to analyze)
                        foreach( ElementId memberId in designOptionElement.GetDependentElements(analyzedCategoryFilter) )
                        {
                            // Ids are appended here without a duplicate check; only the main-model
                            // merge below passes them through a set.
                            targetIds.Add(memberId);
                        }                           
                    }
                }
            }
            // The HashSet merges both sources and drops any id found more than once; the resulting
            // order follows the set's enumeration, not the order of discovery.
            if( p.IncludeMainModelElements )
            {
                var mainModelElements = new FilteredElementCollector(doc)
                    .WherePasses(analyzedCategoryFilter)
                    .WhereElementIsNotElementType()
                    .Select(e => e.Id);

                var set = new HashSet<ElementId>(targetIds);
                foreach( var id in mainModelElements )
                    set.Add(id);
                targetIds = set.ToList();
            }

            // Rooms are loaded once and searched in list order for every target in the Baufeld
            // pass, so the first room that contains the test point wins.
            var rooms = new FilteredElementCollector(doc)
                .WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_Rooms))
                .WhereElementIsNotElementType()
                .OfType<Room>()
                .ToList();              
            var nurseCallDevices = new FilteredElementCollector(doc)
                .WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_NurseCallDevices))
                .WhereElementIsNotElementType()
                .ToList();

            // A device is a source only when its Comments text equals the label exactly; a device
            // without that parameter yields null and is excluded, and one device can feed at most
            // one of the four lists.
            var realizationSources = nurseCallDevices.Where(e => e.LookupParameter("Comments")?.AsString() == "Realisierungsabschnitt").ToList();
            var subQuarterSources  = nurseCallDevices.Where(e => e.LookupParameter("Comments")?.AsString() == "Teilquartier").ToList();
            var streetNameSources  = nurseCallDevices.Where(e => e.LookupParameter("Comments")?.AsString() == "Strassenname").ToList();
            var projectNameSources = nurseCallDevices.Where(e => e.LookupParameter("Comments")?.AsString() == "Projektname").ToList();

            // Every transaction below is merged into a single undo step by Assimilate at the end;
            // the using declaration disposes the group when the method returns.
            using var tg = new TransactionGroup(doc, "WriteParameters");
            tg.Start();

            // Baufeld + Flaechenkategorie for all candidate target elements
            if( p.DoBaufeld )
            {
                // One transaction covers all targets. Geometry errors on floors are swallowed
                // inside the loop, but any other exception leaves the loop and skips Commit, so
                // the whole pass is rolled back when the transaction is disposed.
                using( Transaction t = new Transaction(doc, "Write Roomparameter") )
                {
                    try
                    {
                        t.Start();
                        foreach( ElementId id in targetIds )
                        {
                            Element element = doc.GetElement(id);

                            XYZ insertionPoint = null;

                            // A family instance is tested at its location point; one without a
                            // point location keeps a null insertion point and is classed as public
                            // below.
                            if( element is FamilyInstance fi )
                            {
                                if( fi.Location is LocationPoint locPoint )
                                {
                                    // X and Y are kept and Z is replaced by a fixed 40500 mm
                                    // (about 132.87 ft), so a room only matches if its volume
                                    // reaches that height at this plan position.
                                    insertionPoint = new XYZ(locPoint.Point.X, locPoint.Point.Y, FeetFromMm(40500.0));
                                }
                            }
                            else 
                            {
                                try
                                {
                                    // Targets that are neither family instances nor floors skip
                                    // this pass entirely and keep whatever Baufeld and
                                    // Flaechenkategorie they had.
                                    if( !(element is Floor floor) )
                                        continue;

                                    var validCenterPoints = new List<XYZ>();

                                    foreach( GeometryObject geomObj in floor.get_Geometry(new Options()) )
                                    {
                                        if( !(geomObj is Solid solid) )
                                            continue;

                                        foreach( Autodesk.Revit.DB.Face baseFace in solid.Faces )
                                        {
                                            // Only planar faces whose normal points straight up
                                            // are sampled, i.e. the floor's top surfaces.
                                            if( !(baseFace is PlanarFace face) || !IsVertical(face.FaceNormal, _eps) || !(face.FaceNormal.Z > 0) )
                                                continue;

                                            // Triangle centroids, each the mean of the triangle's
                                            // three vertices, act as sample points spread over the
                                            // face; a centroid is kept only if the face reports
                                            // its UV position as inside.
                                            Mesh mesh = face.Triangulate();

                                            for( int j = 0; j < mesh.NumTriangles; j++ )
                                            {
                                                MeshTriangle meshTriangle = mesh.get_Triangle(j);
                                                XYZ triangleCenter = new XYZ(
                                                    (meshTriangle.get_Vertex(0).X + meshTriangle.get_Vertex(1).X + meshTriangle.get_Vertex(2).X) / 3.0,
                                                    (meshTriangle.get_Vertex(0).Y + meshTriangle.get_Vertex(1).Y + meshTriangle.get_Vertex(2).Y) / 3.0,
                                                    (meshTriangle.get_Vertex(0).Z + meshTriangle.get_Vertex(1).Z + meshTriangle.get_Vertex(2).Z) / 3.0);

                                                if( face.IsInside(ConvertToUV(face, triangleCenter)) )
                                                    validCenterPoints.Add(triangleCenter);
                                            }
                                        }
                                    }

                                    if( validCenterPoints.Count > 0 )
                                    {
                                        // The chosen point is an actual sample on a top face,
                                        // which matters for L-shaped or holed floors where the
                                        // plain mean of the samples could fall outside the floor.
                                        XYZ best = FindMostCenterPoint(validCenterPoints);
                                        insertionPoint = new XYZ(best.X, best.Y, FeetFromMm(40500.0));
                                    }
                                }
                                catch
                                {
                                }
                            }

                            // Inside the first matching room, the target gets that room's Baufeld
                            // (empty if the room has none) and Privat; with no test point or no
                            // room it gets an empty Baufeld and Oeffentlich. Either way, any
                            // existing parameters are overwritten.
                            bool haveInside = false;
                            if( insertionPoint != null )
                            {
                                foreach( Room curRoom in rooms )
                                {
                                    if( curRoom.IsPointInRoom(insertionPoint) )
                                    {
                                        element.LookupParameter("Baufeld")?.Set(curRoom.LookupParameter("Baufeld")?.AsString() ?? "");
                                        haveInside = true;
                                        break;
                                    }
                                }
                            }

                            if( haveInside )
                                element.LookupParameter("Flaechenkategorie")?.Set("Privat");
                            else
                            {
                                element.LookupParameter("Baufeld")?.Set("");
                                element.LookupParameter("Flaechenkategorie")?.Set("Oeffentlich");
                            }
                        }
                        t.Commit();
                    }
                    catch { }
                }
            }

            // Optional: intersection-transfer targets (Flaechenkategorie untouched)
            if( p.DoRealiserungsPhase )
                TransferParameterToIntersectingElements(
                    doc,
                    "Realisierungsabschnitt",
                    "Write Realisierungsabschnitt",
                    realizationSources,
                    targetIds);

            // Each transfer call clears its parameter on all targets before writing it from its
            // own source list, so the four runs do not affect each other.
            if( p.DoProjektName )
                TransferParameterToIntersectingElements(
                    doc,
                    "Projektname",
                    "Write Projektname",
                    projectNameSources,
                    targetIds);

            if( p.DoTeilQuartier )
                TransferParameterToIntersectingElements(
                    doc,
                    "Teilquartier",
                    "Write Teilquartier",
                    subQuarterSources,
                    targetIds);

            if( p.DoStrassenname )
                TransferParameterToIntersectingElements(
                    doc,
                    "Strassenname",
                    "Write Strassenname",
                    streetNameSources,
                    targetIds);

            // Copies each floor's Area value into ProjizierteFlaeche as a raw double in internal
            // units (square feet); a floor without Area throws on AsDouble, and the inner catch
            // turns that into a skip.
            if( p.WriteProjectedArea )
            {
                var floors = new FilteredElementCollector(doc)
                    .WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_Floors))
                    .WhereElementIsNotElementType()
                    .ToList();
                using( Transaction t = new Transaction(doc, "transferArea") )
                {
                    try
                    {
                        t.Start();
                        foreach( Element floor in floors )
                        {
                            try
                            {
                                floor.LookupParameter("ProjizierteFlaeche")
                                     ?.Set(floor.LookupParameter("Area").AsDouble());
                            }
                            catch
                            {
                            }
                        }
                        t.Commit();
                    }
                    catch
                    {
                    }
                }
            }

            // Optional: Oberflaeche
            if( p.DoSurfaceMaterial )
            {
                using( Transaction t = new Transaction(doc, "Write surface material") )
                {
                    try
                    {
                        t.Start();
                        foreach( ElementId id in targetIds )
                        {
                            // An element whose type or name cannot be read is skipped; the others
                            // are still written.
                            try
                            {
                                Element element = doc.GetElement(id);

                                string TypeName = doc.GetElement(element.GetTypeId()).Name;
                                // Spaces around underscores are removed, the name is split into at
                                // most five parts, and the last part is written. 'A _ B_C' becomes
                                // 'A_B_C' and yields 'C'; 'a_b_c_d_e_f' yields 'e_f' because the
                                // fifth part keeps the rest. A name without underscores is written
                                // whole.
                                string[] TypeArray = Regex.Replace(TypeName, @"\s*_\s*", "_").Split(new char[] { '_' }, 5);
                                element.LookupParameter("Oberflaeche")?.Set(TypeArray.Last());
                            }
                            catch
                            {
                            }
                        }
                        t.Commit();
                    }
                    catch { }
                }
            }

            // Optional: nursecall areas
            if( p.DoAreaOnNurseCall )
            {
                // Each device gets its own transaction, so a failure on one device rolls back only
                // that device's value.
                foreach( Element ele in nurseCallDevices )
                {
                    using( Transaction t = new Transaction(doc, "Write nursecall area") )
                    {
                        try
                        {
                            t.Start();
                            double totalValue = 0.0;
                            // The value is the sum, over all of the device's solids, of each
                            // solid's best upward planar face area in square feet; a device with
                            // no solids gets 0.
                            foreach( Solid solid in GetSolids(ele) )
                            {
                                PlanarFace topFace = FindTopFace(solid);
                                if( topFace != null ) totalValue += topFace.Area;
                            }
                            ele.LookupParameter("ProjizierteFlaeche")?.Set(totalValue);
                            t.Commit();
                        }
                        catch { }
                    }
                }
            }

            // Optional: reset floor slab shapes last, to avoid intersection transfer skipping floors that were already reset
            if( p.ResetFloors )
            {
                var floors = new FilteredElementCollector(doc)
                    .WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_Floors))
                    .WhereElementIsNotElementType()
                    .OfType<Floor>()
                    .ToList();

                using( Transaction t = new Transaction(doc, "resetting floors") )
                {
                    try
                    {
                        t.Start();
                        // A null slab shape editor is skipped by the null-conditional call.
                        foreach( Floor floor in floors )
                            floor.GetSlabShapeEditor()?.ResetSlabShape();
                        t.Commit();
                    }
                    catch { }
                }
            }

            // Merges every committed pass above into one undo entry named WriteParameters; a pass
            // that was rolled back contributes nothing.
            tg.Assimilate();
        }

        /// <summary>
        /// Only floors whose Rhino Type or Oberflaeche text contains 'Rooms' (case-sensitive) are
        /// used. Wall room bounding is switched off first, so the new rooms are bounded by the
        /// lines drawn from the floor sketches rather than by walls.
        /// </summary>
        public void CreateRoomsFromFloors(Document doc)
        {
            var floorElements = new FilteredElementCollector(doc)
                .WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_Floors))
                .WhereElementIsNotElementType()
                .Where(e => e is Floor &&
                    (e.LookupParameter("Rhino Type")?.AsString()?.Contains("Rooms") == true ||
                     e.LookupParameter("Oberflaeche")?.AsString()?.Contains("Rooms") == true))
                .ToList();

            var allWalls = new FilteredElementCollector(doc)
                .WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_Walls))
                .WhereElementIsNotElementType()
                .ToList();

            using( TransactionGroup tg = new TransactionGroup(doc, "SetWallsNonBounding") )
            {
                tg.Start();

                using( Transaction t = new Transaction(doc, "SetRoomBounding") )
                {
                    try
                    {
                        t.Start();
                        foreach( Element wall in allWalls )
                        {
                            // Setting the parameter to 0 turns room bounding off; walls without it
                            // are skipped by the null check, and a failure on one wall does not
                            // stop the others.
                            try { wall.get_Parameter(BuiltInParameter.WALL_ATTR_ROOM_BOUNDING)?.Set(0); }
                            catch { }
                        }
                        t.Commit();
                    }
                    catch { }
                }

                // The wall change becomes its own undo step before room creation opens its own
                // group, so the two can be undone separately.
                tg.Assimilate();

                CreateRoomsFromFloorElements(doc, floorElements);
            }
        }

        // =====================================================================
        // Cleanup + set pass for intersection-based parameter transfer.
        //
        // Step 1: Clear the parameter on ALL candidate target elements. This
        //         ensures that elements which previously had the parameter
        //         but no longer qualify (e.g. moved outside any floor) don't
        //         keep a stale value.
        //
        // Step 2: Go through source elements and write the parameter to
        //         qualifying targets (floors with >= 90% volume overlap,
        //         family instances with a 500 mm cube centered at their
        //         location point overlapping the source).
        // =====================================================================
        private void TransferParameterToIntersectingElements(
            Document doc,
            string parameterName,
            string transactionName,
            IList<Element> sourceElements,
            ICollection<ElementId> targetIds)
        {
            // The id-based collector constructor rejects an empty id collection, so an empty
            // target list returns before the collector is built.
            if( targetIds.Count == 0 )
                return;

            // Non-visible objects are included so that geometry hidden in the default geometry
            // output can still supply the source solid.
            var solidOptions = new Options
            {
                ComputeReferences = true,
                IncludeNonVisibleObjects = true
            };

            // Targets are materialised once and reused for every source in the set pass.
            var targets = new FilteredElementCollector(doc, targetIds)
                .WhereElementIsNotElementType()
                .ToList();

            // --- Step 1: Cleanup — clear the parameter on all candidate targets ---
            using( Transaction t = new Transaction(doc, "clean " + parameterName) )
            {
                try
                {
                    t.Start();
                    foreach( Element target in targets )
                    {
                        try
                        {
                            // Clearing writes an empty string, so a cleared target reads as ''
                            // rather than having no value.
                            target.LookupParameter(parameterName)?.Set("");
                        }
                        catch
                        {
                        }
                    }
                    t.Commit();
                }
                catch( Exception ex )
                {
                    // A failure of the cleanup transaction is shown to the user, as one of the set
                    // pass is.
                    ShowTransactionFailed(ex);
                }
            }

            // --- Step 2: Set pass ---
            using( Transaction t = new Transaction(doc, transactionName) )
            {
                try
                {
                    t.Start();
                    foreach( Element source in sourceElements )
                    {
                        // A source without the parameter is skipped, but an empty string is
                        // transferred like any other value.
                        string value = source.LookupParameter(parameterName)?.AsString();
                        if( value == null )
                            continue;

                        // A source whose geometry cannot be read is skipped, so it does not roll back
                        // the values of the others.
                        Solid srcSolid;
                        try { srcSolid = GetFirstSolid(source, solidOptions); }
                        catch { continue; }
                        if( srcSolid == null )
                            continue;

                        // For floors, this element-intersection filter is a prefilter run before
                        // the Boolean volume test; family instances do not use it and rely on the
                        // cube test instead.
                        var srcBBFilter = new ElementIntersectsElementFilter(source);

                        foreach( Element target in targets )
                        {
                            // Never transfer to the source element itself
                            if( target.Id == source.Id )
                                continue;

                            Parameter param = target.LookupParameter(parameterName);
                            if( param == null || param.IsReadOnly )
                                continue;

                            bool shouldWrite = false;

                            if( target is Floor floor )
                            {
                                try
                                {
                                    // A floor rejected by the prefilter skips the Boolean work; an
                                    // exception anywhere in the floor test skips only this target.
                                    if( !srcBBFilter.PassesFilter(doc, target.Id) )
                                        continue;
                                    // A floor needs at least 90% of one of its solids' volume
                                    // inside the source; the 500 mm size only matters in the
                                    // fallback cube tests.
                                    shouldWrite = HasIntersectionAboveThresholdWithFallback(
                                        srcSolid, floor, 0.9, FeetFromMm(500.0));
                                }
                                catch
                                {
                                    continue;
                                }
                            }
                            else if( target is FamilyInstance fam )
                            {
                                // Family instances without a point location are never written in
                                // the set pass.
                                if( fam.Location is LocationPoint lp )
                                {
                                    // The cube reaches 250 mm from the point along each axis, so a
                                    // location point slightly outside the source can still count
                                    // once the overlap volume is positive.
                                    Solid cube = CreateCubeAtPoint(lp.Point, FeetFromMm(500.0));
                                    try
                                    {
                                        Solid result = BooleanOperationsUtils.ExecuteBooleanOperation(
                                            srcSolid, cube, BooleanOperationsType.Intersect);
                                        if( result != null && result.Volume > 0 )
                                            shouldWrite = true;
                                    }
                                    catch
                                    {
                                        // Self-intersection issues on specific source
                                        // elements: skip this target.
                                    }
                                }
                            }

                            if( shouldWrite )
                            {
                                // Several sources can qualify for the same target; each one writes
                                // in turn, so the last qualifying source in the list wins.
                                param.Set(value);
                            }
                        }
                    }
                    t.Commit();
                }
                catch( Exception ex )
                {
                    // The cleanup is already committed, so a failed set pass leaves the targets
                    // cleared; the user is told.
                    ShowTransactionFailed(ex);
                }
            }
        }

        /// <summary>
        /// Requires a level named exactly 'Level 00' and a non-template floor plan associated with
        /// it; without either, nothing is created. Every room is placed on that level, whatever
        /// level its floor is on.
        /// </summary>
        private void CreateRoomsFromFloorElements(Document doc, IList<Element> floorElements)
        {
            // Assumes there's a Level named "Level 00", fetch
            Level level = new FilteredElementCollector(doc)
                .WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_Levels))
                .WhereElementIsNotElementType()
                .OfType<Level>()
                .FirstOrDefault(l => l.Name == "Level 00");
            if( level == null )
                return;

            // Find a floor plan for "Level 00" (used for the room boundary lines)
            View floorPlan = new FilteredElementCollector(doc)
                .WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_Views))
                .WhereElementIsNotElementType()
                .OfType<View>()
                .Where(v => v.ViewType == ViewType.FloorPlan && !v.IsTemplate)
                .FirstOrDefault(v => v.LookupParameter("Associated Level")?.AsValueString() == level.Name);

            if( floorPlan == null )
                return;

            using( TransactionGroup tg = new TransactionGroup(doc, "CreateRooms") )
            {
                tg.Start();

                // counter goes up for every floor that reaches the room transaction, whether or
                // not that transaction commits, and supplies the room-name suffix.
                int counter = 0;
                foreach( Element ele in floorElements )
                {
                    try
                    {
                        // --- Validate element is a Floor with a sketch profile ---
                        if( !(ele is Floor floor) )
                            continue;

                        // Only sketch-based floors are used, because the sketch profile supplies
                        // the boundary curves.
                        Sketch floorSketch = doc.GetElement(floor.SketchId) as Sketch;
                        if( floorSketch == null )
                            continue;

                        // --- Transform sketch profile to world coordinates ---
                        XYZ sketchOffset = new XYZ(0, 0, (doc.GetElement(ele.LevelId) as Level).ProjectElevation);
                        // The profile is raised by the floor level's project elevation, and every
                        // loop, inner ones included, goes into one curve array. A floor whose
                        // level cannot be resolved throws there and is skipped by the outer catch.
                        CurveArray transformedCurveArray = new CurveArray();

                        foreach( object curveLoop in floorSketch.Profile )
                        {
                            foreach( Curve curve in (CurveArray)curveLoop )
                            {
                                transformedCurveArray.Append(
                                    curve.CreateTransformed(
                                        Transform.CreateTranslation(sketchOffset)));
                            }
                        }

                        // --- Find interior test point (world coordinates) ---
                        UV interiorPoint = null;
                        // Uses the same centroid search as the Baufeld pass, but stops at the
                        // first solid that yields a point and keeps only its X and Y as the room's
                        // plan location.
                        foreach( GeometryObject geomObj in floor.get_Geometry(new Options()) )
                        {
                            if( !(geomObj is Solid solid) )
                                continue;

                            var validCenterPoints = new List<XYZ>();

                            foreach( Autodesk.Revit.DB.Face baseFace in solid.Faces )
                            {
                                if( !(baseFace is PlanarFace face) || !IsVertical(face.FaceNormal, _eps) || !(face.FaceNormal.Z > 0) )
                                    continue;

                                Mesh mesh = face.Triangulate();

                                for( int j = 0; j < mesh.NumTriangles; j++ )
                                {
                                    MeshTriangle meshTriangle = mesh.get_Triangle(j);
                                    XYZ triangleCenter = new XYZ(
                                        (meshTriangle.get_Vertex(0).X + meshTriangle.get_Vertex(1).X + meshTriangle.get_Vertex(2).X) / 3.0,
                                        (meshTriangle.get_Vertex(0).Y + meshTriangle.get_Vertex(1).Y + meshTriangle.get_Vertex(2).Y) / 3.0,
                                        (meshTriangle.get_Vertex(0).Z + meshTriangle.get_Vertex(1).Z + meshTriangle.get_Vertex(2).Z) / 3.0);

                                    if( face.IsInside(ConvertToUV(face, triangleCenter)) )
                                        validCenterPoints.Add(triangleCenter);
                                }
                            }

                            if( validCenterPoints.Count > 0 )
                            {
                                XYZ best = FindMostCenterPoint(validCenterPoints);
                                interiorPoint = new UV(best.X, best.Y);
                                break;
                            }
                        }

                        // A floor with no usable top face gets no room.
                        if( interiorPoint == null )
                            continue;

                        // --- Create Room + boundary lines in one focused transaction ---
                        using( Transaction t = new Transaction(doc, "createRoom") )
                        {
                            try
                            {
                                t.Start();

                                // 1. Create a fresh SketchPlane at this level's Z.
                                //    This is clean — never touches the floor's own sketch.
                                SketchPlane sketchPlane = SketchPlane.Create(doc, level.Id);

                                // 2. Create boundary lines inline.
                                doc.Create.NewRoomBoundaryLines(sketchPlane, transformedCurveArray, floorPlan);

                                // 3. Create the Room in the same transaction
                                Room room = doc.Create.NewRoom(level, interiorPoint);

                                // 4. Assign a name
                                room.Name = ele.LookupParameter("Baufeld")?.AsString() + counter.ToString();
                                // The room takes the floor's Baufeld, or an empty string if the
                                // floor has none. The name set just above is that value plus
                                // counter: 'B1' with counter 3 gives 'B13', and a missing value
                                // gives just '3'.
                                room.LookupParameter("Baufeld")?.Set(ele.LookupParameter("Baufeld")?.AsString() ?? "");
                                // Sets Limit Offset to 1000 mm, about 3.281 ft.
                                room.LookupParameter("Limit Offset")?.Set(FeetFromMm(1000));

                                t.Commit();
                            }
                            catch
                            {
                            }
                        }

                        counter++;
                    }
                    catch
                    {
                    }
                }

                // Merges all per-floor room transactions into one undo step.
                tg.Assimilate();
            }
        }

        // --- Helpers ---
        /// <summary>
        /// The message box stands apart, so the transfer itself names no WPF type.
        /// </summary>
        private static void ShowTransactionFailed(Exception ex)
        {
            // The box is modal, so the transfer does not continue until the user closes it.
            System.Windows.MessageBox.Show(
                    $"{ex.GetType().Name}\n\n{ex.Message}",
                    "Transaction failed");
        }

        /// <summary>
        /// Returns the first solid with positive volume, looking one level into geometry instances;
        /// any later solids of the element are ignored, so only this one is intersected with the
        /// targets.
        /// </summary>
        private static Solid GetFirstSolid(Element element, Options options)
        {
            GeometryElement geomElem = element.get_Geometry(options);
            if( geomElem == null ) return null;

            foreach( GeometryObject geomObj in geomElem )
            {
                if( geomObj is Solid solid && solid.Volume > 0 )
                    return solid;

                if( geomObj is GeometryInstance instance )
                {
                    foreach( GeometryObject instObj in instance.GetInstanceGeometry() )
                    {
                        if( instObj is Solid iSolid && iSolid.Volume > 0 )
                            return iSolid;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a closed square of side size centred on the XY origin and extrudes it upward by
        /// size, then shifts it by the centre minus half the size in Z, so the cube spans centre ±
        /// half on every axis. For size 1.6404 ft, half is 0.8202 ft.
        /// </summary>
        private static Solid CreateCubeAtPoint(XYZ center, double size)
        {
            double half = size / 2.0;

            var curves = new List<Curve>
            {
                Line.CreateBound(new XYZ(-half, -half, 0), new XYZ(half,  -half, 0)),
                Line.CreateBound(new XYZ(half,  -half, 0), new XYZ(half,   half, 0)),
                Line.CreateBound(new XYZ(half,   half, 0), new XYZ(-half,  half, 0)),
                Line.CreateBound(new XYZ(-half,  half, 0), new XYZ(-half, -half, 0))
            };

            Solid cubeLocal = GeometryCreationUtilities.CreateExtrusionGeometry(
                new List<CurveLoop> { CurveLoop.Create(curves) }, XYZ.BasisZ, size);

            return SolidUtils.CreateTransformed(
                cubeLocal, Transform.CreateTranslation(center - new XYZ(0, 0, half)));
        }

        /// <summary>
        /// Returns true as soon as one floor solid has at least minOverlapRatio of its volume
        /// inside the source: a 10 ft³ solid with 9.5 ft³ overlap gives 0.95 ≥ 0.9. A lower ratio
        /// moves on to the next solid, while a Boolean failure runs the fallbacks, which test the
        /// whole floor.
        /// </summary>
        private static bool HasIntersectionAboveThresholdWithFallback(
            Solid sourceSolid,
            Floor floorElement,
            double minOverlapRatio,
            double fallbackCubeSize)
        {
            // A source with no meaningful volume cannot overlap anything, so the test fails at
            // once.
            if( sourceSolid == null || sourceSolid.Volume <= _eps )
                return false;

            // --- Stufe 1: Boolean-Intersect gegen das gesamte Floor-Solid ---
            foreach( Solid floorSolid in GetSolids(floorElement) )
            {
                if( floorSolid == null || floorSolid.Volume <= _eps )
                    continue;

                try
                {
                    Solid result = BooleanOperationsUtils.ExecuteBooleanOperation(
                        sourceSolid, floorSolid, BooleanOperationsType.Intersect);

                    // Wichtig: result == null bedeutet NICHT automatisch "keine Überlappung" —
                    // BooleanOperationsUtils kann auch bei gültiger Geometrie null liefern.
                    // Daher: Boolean-Fehler löst weiter unten den kubischen Fallback aus.
                    // A null result counts as a Boolean failure, so the catch below runs the cube fallback.
                    if( result == null )
                        throw new InvalidOperationException("The Boolean intersect gave no result.");
                    // The ratio is measured against the floor solid, not the source, so a small
                    // floor lying wholly inside a large source passes.
                    if( result.Volume / floorSolid.Volume >= minOverlapRatio )
                        return true;
                }
                catch
                {
                    // Boolean-Fehler: kubischer Fallback über die Oberseite,
                    // ggf. über den Bounding-Box-Mittelpunkt.
                    bool topFaceWasUsable;
                    if( TryTopFaceCenterCubeIntersection(
                            sourceSolid, floorElement, fallbackCubeSize, out topFaceWasUsable) )
                        return true;

                    // The bounding-box fallback runs only when no top-face centre could be found;
                    // if a centre was found but its cube missed, this solid stays a miss.
                    if( !topFaceWasUsable && TryBoundingBoxCenterCubeIntersection(sourceSolid, floorElement, fallbackCubeSize) )
                        return true;
                }
            }

            // Alle Floor-Solids wurden getestet, kein Treffer in Stufe 1.
            return false;
        }

        // --- Fallback 1: Top-Face-Mittelpunkt + Kubus (robust gegen innere Löcher) ---
        private static bool TryTopFaceCenterCubeIntersection(
            Solid sourceSolid,
            Floor floorElement,
            double cubeSize,
            out bool wasUsable)
        {
            // wasUsable reports whether any top-face centre was found, which tells the caller
            // whether the bounding-box fallback is needed.
            wasUsable = false;

            if( sourceSolid == null || sourceSolid.Volume <= _eps )
                return false;

            // Uses default geometry options and only top-level solids, unlike GetSolids, which
            // also looks inside geometry instances at fine detail.
            GeometryElement geomElement = floorElement.get_Geometry(new Options());
            if( geomElement == null )
                return false;

            foreach( GeometryObject geomObj in geomElement )
            {
                if( !(geomObj is Solid floorSolid) || floorSolid.Volume <= _eps )
                    continue;

                foreach( Autodesk.Revit.DB.Face baseFace in floorSolid.Faces )
                {
                    if( !(baseFace is PlanarFace face) || !IsVertical(face.FaceNormal, _eps) || !(face.FaceNormal.Z > 0) )
                        continue;

                    Mesh mesh;
                    try
                    {
                        mesh = face.Triangulate();
                    }
                    catch
                    {
                        continue;
                    }

                    var validCenterPoints = new List<XYZ>();

                    for( int j = 0; j < mesh.NumTriangles; j++ )
                    {
                        try
                        {
                            MeshTriangle meshTriangle = mesh.get_Triangle(j);
                            XYZ triangleCenter = new XYZ(
                                (meshTriangle.get_Vertex(0).X + meshTriangle.get_Vertex(1).X + meshTriangle.get_Vertex(2).X) / 3.0,
                                (meshTriangle.get_Vertex(0).Y + meshTriangle.get_Vertex(1).Y + meshTriangle.get_Vertex(2).Y) / 3.0,
                                (meshTriangle.get_Vertex(0).Z + meshTriangle.get_Vertex(1).Z + meshTriangle.get_Vertex(2).Z) / 3.0);

                            if( face.IsInside(ConvertToUV(face, triangleCenter)) )
                                validCenterPoints.Add(triangleCenter);
                        }
                        catch
                        {
                            // Einzelnes Dreieck überspringen, kein kompletter Abbruch.
                        }
                    }

                    if( validCenterPoints.Count == 0 )
                        continue;

                    XYZ topFaceCenter;
                    try
                    {
                        topFaceCenter = FindMostCenterPoint(validCenterPoints);
                    }
                    catch
                    {
                        continue;
                    }

                    if( topFaceCenter == null )
                        continue;

                    // From here the face counts as usable even if its cube test fails. A miss
                    // moves on to the next top face, while an exception from the cube or the
                    // Boolean ends the search with false.
                    wasUsable = true;

                    try
                    {
                        Solid cube = CreateCubeAtPoint(topFaceCenter, cubeSize);
                        Solid result = BooleanOperationsUtils.ExecuteBooleanOperation(
                            sourceSolid, cube, BooleanOperationsType.Intersect);

                        if( result != null && result.Volume > 0 )
                            return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }

            return false;
        }

        // --- Fallback 2: Bounding-Box-Top-Mittelpunkt + Kubus (letzter Ausweg) ---
        private static bool TryBoundingBoxCenterCubeIntersection(
            Solid sourceSolid,
            Floor floorElement,
            double cubeSize)
        {
            try
            {
                // The test point is the top centre of the model bounding box: min (0,0,0) and max
                // (10,4,1) give (5,2,1).
                BoundingBoxXYZ bb = floorElement.get_BoundingBox(null);
                if( bb == null )
                    return false;

                XYZ topCenter = new XYZ(
                    (bb.Min.X + bb.Max.X) / 2.0,
                    (bb.Min.Y + bb.Max.Y) / 2.0,
                    bb.Max.Z);

                Solid cube = CreateCubeAtPoint(topCenter, cubeSize);
                Solid result = BooleanOperationsUtils.ExecuteBooleanOperation(
                    sourceSolid, cube, BooleanOperationsType.Intersect);

                return result != null && result.Volume > 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Lazily yields every solid above the volume tolerance, including those one level inside
        /// geometry instances, at fine detail; the geometry is read only when enumeration begins.
        /// </summary>
        private static IEnumerable<Solid> GetSolids(Element e)
        {
            Options opts = new Options
            {
                ComputeReferences = true,
                IncludeNonVisibleObjects = true,
                DetailLevel = ViewDetailLevel.Fine
            };

            GeometryElement geomElem = e.get_Geometry(opts);
            if( geomElem == null ) yield break;

            foreach( GeometryObject geomObj in geomElem )
            {
                if( geomObj is Solid solid && solid.Volume > _eps )
                    yield return solid;

                if( geomObj is GeometryInstance instance )
                {
                    foreach( GeometryObject instObj in instance.GetInstanceGeometry() )
                    {
                        if( instObj is Solid iSolid && iSolid.Volume > _eps )
                            yield return iSolid;
                    }
                }
            }
        }

        /// <summary>
        /// Considers planar faces whose unit normal has a Z part of at least 0.9, i.e. within about
        /// 25.8° of straight up, and scores each as 10 × that part plus its area. Area usually
        /// decides: dot 1.0 with area 2 scores 12, while dot 0.95 with area 5 scores 14.5 and wins.
        /// Returns null when no face qualifies.
        /// </summary>
        private static PlanarFace FindTopFace(Solid solid)
        {
            PlanarFace topFace = null;
            double maxScore = double.NegativeInfinity;

            foreach( Autodesk.Revit.DB.Face face in solid.Faces )
            {
                if( !(face is PlanarFace pFace) ) continue;

                double normalDot = pFace.FaceNormal.Normalize().DotProduct(XYZ.BasisZ);
                if( normalDot < 0.9 ) continue;

                double score = (normalDot * 10.0) + pFace.Area;
                if( score > maxScore )
                {
                    maxScore = score;
                    topFace = pFace;
                }
            }
            return topFace;
        }

        /// <summary>
        /// Returns the input point closest to the arithmetic mean, so the result is always one of
        /// the given points. For (0,0,0), (2,0,0) and (10,0,0) the mean is (4,0,0), so (2,0,0) is
        /// returned. Ties go to the earliest point, and an empty list makes Average throw, so
        /// callers check the count first.
        /// </summary>
        private static XYZ FindMostCenterPoint(IList<XYZ> points)
        {
            var centroid = new XYZ(
                points.Average(p => p.X),
                points.Average(p => p.Y),
                points.Average(p => p.Z));

            return points.OrderBy(p => (p - centroid).GetLength()).First();
        }

        /// <summary>
        /// Expresses the point in the face's own 2D parameters by projecting its offset from the
        /// face origin onto the face's X and Y vectors, the coordinates Face.IsInside takes.
        /// </summary>
        private static UV ConvertToUV(PlanarFace face, XYZ point)
        {
            XYZ v = point - face.Origin;
            return new UV(v.DotProduct(face.XVector), v.DotProduct(face.YVector));
        }

        private static bool IsZero(double a, double tolerance) { return tolerance > Math.Abs(a); }
        /// <summary>
        /// True when both the X and Y parts are within tolerance of zero, i.e. the vector points
        /// straight up or down; callers add the Z &gt; 0 check to keep only upward normals.
        /// </summary>
        private static bool IsVertical(XYZ v, double tolerance) { return IsZero(v.X, tolerance) && IsZero(v.Y, tolerance); }
    }
}
