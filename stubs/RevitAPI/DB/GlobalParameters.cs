// Revit stand-in (RevitAPI): global parameters are elements of the document holding a typed value.
namespace Autodesk.Revit.DB
{
    public abstract class ParameterValue { }

    public class IntegerParameterValue : ParameterValue
    {
        public IntegerParameterValue(int value) { Value = value; }
        public int Value { get; set; }
    }

    public class GlobalParameter : Element
    {
        private readonly InternalDefinition _definition;
        private readonly ParameterValue _value;

        /// <summary>Stand-in only: a global parameter of a data type with its value.</summary>
        public GlobalParameter(Document document, string name, ForgeTypeId dataType, ParameterValue value) : base(document)
        {
            Name = name;
            _definition = new InternalDefinition(name, dataType);
            _value = value;
        }

        public InternalDefinition GetDefinition() => _definition;
        public ParameterValue GetValue() => _value;
    }

    public static class GlobalParametersManager
    {
        public static bool AreGlobalParametersAllowed(Document document) => true;

        public static ISet<ElementId> GetAllGlobalParameters(Document document) =>
            document.Elements.OfType<GlobalParameter>().Select(g => g.Id).ToHashSet();
    }
}
