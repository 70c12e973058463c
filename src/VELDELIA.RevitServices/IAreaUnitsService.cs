/*
 * Contract for listing a Revit document's area schemes and area parameter names, and for
 * distributing areas by the given settings.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using VELDELIA.Infrastructure;

namespace VELDELIA.RevitServices
{
    public interface IAreaUnitsService : IRegisterAsService
    {
        IList<string> GetAreaSchemes(Document doc);
        IList<string> GetAreaParameterNames(Document doc);
        AreaUnitsResult DistributeAreas(Document doc, AreaUnitsSettings settings);
    }
}
