// Revit stand-in (RevitAPI): views, plans, sheets and viewports. View names (sheets apart) and sheet numbers are
// unique in a document; a plan's crop box is its scope box's extent; a sheet's views are those its viewports show.
namespace Autodesk.Revit.DB
{
    public enum ViewType { Undefined, FloorPlan, CeilingPlan, EngineeringPlan, AreaPlan, Section, Elevation, ThreeD, Legend, DraftingView, DrawingSheet, Schedule, ProjectBrowser, SystemBrowser, Internal }

    public enum ViewFamily { Invalid, FloorPlan, CeilingPlan, StructuralPlan, AreaPlan, Section, Elevation, ThreeDimensional, Drafting, Legend, Schedule, Sheet }

    public class ViewFamilyType : ElementType
    {
        public ViewFamilyType(Document document, ViewFamily viewFamily) : base(document) { ViewFamily = viewFamily; }
        public ViewFamily ViewFamily { get; }
    }

    public class ViewCropRegionShapeManager
    {
        public double LeftAnnotationCropOffset { get; set; }
        public double RightAnnotationCropOffset { get; set; }
        public double TopAnnotationCropOffset { get; set; }
        public double BottomAnnotationCropOffset { get; set; }
    }

    public class View : Element
    {
        private readonly ViewCropRegionShapeManager _crop = new();

        /// <summary>Stand-in only: a view of the given type in <paramref name="document"/>.</summary>
        public View(Document document, ViewType viewType) : base(document)
        {
            ViewType = viewType;
            Category = Category.Of(BuiltInCategory.OST_Views);
        }

        public ViewType ViewType { get; }
        public bool IsTemplate { get; set; }
        public ElementId ViewTemplateId { get; set; } = ElementId.InvalidElementId;
        public int Scale => get_Parameter(BuiltInParameter.VIEW_SCALE)?.AsInteger() ?? 0;

        public bool CanBePrinted =>
            !IsTemplate && ViewType is not (ViewType.ProjectBrowser or ViewType.SystemBrowser or ViewType.Internal or ViewType.Undefined);

        public override string Name
        {
            get => base.Name;
            set
            {
                if (this is not ViewSheet && Document.Elements.OfType<View>().Any(v => v != this && v is not ViewSheet && v.Name == value))
                    throw new Exceptions.ArgumentException($"The view name '{value}' is already in use.");
                base.Name = value;
            }
        }

        public ViewCropRegionShapeManager GetCropRegionShapeManager() => _crop;
    }

    public class ViewPlan : View
    {
        /// <summary>Stand-in only: a plan with the parameters a new plan has.</summary>
        public ViewPlan(Document document, ViewType viewType, ElementId levelId) : base(document, viewType)
        {
            AddParameter(new Parameter(BuiltInParameter.VIEW_SCALE, "View Scale", StorageType.Integer, 100));
            AddParameter(new Parameter("Scope Box", StorageType.ElementId, ElementId.InvalidElementId));
            AddParameter(new Parameter("Associated Level", StorageType.ElementId, levelId, isReadOnly: true));
            AddParameter(new Parameter(BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE, "Annotation Crop", StorageType.Integer, 0, SpecTypeId.Boolean.YesNo));
            AddParameter(new Parameter(BuiltInParameter.VIEWER_CROP_REGION_VISIBLE, "Crop Region Visible", StorageType.Integer, 1, SpecTypeId.Boolean.YesNo));
        }

        public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId)
        {
            var type = document.GetElement(viewFamilyTypeId) as ViewFamilyType
                ?? throw new Exceptions.ArgumentException("The id is not a view family type.");
            var viewType = type.ViewFamily switch
            {
                ViewFamily.FloorPlan => ViewType.FloorPlan,
                ViewFamily.CeilingPlan => ViewType.CeilingPlan,
                ViewFamily.StructuralPlan => ViewType.EngineeringPlan,
                ViewFamily.AreaPlan => ViewType.AreaPlan,
                _ => throw new Exceptions.ArgumentException("The view family type is not a plan type."),
            };
            var plan = CreateOn(document, viewType, levelId);
            plan.SetTypeId(viewFamilyTypeId);
            return plan;
        }

        public static ViewPlan CreateAreaPlan(Document document, ElementId areaSchemeId, ElementId levelId)
        {
            if (document.GetElement(areaSchemeId) is not AreaScheme) throw new Exceptions.ArgumentException("The id is not an area scheme.");
            return CreateOn(document, ViewType.AreaPlan, levelId);
        }

        /// <summary>The crop box: the extent of the scope box the view is set to, else the view's own.</summary>
        public override BoundingBoxXYZ get_BoundingBox(View view) =>
            Document.GetElement(LookupParameter("Scope Box")?.AsElementId())?.Extent ?? Extent;

        private static ViewPlan CreateOn(Document document, ViewType viewType, ElementId levelId)
        {
            document.RequireTransaction();
            // Any existing element is accepted as the level here, whereas Revit requires the id of
            // a Level.
            var level = document.GetElement(levelId) ?? throw new Exceptions.ArgumentException("The level does not exist.");
            var plan = new ViewPlan(document, viewType, levelId);
            var name = level.Name;
            for (int i = 1; document.Elements.OfType<View>().Any(v => v != plan && v is not ViewSheet && v.Name == name); i++)
                name = $"{level.Name} ({i})";
            plan.Name = name;
            return plan;
        }
    }

    public class ViewSheet : View
    {
        /// <summary>Stand-in only: a sheet with its number and name.</summary>
        public ViewSheet(Document document, string sheetNumber, string name = "Unnamed") : base(document, ViewType.DrawingSheet)
        {
            Category = Category.Of(BuiltInCategory.OST_Sheets);
            AddParameter(new Parameter(BuiltInParameter.SHEET_NUMBER, "Sheet Number", StorageType.String, sheetNumber));
            Name = name;
        }

        public string SheetNumber
        {
            get => get_Parameter(BuiltInParameter.SHEET_NUMBER).AsString();
            set
            {
                if (Document.Elements.OfType<ViewSheet>().Any(s => s != this && s.SheetNumber == value))
                    throw new Exceptions.ArgumentException($"Sheet number '{value}' is already in use.");
                get_Parameter(BuiltInParameter.SHEET_NUMBER).Set(value);
            }
        }

        public ICollection<ElementId> GetAllViewports() =>
            Document.Elements.OfType<Viewport>().Where(v => v.SheetId == Id).Select(v => v.Id).ToList();

        public ISet<ElementId> GetAllPlacedViews() =>
            Document.Elements.OfType<Viewport>().Where(v => v.SheetId == Id).Select(v => v.ViewId).ToHashSet();

        /// <summary>A new sheet with the next free number, and an instance of the title block type unless the id is invalid.</summary>
        public static ViewSheet Create(Document document, ElementId titleBlockTypeId)
        {
            document.RequireTransaction();
            var number = 1;
            while (document.Elements.OfType<ViewSheet>().Any(s => s.SheetNumber == number.ToString())) number++;
            var sheet = new ViewSheet(document, number.ToString());
            if (titleBlockTypeId != ElementId.InvalidElementId)
            {
                var symbol = document.GetElement(titleBlockTypeId) as FamilySymbol
                    ?? throw new Exceptions.ArgumentException("The id is not a title block type.");
                new FamilyInstance(document, symbol) { OwnerViewId = sheet.Id };
            }
            return sheet;
        }
    }

    public class Viewport : Element
    {
        private Viewport(Document document, ElementId sheetId, ElementId viewId) : base(document)
        {
            SheetId = sheetId;
            ViewId = viewId;
            OwnerViewId = sheetId;
        }

        public ElementId SheetId { get; }
        public ElementId ViewId { get; }

        /// <summary>Places the view on the sheet; a view is shown on one sheet at most.</summary>
        public static Viewport Create(Document document, ElementId viewSheetId, ElementId viewId, XYZ point)
        {
            // The point is ignored here, so the viewport has no position; in Revit it is the
            // viewport's centre on the sheet. Only an existing placement is checked, whereas Revit
            // also refuses a view template.
            document.RequireTransaction();
            if (document.GetElement(viewSheetId) is not ViewSheet || document.GetElement(viewId) is not View)
                throw new Exceptions.ArgumentException("The sheet or the view does not exist.");
            if (document.Elements.OfType<Viewport>().Any(v => v.ViewId == viewId))
                throw new Exceptions.ArgumentException("The view is already placed on a sheet.");
            return new Viewport(document, viewSheetId, viewId);
        }

        internal override bool DependsOn(Element other) => other.Id == SheetId || other.Id == ViewId;
    }
}
