// Revit stand-in (RevitAPI): the creation helpers the session offers.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        public CategorySet NewCategorySet() => new CategorySet();
        public InstanceBinding NewInstanceBinding(CategorySet categories) => new InstanceBinding(categories);
        public TypeBinding NewTypeBinding(CategorySet categories) => new TypeBinding(categories);
    }
}
