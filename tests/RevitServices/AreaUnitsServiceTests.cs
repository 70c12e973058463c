/*
 * Tests AreaUnitsService.DistributeAreas on the configured area scheme. It shares an entrance's
 * area among the areas naming that entrance and passes a common room's total on to the apartments.
 * It then writes each apartment's total to a number parameter and a text parameter. Areas are
 * given in square metres and converted to internal units, and each test gets fresh settings naming
 * the parameters. The last test makes two of those names the same.
 */
using Autodesk.Revit.DB;
using VELDELIA.RevitServices;
using Xunit;

namespace FABAtool.Tests;

public class AreaUnitsServiceTests
{
    private readonly Document _doc = new();
    private readonly AreaUnitsSettings _settings = new()
    {
        AreaScheme = "Gross", ApartmentNumberParameter = "Number", EntranceNumberParameter = "Entrances",
        CommonRoomNumberParameter = "Commons", DistributedAreaParameter = "Distributed",
        DistributedAreaTextParameter = "Distributed text", DistributedText = "Shared", Precision = 1,
    };

    private Area AddArea(AreaScheme scheme, string number, string entrances, double squareMetres, string commons = "")
    {
        var area = new Area(_doc, scheme, UnitUtils.ConvertToInternalUnits(squareMetres, UnitTypeId.SquareMeters));
        area.AddParameter(new Parameter("Number", StorageType.String, number));
        area.AddParameter(new Parameter("Entrances", StorageType.String, entrances));
        area.AddParameter(new Parameter("Commons", StorageType.String, commons));
        area.AddParameter(new Parameter("Distributed", StorageType.Double, 0.0));
        area.AddParameter(new Parameter("Distributed text", StorageType.String, ""));
        return area;
    }

    [Fact]
    public void DistributesTheEntranceOverTheApartmentsThatShareIt()
    {
        var gross = new AreaScheme(_doc, "Gross");
        var net = new AreaScheme(_doc, "Net");
        var a1 = AddArea(gross, "A1", "E1", 50);
        // A2's entrance value has surrounding spaces and still joins E1. B1 lies in the Net
        // scheme, outside the configured Gross scheme, and stays untouched.
        var a2 = AddArea(gross, "A2", " E1 ", 30);
        var entrance = AddArea(gross, "E1", "E1", 20);
        var other = AddArea(net, "B1", "E1", 99);
        var service = new AreaUnitsService();

        var result = service.DistributeAreas(_doc, _settings);

        Assert.Equal(new[] { "Gross", "Net" }, service.GetAreaSchemes(_doc));
        Assert.Equal(new[] { "Commons", "Distributed", "Distributed text", "Entrances", "Number" }, service.GetAreaParameterNames(_doc));
        // The entrance's 20 m² is split equally rather than by size: A1 50 + 10 = 60 and A2 30 +
        // 10 = 40. The entrance itself gets the DistributedText and 0 in the number parameter.
        // Three Gross areas are processed and written.
        Assert.Equal((3, 3), (result.AreasProcessed, result.AreasWritten));
        Assert.Equal(new[] { "60m²", "40m²", "Shared", "" }, new[] { a1, a2, entrance, other }.Select(a => a.LookupParameter("Distributed text").AsString()));
        Assert.Equal(60, UnitUtils.ConvertFromInternalUnits(a1.LookupParameter("Distributed").AsDouble(), UnitTypeId.SquareMeters), 6);
        Assert.Equal(0, entrance.LookupParameter("Distributed").AsDouble());
    }

    [Fact]
    public void ACommonRoomPassesItsEntranceShareOnToTheApartmentsAndNotToTheEntrance()
    {
        var gross = new AreaScheme(_doc, "Gross");
        // Every area, the entrance and C1 included, names C1 as its common room.
        var entrance = AddArea(gross, "E1", "E1", 20, "C1");
        var a1 = AddArea(gross, "A1", "E1", 50, "C1");
        var a2 = AddArea(gross, "A2", "E1", 30, "C1");
        var common = AddArea(gross, "C1", "E1", 10, "C1");

        new AreaUnitsService().DistributeAreas(_doc, _settings);

        // The entrance's 20 goes to A1, A2 and C1; C1's 10 + 20/3 goes to A1 and A2, so the 110 stay 110.
        Assert.Equal(new[] { "Shared", "65m²", "45m²", "Shared" }, new[] { entrance, a1, a2, common }.Select(a => a.LookupParameter("Distributed text").AsString()));
        Assert.Equal(0, entrance.LookupParameter("Distributed").AsDouble());
    }

    [Fact]
    public void ParameterNamesConfiguredTwiceAbortTheRun()
    {
        var area = AddArea(new AreaScheme(_doc, "Gross"), "A1", "", 50);
        // This points the text output at the apartment-number parameter. The service must refuse
        // the run, write nothing and return one warning, leaving A1's number intact.
        _settings.DistributedAreaTextParameter = _settings.ApartmentNumberParameter;

        var result = new AreaUnitsService().DistributeAreas(_doc, _settings);

        Assert.Equal(0, result.AreasWritten);
        Assert.Single(result.Warnings);
        Assert.Equal("A1", area.LookupParameter("Number").AsString());
    }
}
