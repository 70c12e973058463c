/*
 * Checks DateClass against dates in six layouts, each of which must be recognised as a date
 * needing reformatting and come back as year-month-day joined by dashes. Dotted and dashed dates
 * must read day first even under a US culture. DateisNewerThan must report only a strictly later
 * date.
 */
using System.Globalization;
using FenroVo;
using Xunit;

namespace FABAtool.Tests;

public class DateClassTests
{
    [Theory]
    [InlineData("15.03.2024")]
    [InlineData("03.15.2024")]
    [InlineData("15-03-2024")]
    [InlineData("03-15-2024")]
    [InlineData("2024.03.15")]
    [InlineData("2024-03-15")]
    public void AcceptedFormats_BecomeStandardFormat(string date)
    {
        Assert.True(DateClass.IsDateButNotCorrectFormat(date));
        Assert.Equal("2024-03-15", DateClass.ReturnDateInCorrectFormat(date));
    }

    [Fact]
    public void DottedAndDashedDatesReadDayFirst()
    {
        var culture = CultureInfo.CurrentCulture;
        // Under en-US a month-first reading would give 4 March. Expecting 3 April shows that the
        // day-first reading does not follow the current culture. The finally block puts the
        // culture back for later tests.
        CultureInfo.CurrentCulture = new CultureInfo("en-US");
        try
        {
            Assert.Equal(new[] { "2024-04-03", "2024-04-03" }, new[] { "03.04.2024", "03-04-2024" }.Select(DateClass.ReturnDateInCorrectFormat));
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    /// <summary>
    /// Equal dates give false, so "newer" here means strictly later.
    /// </summary>
    [Theory]
    [InlineData("2024-03-16", "2024-03-15", true)]
    [InlineData("2024-03-15", "2024-03-15", false)]
    [InlineData("2023-12-31", "2024-01-01", false)]
    public void DateisNewerThan_ComparesDates(string date, string against, bool expected) =>
        Assert.Equal(expected, DateClass.DateisNewerThan(date, against));
}
