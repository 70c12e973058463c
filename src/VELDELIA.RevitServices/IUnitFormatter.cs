/*
 * Declares formatting of a parameter value as text, parsing text back to an internal double, and
 * an Invalidate call.
 */
using Autodesk.Revit.DB;
using VELDELIARevitElement;

namespace VELDELIA.RevitServices;

public interface IUnitFormatter
{
    string Format(Document doc, VELDELIARevitParameter parameter);
    bool TryParse(Document doc, VELDELIARevitParameter parameter, string input, out double internalValue);

    void Invalidate();
}
