// Revit stand-in (RevitAPI): a parameter holds one value of its storage type; Set refuses other types,
// read-only parameters, and changes outside an open transaction (journalled for rollback).
namespace Autodesk.Revit.DB
{
    public enum StorageType { None = 0, Integer = 1, Double = 2, String = 3, ElementId = 4 }

    public class ForgeTypeId : IEquatable<ForgeTypeId>
    {
        public ForgeTypeId() : this("") { }
        public ForgeTypeId(string typeId) { TypeId = typeId ?? ""; }
        public string TypeId { get; }
        public bool Empty() => TypeId.Length == 0;
        public bool Equals(ForgeTypeId other) => other is not null && other.TypeId == TypeId;
        public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
        public override int GetHashCode() => TypeId.GetHashCode();
        public override string ToString() => TypeId;
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
    }

    public abstract class Definition
    {
        private readonly ForgeTypeId _dataType;
        protected Definition(string name, ForgeTypeId dataType)
        {
            Name = name;
            _dataType = dataType ?? new ForgeTypeId();
        }
        public string Name { get; }
        public ForgeTypeId GetDataType() => _dataType;
    }

    public class InternalDefinition : Definition
    {
        private static long _nextId = 500000;

        public InternalDefinition(string name, ForgeTypeId dataType = null, BuiltInParameter builtInParameter = BuiltInParameter.INVALID)
            : base(name, dataType)
        {
            BuiltInParameter = builtInParameter;
            Id = builtInParameter != BuiltInParameter.INVALID ? new ElementId((long)builtInParameter) : new ElementId(Interlocked.Increment(ref _nextId));
        }
        public BuiltInParameter BuiltInParameter { get; }
        public ElementId Id { get; }
    }

    public class ExternalDefinition : Definition
    {
        public ExternalDefinition(string name, ForgeTypeId dataType, Guid guid) : base(name, dataType) { GUID = guid; }
        public Guid GUID { get; }
        public bool Visible { get; set; } = true;
    }

    public class Parameter
    {
        private object _value;

        /// <summary>Stand-in only: a parameter with its definition and first value, made while a test builds a document.</summary>
        public Parameter(Definition definition, StorageType storageType, object value = null, bool isReadOnly = false)
        {
            Definition = definition;
            StorageType = storageType;
            IsReadOnly = isReadOnly;
            _value = value is int i && storageType == StorageType.Double ? (double)i : value;
        }

        /// <summary>Stand-in only: a parameter of its own name.</summary>
        public Parameter(string name, StorageType storageType, object value = null, ForgeTypeId dataType = null, bool isReadOnly = false)
            : this(new InternalDefinition(name, dataType), storageType, value, isReadOnly) { }

        /// <summary>Stand-in only: a built-in parameter.</summary>
        public Parameter(BuiltInParameter builtIn, string name, StorageType storageType, object value = null, ForgeTypeId dataType = null, bool isReadOnly = false)
            : this(new InternalDefinition(name, dataType, builtIn), storageType, value, isReadOnly) { }

        public Definition Definition { get; }
        public StorageType StorageType { get; }
        /// <summary>
        /// IsReadOnly can be set here, while Revit's IsReadOnly has only a getter.
        /// </summary>
        public bool IsReadOnly { get; set; }
        public Element Element { get; internal set; }
        public bool HasValue => _value != null;
        public bool IsShared => Definition is ExternalDefinition;
        public Guid GUID => Definition is ExternalDefinition e ? e.GUID : throw new Exceptions.InvalidOperationException("The parameter is not shared.");
        /// <summary>
        /// A shared parameter's Id is made from the hash of its name, which .NET does not keep
        /// equal from one run to the next; in Revit it is the id of the shared parameter's element
        /// in the document.
        /// </summary>
        public ElementId Id => Definition is InternalDefinition d ? d.Id : new ElementId(Math.Abs((long)Definition.Name.GetHashCode()));
        public bool UserModifiable => !IsReadOnly;

        public string AsString() => StorageType == StorageType.String ? _value as string : null;
        public int AsInteger() => StorageType == StorageType.Integer && _value is int i ? i : 0;
        public double AsDouble() => StorageType == StorageType.Double && _value is double d ? d : 0.0;
        public ElementId AsElementId() => StorageType == StorageType.ElementId && _value is ElementId id ? id : ElementId.InvalidElementId;

        public string AsValueString()
        {
            switch (StorageType)
            {
                case StorageType.String: return AsString();
                case StorageType.Integer:
                    if (!HasValue) return null;
                    return Definition.GetDataType() == SpecTypeId.Boolean.YesNo ? (AsInteger() != 0 ? "Yes" : "No") : AsInteger().ToString();
                // Doubles come out as the stored internal number with at most three decimals in
                // the invariant culture, unlike Revit, which formats them in the document's
                // display units.
                case StorageType.Double: return HasValue ? AsDouble().ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) : null;
                case StorageType.ElementId: return Element?.Document.GetElement(AsElementId())?.Name;
                default: return null;
            }
        }

        public bool Set(string value) => SetValue(StorageType.String, value);
        public bool Set(int value) => SetValue(StorageType.Integer, value);
        public bool Set(double value) => SetValue(StorageType.Double, value);
        public bool Set(ElementId value) => SetValue(StorageType.ElementId, value);

        private bool SetValue(StorageType type, object value)
        {
            if (type != StorageType || IsReadOnly) return false;
            if (Element != null)
            {
                Element.Document.RequireTransaction();
                var old = _value;
                Element.Document.Record(() => _value = old);
            }
            _value = value;
            return true;
        }
    }
}
