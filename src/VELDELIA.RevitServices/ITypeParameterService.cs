/*
 * Declares a fixed list of category descriptors, lookups of element types by built-in category or
 * by the current UI selection, and a write of one type parameter by element id.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using VELDELIARevitElement;
using System.Collections.Generic;

namespace VELDELIA.RevitServices;

public interface ITypeParameterService
{
    IReadOnlyList<TypeCategoryDescriptor> Categories { get; }

    List<VELDELIARevitType> GetTypesInCategory(Document doc, BuiltInCategory builtInCategory);

    List<VELDELIARevitType> GetTypesForSelection(UIDocument uiDoc);

    bool WriteTypeParameter(Document doc, long typeId, string paramName, object rawValue);
}
