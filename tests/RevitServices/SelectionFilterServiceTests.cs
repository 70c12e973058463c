/*
 * Tests SelectionFilterService on two doors whose marks differ in case and length, a wall sharing
 * a door's mark, and a door without a Mark. It checks that categories are listed in
 * case-insensitive name order and that instance parameter names are gathered once and sorted. It
 * also filters ids by allowed category and one parameter rule for each operator.
 */
using Autodesk.Revit.DB;
using VELDELIA.RevitServices;
using Xunit;
using static FABAtool.Tests.RevitDocuments;

namespace FABAtool.Tests;

public class SelectionFilterServiceTests
{
    private readonly Document _doc = new();
    private readonly Element _d1, _d10, _wall, _bareDoor;

    public SelectionFilterServiceTests()
    {
        _d1 = Element(_doc, BuiltInCategory.OST_Doors).With("Mark", StorageType.String, "D-1");
        _d10 = Element(_doc, BuiltInCategory.OST_Doors).With("Mark", StorageType.String, "d-10");
        _wall = Element(_doc, BuiltInCategory.OST_Walls).With("Mark", StorageType.String, "D-1").With("Comments", StorageType.String, "");
        _bareDoor = Element(_doc, BuiltInCategory.OST_Doors);
    }

    [Fact]
    public void ListsCategoriesAndTheParameterNamesOfTheInstances()
    {
        var service = new SelectionFilterService();

        var categories = service.GetSelectableCategories(_doc).Select(c => c.Name).ToList();

        Assert.Contains("Doors", categories);
        Assert.Equal(categories.OrderBy(n => n, StringComparer.OrdinalIgnoreCase), categories);
        // Comments exists only on the wall and still appears, so names are collected across all
        // categories.
        Assert.Equal(new[] { "Comments", "Mark" }, service.GetCommonParameterNames(_doc));
    }

    /// <summary>
    /// Comparisons ignore case, regex included: "d-1" equals "D-1", "D-1" is contained in "d-10",
    /// and ^d-\d$ matches "D-1". The single \d rejects "d-10" under both regex operators.
    /// </summary>
    [Theory]
    [InlineData(ParameterMatchOperator.Equals, "d-1", new[] { "D-1" })]
    [InlineData(ParameterMatchOperator.Contains, "D-1", new[] { "D-1", "d-10" })]
    [InlineData(ParameterMatchOperator.DoesNotEqual, "D-1", new[] { "d-10" })]
    [InlineData(ParameterMatchOperator.DoesNotContain, "d-10", new[] { "D-1" })]
    [InlineData(ParameterMatchOperator.MatchesRegex, @"^d-\d$", new[] { "D-1" })]
    [InlineData(ParameterMatchOperator.DoesNotMatch, @"^D-\d$", new[] { "d-10" })]
    public void FilterKeepsTheIdsOfTheAllowedCategoriesWhoseParameterMatches(ParameterMatchOperator op, string value, string[] expectedMarks)
    {
        var spec = new SelectionFilterSpec();
        spec.AllowedCategoryIds.Add(Category.Of(BuiltInCategory.OST_Doors).Id);
        spec.Rules.Add(new RuntimeParameterRule { ParameterName = "Mark", Operator = op, Value = value });

        // The wall is dropped for its category despite its D-1 mark, and the door without a Mark
        // is dropped under every operator, the negative ones included.
        var kept = new SelectionFilterService().Filter(_doc, new[] { _d1.Id, _d10.Id, _wall.Id, _bareDoor.Id }, spec);

        Assert.Equal(expectedMarks, kept.Select(id => _doc.GetElement(id).LookupParameter("Mark").AsString()));
    }
}
