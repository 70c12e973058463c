/*
 * Reads named elements from a Revit document to fill selection lists, then creates one plan view
 * and one sheet for each selected level and scope box and places the view on its sheet. Each
 * lister returns sorted names. CreateViewsAndSheets finds elements by matching those same names
 * from a ViewCreationSettings, so the settings must hold names exactly as the listers return them.
 * All creation runs in one transaction inside a transaction group, which is assimilated at the
 * end. A failure for one level and scope box pair is caught and recorded in the
 * ViewCreationResult's warnings, and the loop goes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using VELDELIA.Infrastructure;

namespace VELDELIA.RevitServices
{
    public class ViewCreationService : IViewCreationService, IRegisterAsService
    {
        /// <summary>
        /// These are the parameters a titleblock type must have to be considered. Width minus
        /// papercut_Vertical is the usable width that is checked against the viewport.
        /// </summary>
        private const string TitleblockWidth   = "_Width";
        private const string TitleblockHeight  = "_Height";
        private const string PapercutHorisontal = "papercut_Horisontal";
        private const string PapercutVertical   = "papercut_Vertical";

        /// <summary>
        /// Scope boxes are instances of the VolumeOfInterest category. Duplicate names are kept
        /// here, unlike the view family and titleblock lists.
        /// </summary>
        public IList<string> GetScopeBoxNames(Document doc) =>
            new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_VolumeOfInterest)
                .WhereElementIsNotElementType()
                .Select(e => e.Name)
                .OrderBy(n => n)
                .ToList();

        public IList<string> GetLevelNames(Document doc) =>
            new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_Levels)
                .WhereElementIsNotElementType()
                .Select(e => e.Name)
                .OrderBy(n => n)
                .ToList();

        /// <summary>
        /// Returns ViewFamily enum names such as "FloorPlan", not type names. Distinct is needed
        /// because many types share one family, and CreateViewsAndSheets compares against this same
        /// string.
        /// </summary>
        public IList<string> GetViewFamilyTypes(Document doc) =>
            new FilteredElementCollector(doc)
                .OfClass(typeof(ViewFamilyType))
                .Cast<ViewFamilyType>()
                .Select(v => v.ViewFamily.ToString())
                .Distinct()
                .OrderBy(n => n)
                .ToList();

        public IList<string> GetAreaSchemes(Document doc) =>
            new FilteredElementCollector(doc)
                .OfClass(typeof(AreaScheme))
                .Cast<AreaScheme>()
                .Select(s => s.Name)
                .OrderBy(n => n)
                .ToList();

        public IList<string> GetViewTemplateNames(Document doc) =>
            new FilteredElementCollector(doc)
                .OfClass(typeof(View))
                .Cast<View>()
                .Where(v => v.IsTemplate)
                .Select(v => v.Name)
                .OrderBy(n => n)
                .ToList();

        /// <summary>
        /// Lists family names, not type names. The creation step later chooses among the types of
        /// the chosen family by size.
        /// </summary>
        public IList<string> GetTitleblockFamilyNames(Document doc) =>
            new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_TitleBlocks)
                .WhereElementIsElementType()
                .Cast<ElementType>()
                .Select(t => t.FamilyName)
                .Distinct()
                .OrderBy(n => n)
                .ToList();

        public ViewCreationResult CreateViewsAndSheets(Document doc, ViewCreationSettings settings)
        {
            var result = new ViewCreationResult();

            // Matching is by name, so a name in the settings with no element is dropped without a
            // warning, and two elements with the same name both match.
            var scopeBoxes = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_VolumeOfInterest)
                .WhereElementIsNotElementType()
                .Where(e => settings.SelectedScopeBoxes.Contains(e.Name))
                .ToList();

            var levels = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_Levels)
                .WhereElementIsNotElementType()
                .Where(e => settings.SelectedLevels.Contains(e.Name))
                .ToList();

            // Returning here, before the transaction group starts, leaves the document unchanged.
            if (scopeBoxes.Count == 0 || levels.Count == 0)
            {
                result.Warnings.Add("No scope boxes or levels selected — nothing to create.");
                return result;
            }

            // Takes the first type whose family matches. When a family has several types, which
            // one is used depends on collector order.
            var viewFamilyType = new FilteredElementCollector(doc)
                .OfClass(typeof(ViewFamilyType))
                .Cast<ViewFamilyType>()
                .FirstOrDefault(v => v.ViewFamily.ToString() == settings.ViewFamily);

            if (viewFamilyType == null)
            {
                result.Warnings.Add($"View family type '{settings.ViewFamily}' not found.");
                return result;
            }

            // An empty or unknown template name gives null, and the views are then created without
            // a template.
            var viewTemplate = new FilteredElementCollector(doc)
                .OfClass(typeof(View))
                .Cast<View>()
                .FirstOrDefault(v => v.IsTemplate && v.Name == settings.ViewTemplate);

            AreaScheme? areaScheme = null;
            // Only area plans need a scheme. Other families ignore settings.AreaScheme.
            if (settings.ViewFamily == "AreaPlan")
            {
                areaScheme = new FilteredElementCollector(doc)
                    .OfClass(typeof(AreaScheme))
                    .Cast<AreaScheme>()
                    .FirstOrDefault(s => s.Name == settings.AreaScheme);

                if (areaScheme == null)
                {
                    result.Warnings.Add($"Area scheme '{settings.AreaScheme}' not found.");
                    return result;
                }
            }

            // Types missing any of the four parameters are excluded, and the rest are sorted by
            // width × height, ascending. The later FirstOrDefault therefore picks the smallest
            // sheet that fits.
            var titleblockTypes = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_TitleBlocks)
                .WhereElementIsElementType()
                .Cast<ElementType>()
                .Where(t => t.FamilyName == settings.TitleblockFamily)
                .Where(t =>
                    t.LookupParameter(TitleblockWidth)       != null &&
                    t.LookupParameter(TitleblockHeight)      != null &&
                    t.LookupParameter(PapercutHorisontal)    != null &&
                    t.LookupParameter(PapercutVertical)      != null)
                .OrderBy(t => t.LookupParameter(TitleblockWidth).AsDouble() *
                              t.LookupParameter(TitleblockHeight).AsDouble())
                .ToList();

            // This is 25 mm in Revit internal feet, about 0.082 ft. It is used as the annotation
            // crop offset on every side and added twice to each viewport dimension.
            double cropOffset = UnitUtils.ConvertToInternalUnits(25, UnitTypeId.Millimeters);

            using (var tg = new TransactionGroup(doc, "Create views and sheets from scopeboxes"))
            {
                tg.Start();

                using (var tx = new Transaction(doc, "Create views and place on sheets"))
                {
                    tx.Start();

                    // One view and one sheet per level × scope box pair, levels in the outer loop.
                    // The view and sheet names carry both the level and the scope box name.
                    foreach (var level in levels)
                    foreach (var scopeBox in scopeBoxes)
                    {
                        // Each pair has its own try, so an exception such as a name clash skips
                        // only that pair. Elements created before the throw stay in the
                        // transaction, and counters already incremented stay too.
                        try
                        {
                            // A level named "Plan 3" gives "3", and any other name is used whole.
                            // So level "Plan 2", prefix "A", midfix "-" and scope box "North" name
                            // both view and sheet "A-Plan-02-North".
                            string levelNumber = level.Name.StartsWith("Plan ")
                                ? level.Name.Substring("Plan ".Length)
                                : level.Name;
                            // PadLeft only pads strings shorter than two characters, so "3"
                            // becomes "03" while "Ground" stays as it is.
                            string baseName = settings.SheetNamePrefix + "-Plan-" + levelNumber.PadLeft(2, '0') + settings.SheetNameMidfix + scopeBox.Name;

                            // Create view
                            ViewPlan newView;
                            // areaScheme is never null here when ViewFamily is "AreaPlan", because
                            // the lookup above returns early otherwise.
                            if (settings.ViewFamily == "AreaPlan" && areaScheme != null)
                            {
                                newView = ViewPlan.CreateAreaPlan(doc, areaScheme.Id, level.Id);
                            }
                            else
                            {
                                newView = ViewPlan.Create(doc, viewFamilyType.Id, level.Id);
                            }
                            // The view is counted right after it is created, so a later failure in
                            // the same pair still counts it while SheetsCreated and
                            // ViewportsPlaced lag behind.
                            result.ViewsCreated++;

                            newView.Name = baseName;
                            // The parameter is looked up by its display name. If it is absent, the
                            // null-conditional skips the Set and the view keeps its default crop.
                            newView.LookupParameter("Scope Box")?.Set(scopeBox.Id);

                            if (viewTemplate != null)
                                newView.ViewTemplateId = viewTemplate.Id;

                            // Turning on the annotation crop lets the offsets below take effect.
                            // The next line hides the crop region boundary.
                            newView.get_Parameter(BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE)?.Set(1);
                            newView.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION_VISIBLE)?.Set(0);

                            var cropShapeManager = newView.GetCropRegionShapeManager();
                            cropShapeManager.LeftAnnotationCropOffset   = cropOffset;
                            cropShapeManager.RightAnnotationCropOffset  = cropOffset;
                            cropShapeManager.TopAnnotationCropOffset    = cropOffset;
                            cropShapeManager.BottomAnnotationCropOffset = cropOffset;

                            // Regenerating makes the bounding box read next reflect the scope box,
                            // template and crop settings just applied.
                            doc.Regenerate();

                            double viewScale = newView.Scale;
                            BoundingBoxXYZ bb = newView.get_BoundingBox(newView);
                            // Model extent divided by scale gives the size on paper. For example,
                            // a 50 ft wide crop at scale 100 is 0.5 ft on paper, plus 2 × 0.082 ft
                            // of offset ≈ 0.664 ft.
                            double viewPortX = (bb.Max.X - bb.Min.X) / viewScale + cropOffset * 2;
                            double viewPortY = (bb.Max.Y - bb.Min.Y) / viewScale + cropOffset * 2;

                            // Pick titleblock
                            var targetTitleblock = titleblockTypes.FirstOrDefault(t =>
                                t.LookupParameter(TitleblockWidth).AsDouble()
                                  - t.LookupParameter(PapercutVertical).AsDouble() > viewPortX &&
                                t.LookupParameter(TitleblockHeight).AsDouble() > viewPortY);

                            // When no type fits, the sheet is created with InvalidElementId,
                            // meaning no titleblock, and the viewport then stays at the sheet
                            // origin.
                            ElementId titleblockId = targetTitleblock?.Id ?? ElementId.InvalidElementId;
                            if (targetTitleblock == null)
                                result.Warnings.Add(
                                    $"{scopeBox.Name}/Plan {levelNumber}: no suitable titleblock — sheet created without one.");

                            // Create sheet
                            var newSheet = ViewSheet.Create(doc, titleblockId);
                            // The sheet takes the same name as the view. Revit requires sheet
                            // numbers to be unique, so a number already in use throws, and the
                            // catch records it.
                            newSheet.Name        = baseName;
                            // With prefix "A", level "Plan 2", midfix "X" and scope box "N", the sheet
                            // number is "A-02-XN". The number is padded to two digits, so "Plan 12" gives "A-12-XN".
                            newSheet.SheetNumber = $"{settings.SheetNumberPrefix}-{levelNumber.PadLeft(2, '0')}-{settings.SheetNumberMidfix}{scopeBox.Name}";
                            result.SheetsCreated++;

                            // Center viewport on sheet
                            XYZ centerPoint = XYZ.Zero;
                            if (targetTitleblock != null)
                            {
                                // A collector scoped to the new sheet finds the titleblock
                                // instance that ViewSheet.Create just placed.
                                var titleblockInstance = new FilteredElementCollector(doc, newSheet.Id)
                                    .OfCategory(BuiltInCategory.OST_TitleBlocks)
                                    .WhereElementIsNotElementType()
                                    .FirstOrDefault();

                                if (titleblockInstance != null)
                                {
                                    var bbTb = titleblockInstance.get_BoundingBox(newSheet);
                                    double halfUsableWidth = (targetTitleblock.LookupParameter(TitleblockWidth).AsDouble()
                                                    - targetTitleblock.LookupParameter(PapercutVertical).AsDouble()) / 2;
                                    double halfHeight = targetTitleblock.LookupParameter(TitleblockHeight).AsDouble() / 2;
                                    // The center is measured from the titleblock's top-right
                                    // corner: half the usable width to the left and half the
                                    // height down. With Max (2.76, 1.95), width 2.76, papercut
                                    // 0.33 and height 1.95, the center is (2.76 − 1.215, 1.95 −
                                    // 0.975) = (1.545, 0.975).
                                    centerPoint = new XYZ(bbTb.Max.X - halfUsableWidth, bbTb.Max.Y - halfHeight, 0);
                                }
                            }

                            // The point passed here becomes the center of the viewport on the
                            // sheet.
                            Viewport.Create(doc, newSheet.Id, newView.Id, centerPoint);
                            result.ViewportsPlaced++;
                        }
                        catch (Exception ex)
                        {
                            // This message uses the full level name, unlike the titleblock
                            // warning, which uses the stripped number.
                            result.Warnings.Add($"{level.Name} / {scopeBox.Name}: {ex.Message}");
                        }
                    }

                    tx.Commit();
                }

                // Assimilate merges the group's transaction into a single undo entry named after
                // the group.
                tg.Assimilate();
            }

            return result;
        }
    }
}
