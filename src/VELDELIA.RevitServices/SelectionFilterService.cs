using System.Globalization;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using VELDELIA.Infrastructure;
using VELDELIA.Settings;

namespace VELDELIA.RevitServices;

/// <summary>One selectable category entry shown in the Selection Filter UI.</summary>
public class CategoryOption
{
    public string Name { get; }
    public ElementId CategoryId { get; }
    public CategoryOption(string name, ElementId categoryId) { Name = name; CategoryId = categoryId; }
}

public class SelectionFilterService : ISelectionFilterService, IRegisterAsService
{
    // Cap the number of elements sampled when building the parameter dropdown,
    // so a project with hundreds of thousands of instances doesn't take seconds
    // every time the UI opens.
    private const int ParameterSampleCap = 500;

    public IList<CategoryOption> GetSelectableCategories(Document doc)
    {
        var options = new List<CategoryOption>();
        foreach (Category cat in doc.Settings.Categories)
        {
            if (cat == null) continue;
            // Only categories that allow bound parameters (and have a name).
            if (!cat.AllowsBoundParameters) continue;
            if (string.IsNullOrEmpty(cat.Name)) continue;
            options.Add(new CategoryOption(cat.Name, cat.Id));
        }
        return options
            .OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    public IList<string> GetCommonParameterNames(Document doc)
    {
        // Case-insensitive, so "Mark" and "mark" collapse into one entry.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // This samples only the first instances the collector returns, so a parameter found only
        // on later elements is absent from the list.
        var collector = new FilteredElementCollector(doc)
            .WhereElementIsNotElementType()
            .Take(ParameterSampleCap);

        foreach (Element el in collector)
        {
            foreach (Parameter p in el.Parameters)
            {
                var def = p?.Definition;
                if (def is null) continue;
                string name = def.Name;
                if (string.IsNullOrEmpty(name)) continue;
                seen.Add(name);
            }
        }

        return seen.OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
    }

    public IList<ElementId> Filter(Document doc, IEnumerable<ElementId> input, SelectionFilterSpec spec)
    {
        // With no categories and no rules, the input passes through unchanged, including ids that
        // no longer resolve.
        if (spec.IsEmpty) return input.ToList();

        var result = new List<ElementId>();
        foreach (var id in input)
        {
            var el = doc.GetElement(id);
            // Ids whose element was deleted are dropped rather than failing the filter.
            if (el is null) continue;

            if (Matches(el, spec))
                result.Add(id);
        }
        return result;
    }

    private static bool Matches(Element element, SelectionFilterSpec spec)
    {
        // Category gate: if user selected ANY categories, the element must belong
        // to one of them. An empty allow-list means "no category restriction".
        if (spec.AllowedCategoryIds.Count > 0)
        {
            var catId = element.Category?.Id;
            // Elements without a category cannot pass a non-empty category list.
            if (catId is null) return false;
            if (!spec.AllowedCategoryIds.Contains(catId)) return false;
        }

        // Parameter gate: every rule (AND-combined) must hold. An empty rule
        // list is treated as "no parameter restriction".
        foreach (var rule in spec.Rules)
        {
            if (!RuleMatches(element, rule)) return false;
        }

        return true;
    }

    private static bool RuleMatches(Element element, RuntimeParameterRule rule)
    {
        // Empty parameter name = the rule slot exists but isn't actually
        // configured yet — don't filter on it.
        if (string.IsNullOrEmpty(rule.ParameterName)) return true;

        var param = element.LookupParameter(rule.ParameterName);
        // A missing parameter fails the rule. Every rule requires the parameter to exist on the
        // element.
        if (param is null) return false;

        string actual = ReadParameterAsString(param);
        // A null value becomes empty. Under Contains, an empty value matches every element that
        // has the parameter.
        string expected = rule.Value ?? "";

        return rule.Operator switch
        {
            ParameterMatchOperator.Equals            => string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase),
            ParameterMatchOperator.DoesNotEqual      => !string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase),
            ParameterMatchOperator.DoesNotContain    => actual.IndexOf(expected, StringComparison.OrdinalIgnoreCase) < 0,
            ParameterMatchOperator.MatchesRegex      => Regex.IsMatch(actual, expected, RegexOptions.IgnoreCase),
            ParameterMatchOperator.DoesNotMatch      => !Regex.IsMatch(actual, expected, RegexOptions.IgnoreCase),
            _ => actual.IndexOf(expected, StringComparison.OrdinalIgnoreCase) >= 0,
        };
    }

    private static string ReadParameterAsString(Parameter param)
    {
        // AsValueString is the most user-readable rendering Revit offers
        // (e.g. "4.50 m" instead of "4.5"), but it can return empty for
        // ints/IDs on some element types — fall back to storage-based reads
        // when that happens.
        try
        {
            string asValue = param.AsValueString();
            if (!string.IsNullOrEmpty(asValue)) return asValue;
        }
        catch { /* some element types throw on AsValueString; fall through */ }

        try
        {
            // Numbers use invariant culture, so 4.5 reads as "4.5" on any machine locale. Doubles
            // are in Revit internal units, not display units.
            return param.StorageType switch
            {
                StorageType.String  => param.AsString() ?? "",
                StorageType.Integer => param.AsInteger().ToString(CultureInfo.InvariantCulture),
                StorageType.Double  => param.AsDouble().ToString(CultureInfo.InvariantCulture),
                StorageType.ElementId => param.AsElementId().Value.ToString(CultureInfo.InvariantCulture),
                _ => "",
            };
        }
        catch { return ""; }
    }
}

/// <summary>
/// Fully-resolved filter ready to feed SelectionFilterService.Filter().
/// </summary>
public class SelectionFilterSpec
{
    /// <summary>Element category IDs that survive the category gate. Empty = no category restriction.</summary>
    public HashSet<ElementId> AllowedCategoryIds { get; } = new();

    /// <summary>Parameter rules combined with AND. Empty = no parameter restriction.</summary>
    public List<RuntimeParameterRule> Rules { get; } = new();

    /// <summary>
    /// Rules with blank names still count here, so such a spec runs the per-element loop and drops
    /// unresolvable ids.
    /// </summary>
    public bool IsEmpty => AllowedCategoryIds.Count == 0 && Rules.Count == 0;
}

public class RuntimeParameterRule
{
    /// <summary>
    /// Matched by the name LookupParameter returns first. With duplicate names on an element, only
    /// one parameter is checked.
    /// </summary>
    public string                 ParameterName { get; set; } = "";
    public ParameterMatchOperator Operator      { get; set; } = ParameterMatchOperator.Contains;
    public string                 Value         { get; set; } = "";
}
