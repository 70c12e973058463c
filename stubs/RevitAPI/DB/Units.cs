// Revit stand-in (RevitAPI): units. Lengths are kept in feet and areas in square feet internally; the
// document shows lengths in millimetres unless set otherwise. Ids are the stand-in's own.
using System.Globalization;
using System.Text.RegularExpressions;

namespace Autodesk.Revit.DB
{
    public static partial class SpecTypeId
    {
        public static ForgeTypeId Length { get; } = new ForgeTypeId("stand-in.spec:length");
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId Millimeters { get; } = new ForgeTypeId("stand-in.unit:millimeters");
        public static ForgeTypeId Centimeters { get; } = new ForgeTypeId("stand-in.unit:centimeters");
        public static ForgeTypeId Meters { get; } = new ForgeTypeId("stand-in.unit:meters");
        public static ForgeTypeId Feet { get; } = new ForgeTypeId("stand-in.unit:feet");
        public static ForgeTypeId Inches { get; } = new ForgeTypeId("stand-in.unit:inches");
        public static ForgeTypeId FeetFractionalInches { get; } = new ForgeTypeId("stand-in.unit:feetFractionalInches");
        public static ForgeTypeId SquareMeters { get; } = new ForgeTypeId("stand-in.unit:squareMeters");
    }

    public static class UnitUtils
    {
        // Display units per internal unit (foot, or square foot for areas).
        private static readonly Dictionary<ForgeTypeId, double> _perInternal = new()
        {
            [UnitTypeId.Millimeters] = 304.8, [UnitTypeId.Centimeters] = 30.48, [UnitTypeId.Meters] = 0.3048,
            [UnitTypeId.Feet] = 1, [UnitTypeId.FeetFractionalInches] = 1, [UnitTypeId.Inches] = 12,
            [UnitTypeId.SquareMeters] = 0.09290304,
        };

        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value * Factor(unitTypeId);
        public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => value / Factor(unitTypeId);

        private static double Factor(ForgeTypeId unit) =>
            unit != null && _perInternal.TryGetValue(unit, out var f) ? f : throw new Exceptions.ArgumentException("The unit is not a measurable unit.");
    }

    public class FormatOptions
    {
        private ForgeTypeId _unit;
        public FormatOptions() { }
        public FormatOptions(ForgeTypeId unitTypeId) { _unit = unitTypeId; }
        public ForgeTypeId GetUnitTypeId() => _unit;
    }

    public class FormatValueOptions
    {
        private FormatOptions _options;
        public FormatOptions GetFormatOptions() => _options;
        public void SetFormatOptions(FormatOptions formatOptions) => _options = formatOptions;
    }

    public class ValueParsingOptions
    {
        private FormatOptions _options;
        public FormatOptions GetFormatOptions() => _options;
        public void SetFormatOptions(FormatOptions formatOptions) => _options = formatOptions;
    }

    public class Units
    {
        private readonly Dictionary<ForgeTypeId, FormatOptions> _options = new()
        {
            [SpecTypeId.Length] = new FormatOptions(UnitTypeId.Millimeters),
        };

        /// <summary>
        /// Only Length has a default here, so any other spec throws until it is set. Revit has
        /// format options for every measurable spec.
        /// </summary>
        public FormatOptions GetFormatOptions(ForgeTypeId specTypeId) =>
            _options.TryGetValue(specTypeId, out var o) ? o : throw new Exceptions.ArgumentException("The spec is not measurable.");

        public void SetFormatOptions(ForgeTypeId specTypeId, FormatOptions options) => _options[specTypeId] = options;
    }

    public partial class Document
    {
        private Units _units;
        public Units GetUnits() => _units ??= new Units();
    }

    /// <summary>Numbers are written and read with a '.' decimal point; a typed unit symbol overrides the unit.</summary>
    public static class UnitFormatUtils
    {
        private static readonly Regex _number = new(@"^\s*([-+]?(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?)\s*(mm|cm|m²|m|ft|'|in|"")?\s*$");
        private static readonly Dictionary<string, ForgeTypeId> _symbols = new()
        {
            ["mm"] = UnitTypeId.Millimeters, ["cm"] = UnitTypeId.Centimeters, ["m"] = UnitTypeId.Meters,
            ["ft"] = UnitTypeId.Feet, ["'"] = UnitTypeId.Feet, ["in"] = UnitTypeId.Inches, ["\""] = UnitTypeId.Inches,
            ["m²"] = UnitTypeId.SquareMeters,
        };

        public static string Format(Units units, ForgeTypeId specTypeId, double value, bool forEditing) =>
            Format(units, specTypeId, value, forEditing, null);

        /// <summary>
        /// forEditing is ignored and no unit symbol is written. Revit rounds and labels the value
        /// according to the accuracy and symbol in the format options.
        /// </summary>
        public static string Format(Units units, ForgeTypeId specTypeId, double value, bool forEditing, FormatValueOptions options)
        {
            var unit = options?.GetFormatOptions()?.GetUnitTypeId() ?? units.GetFormatOptions(specTypeId).GetUnitTypeId();
            return UnitUtils.ConvertFromInternalUnits(value, unit).ToString("0.###", CultureInfo.InvariantCulture);
        }

        public static bool TryParse(Units units, ForgeTypeId specTypeId, string stringToParse, out double value) =>
            TryParse(units, specTypeId, stringToParse, null, out value);

        public static bool TryParse(Units units, ForgeTypeId specTypeId, string stringToParse, ValueParsingOptions options, out double value)
        {
            value = 0;
            var m = _number.Match(stringToParse ?? "");
            if (!m.Success) return false;
            var unit = m.Groups[2].Success ? _symbols[m.Groups[2].Value]
                : options?.GetFormatOptions()?.GetUnitTypeId() ?? units.GetFormatOptions(specTypeId).GetUnitTypeId();
            value = UnitUtils.ConvertToInternalUnits(double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), unit);
            return true;
        }
    }
}
