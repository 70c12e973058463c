/*
 * Checks that UnitFormatter turns a length stored in Revit's internal feet into text and back:
 * 1200/304.8 ft is 1200 mm, which is expected to format as "1200", and "1300" is expected to parse
 * to 1300/304.8 ft within nine decimal places.
 */
using Autodesk.Revit.DB;
using VELDELIA.RevitServices;
using VELDELIARevitElement;
using Xunit;

namespace FABAtool.Tests;

public class UnitFormatterTests
{
    [Fact]
    public void ALengthShownInTheDisplayUnitIsReadBackInIt()
    {
        var doc = new Document();
        doc.GetUnits().SetFormatOptions(SpecTypeId.Length, new FormatOptions(UnitTypeId.Meters));
        var length = new VELDELIARevitParameter { StorageType = "Double", SpecType = SpecTypeId.Length.TypeId, Value = 1200 / 304.8 };
        var formatter = new UnitFormatter();

        Assert.Equal("1200", formatter.Format(doc, length));
        Assert.True(formatter.TryParse(doc, length, "1300", out var feet));
        Assert.Equal(1300 / 304.8, feet, 9);
    }
}
