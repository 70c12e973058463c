// Revit stand-in (RevitAPI): the document's settings; its categories are every built-in category the stand-in knows.
using System.Runtime.CompilerServices;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        private Settings _settings;
        public Settings Settings => _settings ??= new Settings();
    }

    public class Settings
    {
        public Categories Categories { get; } = new Categories();
    }

    public class Categories : IEnumerable<Category>
    {
        [IndexerName("Category")]
        public Category this[BuiltInCategory category] => get_Item(category);

        public Category get_Item(BuiltInCategory category) => category == BuiltInCategory.INVALID ? null : Category.Of(category);

        /// <summary>
        /// This lists every built-in category except INVALID, while Revit lists only the document's
        /// top-level categories.
        /// </summary>
        public IEnumerator<Category> GetEnumerator() =>
            Enum.GetValues<BuiltInCategory>().Where(c => c != BuiltInCategory.INVALID).Select(c => Category.Of(c)).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
