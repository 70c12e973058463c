/*
 * Reads, validates and rewrites date strings, parsing with the current culture. Looser layouts
 * from AcceptedFormats are normalised to yyyy-MM-dd by ReturnDateInCorrectFormat, and
 * DateisNewerThan accepts only that standard layout, throwing otherwise, so other input must be
 * converted first.
 */
using System.Globalization;

namespace FenroVo;

public static class DateClass
{
    public const string StandardFormat = "yyyy-MM-dd";

    private static CultureInfo Culture => CultureInfo.CurrentCulture;

    public static string Today => DateTime.Now.ToString(StandardFormat);

    public static string Timestamp()
    {
        return DateTime.Now.ToString("yyyy-MM-dd-HHmm");
    }

    public static bool IsCorrectDateFormat(string date)
    {
        return DateTime.TryParseExact(date, StandardFormat, Culture, DateTimeStyles.None, out _);
    }

    /// <summary>
    /// Formats are tried in order, so "03/04/2024", "03.04.2024" and "03-04-2024" read as day 3,
    /// month 4. "/" stands for the current culture's date separator.
    /// </summary>
    public static readonly string[] AcceptedFormats = new string[]
    {
        "dd/MM/yyyy",
        "dd.MM.yyyy",
        "dd-MM-yyyy",
        "MM.dd.yyyy",
        "MM-dd-yyyy",
        "yyyy/MM/dd",
        "yyyy.MM.dd",
        "MM/dd/yy",
        "yyyy-MM-dd"
    };

    public static bool IsDateButNotCorrectFormat(string date)
    {
        // Also true for text already in StandardFormat, since that layout is in the list.
        return DateTime.TryParseExact(date, AcceptedFormats, Culture, DateTimeStyles.None, out _);
    }

    public static string ReturnDateInCorrectFormat(string date)
    {
        // The parse result is ignored: on no match newDate stays DateTime.MinValue, giving
        // "0001-01-01", while "03.04.2024" gives "2024-04-03".
        DateTime.TryParseExact(date, AcceptedFormats, Culture, DateTimeStyles.None, out var newDate);

        return newDate.ToString(StandardFormat);
    }

    public static bool DateisNewerThan(string dateToCheck, string dateToCheckAgainst)
    {
        var newer = DateTime.ParseExact(dateToCheck, StandardFormat, Culture);
        var older = DateTime.ParseExact(dateToCheckAgainst, StandardFormat, Culture);

        // Strictly later only, so equal dates return false.
        return newer.CompareTo(older) > 0;
    }
}
