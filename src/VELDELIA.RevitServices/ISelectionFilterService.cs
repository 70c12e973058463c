/*
 * Contract that lists a document's selectable categories and common parameter names, then narrows
 * a set of element ids by a filter spec.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using VELDELIA.Infrastructure;

namespace VELDELIA.RevitServices
{
    public interface ISelectionFilterService : IRegisterAsService
    {
        IList<CategoryOption> GetSelectableCategories(Document doc);
        IList<string> GetCommonParameterNames(Document doc);
        IList<ElementId> Filter(Document doc, IEnumerable<ElementId> input, SelectionFilterSpec spec);
    }
}
