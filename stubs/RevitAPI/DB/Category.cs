// Revit stand-in (RevitAPI): built-in categories and parameters are int-based enums; a Category is known by its
// BuiltInCategory, and its Id carries that value.
namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_ProjectInformation = -2003101,
        OST_Lines = -2000051,
        OST_Areas = -2900001, OST_Casework = -2900002, OST_Ceilings = -2900003, OST_Columns = -2900004,
        OST_DoorTags = -2900005, OST_Doors = -2900006, OST_Floors = -2900007, OST_Furniture = -2900008,
        OST_GenericModel = -2900009, OST_Levels = -2900010, OST_Roofs = -2900011, OST_Sheets = -2900012,
        OST_StructuralColumns = -2900013, OST_StructuralFraming = -2900014, OST_TitleBlocks = -2900015,
        OST_Views = -2900016, OST_VolumeOfInterest = -2900017, OST_Walls = -2900018, OST_WindowTags = -2900019,
        OST_Windows = -2900020, OST_Schedules = -2900021,
        OST_Planting = -2900022, OST_LightingFixtures = -2900023, OST_Parking = -2900024, OST_SpecialityEquipment = -2900025,
        OST_DesignOptionSets = -2900026, OST_DesignOptions = -2900027, OST_Rooms = -2900028, OST_NurseCallDevices = -2900029,
        OST_RoomSeparationLines = -2900030,
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        SHEET_NUMBER = -1900001, SHEET_ISSUE_DATE = -1900002, SHEET_SCALE = -1900003,
        SHEET_CURRENT_REVISION = -1900004, SHEET_CURRENT_REVISION_DATE = -1900005, VIEW_SCALE = -1900006,
        VIEWER_ANNOTATION_CROP_ACTIVE = -1900007, VIEWER_CROP_REGION_VISIBLE = -1900008,
        WALL_ATTR_ROOM_BOUNDING = -1900009,
    }

    public class Category
    {
        private static readonly Dictionary<BuiltInCategory, Category> _builtIn = new();

        public Category(string name, BuiltInCategory builtInCategory)
        {
            Name = name;
            BuiltInCategory = builtInCategory;
            Id = new ElementId((long)builtInCategory);
        }

        public string Name { get; }
        public ElementId Id { get; }
        public BuiltInCategory BuiltInCategory { get; }
        public bool AllowsBoundParameters { get; set; } = true;

        /// <summary>One shared Category per built-in category, named after it unless a name is given the first time.</summary>
        public static Category Of(BuiltInCategory category, string name = null)
        {
            lock (_builtIn)
            {
                if (!_builtIn.TryGetValue(category, out var c))
                    _builtIn[category] = c = new Category(name ?? category.ToString().Replace("OST_", ""), category);
                return c;
            }
        }

        public static Category GetCategory(Document document, BuiltInCategory categoryId) => Of(categoryId);
        /// <summary>
        /// Here the document is ignored and any id value, even InvalidElementId, is cast to a
        /// BuiltInCategory and given a shared Category, while Revit returns null when the id names
        /// no category.
        /// </summary>
        public static Category GetCategory(Document document, ElementId categoryId) => Of((BuiltInCategory)categoryId.Value);
    }
}
