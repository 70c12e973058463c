// Revit stand-in (RevitAPI): built-in categories and parameters are int-based enums; a Category is known by its
// BuiltInCategory, and its Id carries that value.
namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_ProjectInformation = -2003101,
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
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
        public static Category GetCategory(Document document, ElementId categoryId) => Of((BuiltInCategory)categoryId.Value);
    }
}
