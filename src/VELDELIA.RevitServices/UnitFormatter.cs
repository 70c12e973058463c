/*
 * Turns double-valued parameter records into unit-aware display text and parses user input back
 * into Revit internal values. Non-double values are passed through as plain text. The unit for
 * length specs comes from user preferences, which are loaded once and cached on the instance until
 * Invalidate clears them. Every other spec uses the document's own unit settings. Format and
 * TryParse resolve the display unit the same way, so parsed text matches what was shown.
 */
using System.Globalization;
using Autodesk.Revit.DB;
using VELDELIA.Infrastructure;
using VELDELIA.Settings;
using VELDELIARevitElement;

namespace VELDELIA.RevitServices
{
    public class UnitFormatter : IUnitFormatter, IRegisterAsService
    {
        /// <summary>
        /// Filled lazily by Prefs and cleared by Invalidate, so a changed length preference takes
        /// effect at the next lookup.
        /// </summary>
        private UserPreferences? _prefsCache;

        public string Format(Document doc, VELDELIARevitParameter parameter)
        {
            // Only Double storage holding a boxed double is unit-formatted; everything else falls
            // back to ToString, and null becomes empty.
            if (!(IsDouble(parameter) && parameter.Value is double internalValue))
            {
                return parameter.Value?.ToString() ?? string.Empty;
            }

            var spec = ResolveSpec(parameter);
            if (spec == null)
            {
                // Without a spec the internal value is shown with up to three decimals, so 1.23456
                // becomes "1.235".
                return internalValue.ToString("0.###", CultureInfo.InvariantCulture);
            }

            try
            {
                var displayUnit = ResolveDisplayUnit(doc, spec);
                if (displayUnit == null)
                {
                    // A null display unit means the document's own format options are used
                    // unchanged.
                    return UnitFormatUtils.Format(doc.GetUnits(), spec, internalValue, true);
                }
                var tweaked = new FormatOptions(displayUnit);
                var opts = new FormatValueOptions();
                opts.SetFormatOptions(tweaked);
                return UnitFormatUtils.Format(doc.GetUnits(), spec, internalValue, true, opts);
            }
            catch
            {
                return internalValue.ToString("0.###", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// On success internalValue is in Revit internal units; blank input, non-double parameters,
        /// a missing spec, or unparseable text return false.
        /// </summary>
        public bool TryParse(Document doc, VELDELIARevitParameter parameter, string input, out double internalValue)
        {
            internalValue = 0;
            if (string.IsNullOrWhiteSpace(input)) return false;
            if (!IsDouble(parameter)) return false;

            var spec = ResolveSpec(parameter);
            if (spec == null) return false;

            try
            {
                // Revit parsing comes first because it understands unit suffixes such as "mm"; a bare
                // number is read in the display unit, the one Format shows.
                var parsing = new ValueParsingOptions();
                parsing.SetFormatOptions(new FormatOptions(ResolveDisplayUnit(doc, spec)));
                if (UnitFormatUtils.TryParse(doc.GetUnits(), spec, input, parsing, out var v))
                {
                    internalValue = v;
                    return true;
                }

                // Fallback: bare number expressed in current display unit.
                if (double.TryParse(input.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var numeric))
                {
                    var displayUnit = ResolveDisplayUnit(doc, spec);
                    internalValue = displayUnit != null
                        ? UnitUtils.ConvertToInternalUnits(numeric, displayUnit)
                        : numeric;
                    return true;
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

        public void Invalidate() => _prefsCache = null;

        private UserPreferences Prefs()
        {
            // When loading fails, the defaults of a fresh UserPreferences are kept and cached all
            // the same.
            if (_prefsCache != null) return _prefsCache;
            var prefs = new UserPreferences();
            var svc = SettingsLocator.Current;
            try { svc?.Load(null, prefs); } catch { /* defaults already populated */ }
            _prefsCache = prefs;
            return prefs;
        }

        private static bool IsDouble(VELDELIARevitParameter p) =>
            string.Equals(p.StorageType, StorageType.Double.ToString(), StringComparison.OrdinalIgnoreCase);

        private static ForgeTypeId? ResolveSpec(VELDELIARevitParameter p)
        {
            if (string.IsNullOrEmpty(p.SpecType)) return null;
            try { return new ForgeTypeId(p.SpecType); }
            catch { return null; }
        }

        private ForgeTypeId? ResolveDisplayUnit(Document doc, ForgeTypeId spec)
        {
            // Length specs follow the user's preference rather than the document units; other
            // specs ask the document and get null on failure.
            if (spec.TypeId == SpecTypeId.Length.TypeId)
            {
                return LengthUnitFor(Prefs().DisplayUnit);
            }
            try
            {
                return doc.GetUnits().GetFormatOptions(spec).GetUnitTypeId();
            }
            catch { return null; }
        }

        /// <summary>
        /// Names must match exactly, including case, and any unrecognised name falls back to
        /// millimeters.
        /// </summary>
        private static ForgeTypeId LengthUnitFor(string preferenceName) => preferenceName switch
        {
            "Millimeters"     => UnitTypeId.Millimeters,
            "Centimeters"     => UnitTypeId.Centimeters,
            "Meters"          => UnitTypeId.Meters,
            "Decimal Feet"    => UnitTypeId.Feet,
            "Inches"          => UnitTypeId.Inches,
            "Feet and Inches" => UnitTypeId.FeetFractionalInches,
            _ => UnitTypeId.Millimeters
        };
    }
}
