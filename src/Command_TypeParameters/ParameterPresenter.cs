using Autodesk.Revit.DB;
using VELDELIA.RevitServices;
using VELDELIARevitElement;
using System;

namespace Command_TypeParameters
{
    /// <summary>
    /// Adapts a raw <see cref="VELDELIARevitParameter"/> into typed
    /// formatted/parsed values for the parameter editors.
    /// </summary>
    public class ParameterPresenter
    {
        private readonly Document _doc;
        private readonly IUnitFormatter _formatter;
        /// <summary>
        /// Receives type id, parameter name and value; the caller decides how the write reaches the
        /// document.
        /// </summary>
        private readonly Action<long, string, object> _writeAction;

        public ParameterPresenter(Document doc, IUnitFormatter formatter, Action<long, string, object> writeAction)
        {
            _doc = doc;
            _formatter = formatter;
            _writeAction = writeAction;
        }

        public string Format(VELDELIARevitParameter parameter) => _formatter.Format(_doc, parameter);

        /// <summary>
        /// Parse a user-typed string into a value that can be written back.
        /// For double-valued parameters the input goes through the unit formatter;
        /// everything else passes through as a string.
        /// </summary>
        public bool TryParse(VELDELIARevitParameter parameter, string input, out object internalValue)
        {
            // Storage type is compared by name, ignoring case, against the Revit enum text.
            if (string.Equals(parameter.StorageType, StorageType.Double.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                // The formatter converts display units to the internal value.
                if (_formatter.TryParse(_doc, parameter, input, out var parsedValue))
                {
                    internalValue = parsedValue;
                    return true;
                }
                internalValue = 0.0;
                return false;
            }

            // Text and integer input is passed on unparsed, so integer validation is left to the
            // writer.
            internalValue = input;
            return true;
        }

        public void Write(long typeId, string paramName, object internalValue) =>
            _writeAction(typeId, paramName, internalValue);
    }
}
