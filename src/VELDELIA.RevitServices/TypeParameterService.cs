/*
 * Reads Revit element types, either all types in one category or the types of the currently
 * selected elements, into sorted DTOs whose parameters are grouped by storage kind, and writes one
 * named parameter back onto a type. Both read paths feed each type through BuildTypeDto, which
 * takes names from ResolveNames and the parameter records from PopulateParameters. Writing looks
 * up the parameter with FindParameterByName and converts the incoming value in ApplyValue inside
 * its own transaction. All helpers are static and the service keeps no state between calls.
 */
using System.Globalization;
using Autodesk.Revit.DB;
using VELDELIA.Infrastructure;
using VELDELIARevitElement;

namespace VELDELIA.RevitServices
{
    public class TypeParameterService : ITypeParameterService, IRegisterAsService
    {
        public IReadOnlyList<TypeCategoryDescriptor> Categories => TypeCategoryDescriptor.Defaults;

        /// <summary>
        /// Collects element types, not instances, in the category; types whose DTO fails to build
        /// are dropped, and the rest are sorted by family then type name, ignoring case.
        /// </summary>
        public List<VELDELIARevitType> GetTypesInCategory(Autodesk.Revit.DB.Document doc, BuiltInCategory builtInCategory)
        {
            var types = new FilteredElementCollector(doc)
                .OfCategory(builtInCategory)
                .WhereElementIsElementType()
                .ToElements();

            // Capacity is the collected count, but fewer entries may be added because BuildTypeDto
            // returns null on failure.
            var result = new List<VELDELIARevitType>(types.Count);
            foreach (var element in types)
            {
                var dto = BuildTypeDto(element, builtInCategory);
                if (dto != null) result.Add(dto);
            }

            return result
                .OrderBy(t => t.FamilyName, StringComparer.OrdinalIgnoreCase)
                .ThenBy(t => t.TypeName, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Resolves the selected elements to their types, so the result describes types rather than
        /// the selected instances.
        /// </summary>
        public List<VELDELIARevitType> GetTypesForSelection(Autodesk.Revit.UI.UIDocument uiDoc)
        {
            var doc = uiDoc.Document;
            var ids = uiDoc.Selection.GetElementIds();
            if (ids.Count == 0) return new List<VELDELIARevitType>();

            // Distinct, valid type ids. Multiple matching instances collapse to a single type.
            var typeIds = new HashSet<long>();
            var types = new List<Element>();
            foreach (var id in ids)
            {
                var element = doc.GetElement(id);
                if (element == null) continue;
                var typeId = element.GetTypeId();
                if (typeId == null) continue;
                if (typeId == ElementId.InvalidElementId) continue;
                // HashSet.Add returns false for a type already seen, so three selected walls of
                // one type yield a single entry.
                if (!typeIds.Add(typeId.Value)) continue;
                var type = doc.GetElement(typeId);
                if (type != null) types.Add(type);
            }

            // Category may be absent on certain ElementTypes; fall back to -1.
            var result = new List<VELDELIARevitType>(types.Count);
            foreach (var type in types)
            {
                // If the category id is not a named BuiltInCategory member, ToString in
                // BuildTypeDto gives its digits, for example "-1".
                var bic = (BuiltInCategory)(type.Category != null ? type.Category.Id.Value : -1L);
                var dto = BuildTypeDto(type, bic);
                if (dto != null) result.Add(dto);
            }

            // Category name sorts first here because a selection can mix categories.
            return result
                .OrderBy(t => t.Category, StringComparer.OrdinalIgnoreCase)
                .ThenBy(t => t.FamilyName, StringComparer.OrdinalIgnoreCase)
                .ThenBy(t => t.TypeName, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Returns false without changing the model when the type is missing, the name matches no
        /// parameter, the parameter is read-only, the value cannot be applied, or anything throws;
        /// otherwise the change is committed in a transaction named after the parameter.
        /// </summary>
        public bool WriteTypeParameter(Autodesk.Revit.DB.Document doc, long typeId, string paramName, object rawValue)
        {
            var element = doc.GetElement(new ElementId(typeId));
            if (element == null) return false;

            // Name matching is exact and case-sensitive, and the first match is the one written.
            var param = FindParameterByName(element, paramName);
            if (param == null || param.IsReadOnly) return false;

            using var tx = new Transaction(doc, "Edit " + paramName);
            tx.Start();
            try
            {
                // Rolling back on a rejected value keeps the model unchanged instead of committing
                // an empty transaction.
                if (!ApplyValue(param, rawValue))
                {
                    tx.RollBack();
                    return false;
                }
                tx.Commit();
                return true;
            }
            catch
            {
                tx.RollBack();
                return false;
            }
        }

        /// <summary>
        /// Returns null for a null element or any exception, so one bad type cannot abort the whole
        /// listing.
        /// </summary>
        private static VELDELIARevitType? BuildTypeDto(Element element, BuiltInCategory bic)
        {
            try
            {
                if (element == null) return null;
                var (family, type) = ResolveNames(element);
                var dto = new VELDELIARevitType
                {
                    Id = element.Id.Value,
                    UniqueId = element.UniqueId,
                    Name = element.Name,
                    Category = element.Category?.Name ?? string.Empty,
                    BuiltInCategory = bic.ToString(),
                    FamilyName = family,
                    TypeName = type
                };

                PopulateParameters(dto, element);
                return dto;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The family name is empty for elements that are not ElementType.
        /// </summary>
        private static (string family, string type) ResolveNames(Element element)
        {
            var typeName = element.Name ?? string.Empty;
            var family = (element as ElementType)?.FamilyName ?? string.Empty;
            return (family, typeName);
        }

        /// <summary>
        /// Every parameter is read into a record before the storage-kind switch decides its group;
        /// a parameter that throws is skipped alone.
        /// </summary>
        private static void PopulateParameters(VELDELIARevitType dto, Element element)
        {
            foreach (Parameter p in element.Parameters)
            {
                try
                {
                    if (p?.Definition == null) continue;
                    var def = p.Definition;
                    // DefinitionId is set only for internal definitions and Formula is always
                    // empty.
                    var record = new VELDELIARevitParameter
                    {
                        Name = def.Name,
                        StorageType = p.StorageType.ToString(),
                        IsReadOnly = p.IsReadOnly,
                        DefinitionId = (def as InternalDefinition)?.Id.Value is long id ? (int)id : null,
                        Formula = string.Empty,
                        BuiltInId = ResolveBuiltInName(p),
                        SpecType = ResolveSpecTypeId(def),
                        Value = ReadValue(p)
                    };

                    // ElementId and other storage kinds are read but stored in no group.
                    // Of parameters sharing a name the first one read is kept, the one that
                    // WriteTypeParameter writes.
                    switch (p.StorageType)
                    {
                        case StorageType.Integer:
                            // Integer parameters with the yes/no spec go to their own group, so a
                            // checkbox value is kept apart from plain integers.
                            if (IsYesNo(p)) dto.YesNoParameters.TryAdd(def.Name, record);
                            else dto.IntegerParameters.TryAdd(def.Name, record);
                            break;
                        case StorageType.Double:
                            dto.NumberParameters.TryAdd(def.Name, record);
                            break;
                        case StorageType.String:
                            dto.TextParameters.TryAdd(def.Name, record);
                            break;
                        default:
                            break;
                    }
                }
                catch
                {
                    // Best-effort population; skip individual parameters that fail to materialise.
                }
            }
        }

        /// <summary>
        /// Yields the BuiltInParameter member name only when the parameter id fits in int and is a
        /// defined enum value; otherwise it returns an empty string.
        /// </summary>
        private static string ResolveBuiltInName(Parameter param)
        {
            try
            {
                var elementId = param.Id;
                if (elementId == null) return string.Empty;
                var id = elementId.Value;
                // Checking the range before the cast stops a long id from being truncated into an
                // unrelated enum value.
                if (id < int.MinValue || id > int.MaxValue) return string.Empty;
                if (!Enum.IsDefined(typeof(BuiltInParameter), (int)id)) return string.Empty;
                return ((BuiltInParameter)(int)id).ToString();
            }
            catch { return string.Empty; }
        }

        /// <summary>
        /// The spec type id string is what UnitFormatter.ResolveSpec later turns back into a
        /// ForgeTypeId; it is empty when none is available.
        /// </summary>
        private static string ResolveSpecTypeId(Definition def)
        {
            try { return def.GetDataType()?.TypeId ?? string.Empty; } catch { return string.Empty; }
        }

        /// <summary>
        /// Compares the spec type id strings and treats any failure as not yes/no.
        /// </summary>
        private static bool IsYesNo(Parameter param)
        {
            try { return param.Definition.GetDataType()?.TypeId == SpecTypeId.Boolean.YesNo.TypeId; }
            catch { return false; }
        }

        /// <summary>
        /// ElementId values are stored as their long id, and unknown storage kinds as an empty
        /// string.
        /// </summary>
        private static object? ReadValue(Parameter p) => p.StorageType switch
        {
            StorageType.String  => p.AsString() ?? string.Empty,
            StorageType.Integer => p.AsInteger(),
            StorageType.Double  => p.AsDouble(),
            StorageType.ElementId => p.AsElementId().Value,
            _ => string.Empty
        };

        private static Parameter? FindParameterByName(Element element, string paramName)
        {
            foreach (Parameter p in element.Parameters)
            {
                if (p?.Definition != null && p.Definition.Name == paramName) return p;
            }
            return null;
        }

        /// <summary>
        /// Converts the raw value by storage kind and returns the result of Parameter.Set;
        /// unsupported kinds are never written.
        /// </summary>
        private static bool ApplyValue(Parameter param, object? rawValue)
        {
            switch (param.StorageType)
            {
                case StorageType.String:
                    return param.Set(rawValue?.ToString() ?? string.Empty);

                case StorageType.Integer:
                    if (rawValue is bool b) return param.Set(b ? 1 : 0);
                    // For yes/no parameters any nonzero int becomes 1, so 5 writes 1 and 0 stays
                    // 0; plain integers pass through unchanged.
                    if (rawValue is int i) return param.Set(IsYesNo(param) && i != 0 ? 1 : i);
                    // Any other value is handled through its trimmed text.
                    var s = rawValue?.ToString()?.Trim() ?? string.Empty;
                    if (IsYesNo(param))
                    {
                        if (bool.TryParse(s, out var bo)) return param.Set(bo ? 1 : 0);
                        // Yes/no text accepts "true"/"false" or integer text, where "2" writes 1;
                        // anything else returns false without writing.
                        if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var yn))
                            return param.Set(yn != 0 ? 1 : 0);
                        return false;
                    }
                    // Invariant integer parsing accepts " 42 " as 42 and rejects "4.2".
                    return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var iv) && param.Set(iv);

                case StorageType.Double:
                    // A boxed double is written as given, with no unit conversion.
                    if (rawValue is double dbl) return param.Set(dbl);
                    var ds = rawValue?.ToString()?.Trim() ?? string.Empty;
                    // Invariant float parsing accepts "1.5" and rejects "1,5", because thousands
                    // separators are not allowed.
                    return double.TryParse(ds, NumberStyles.Float, CultureInfo.InvariantCulture, out var dv) && param.Set(dv);

                default:
                    return false;
            }
        }
    }
}
