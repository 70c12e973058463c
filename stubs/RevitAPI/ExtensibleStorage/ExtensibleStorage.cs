// Revit stand-in (RevitAPI): extensible storage. Schemas are registered for the session; entities hold
// field values and are stored per element (Element.GetEntity / SetEntity).
namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public, Vendor, Application }

    public class Schema
    {
        private static readonly Dictionary<Guid, Schema> _registry = new();

        internal Schema(Guid guid, string name, Dictionary<string, Type> fields)
        {
            GUID = guid;
            SchemaName = name;
            Fields = fields;
        }

        public Guid GUID { get; }
        public string SchemaName { get; }
        internal Dictionary<string, Type> Fields { get; }

        public static Schema Lookup(Guid guid)
        {
            lock (_registry) return _registry.TryGetValue(guid, out var s) ? s : null;
        }

        internal static Schema Register(Schema schema)
        {
            lock (_registry)
            {
                if (_registry.ContainsKey(schema.GUID))
                    throw new Exceptions.InvalidOperationException("A schema with this GUID already exists.");
                return _registry[schema.GUID] = schema;
            }
        }
    }

    public class SchemaBuilder
    {
        private readonly Guid _guid;
        private readonly Dictionary<string, Type> _fields = new();
        private string _name = "";

        public SchemaBuilder(Guid guid) { _guid = guid; }

        public SchemaBuilder SetSchemaName(string name) { _name = name; return this; }
        /// <summary>
        /// The vendor id is ignored in this stub; Revit checks it.
        /// </summary>
        public SchemaBuilder SetVendorId(string vendorId) => this;
        /// <summary>
        /// Access levels are ignored here, unlike Revit, which enforces them.
        /// </summary>
        public SchemaBuilder SetReadAccessLevel(AccessLevel level) => this;
        public SchemaBuilder SetWriteAccessLevel(AccessLevel level) => this;

        public FieldBuilder AddSimpleField(string fieldName, Type fieldType)
        {
            _fields[fieldName] = fieldType;
            return new FieldBuilder();
        }

        public Schema Finish() => Schema.Register(new Schema(_guid, _name, new Dictionary<string, Type>(_fields)));
    }

    public class FieldBuilder
    {
        public FieldBuilder SetDocumentation(string documentation) => this;
    }

    public class Entity
    {
        private readonly Dictionary<string, object> _values = new();

        public Entity() { }

        public Entity(Schema schema) { Schema = schema; }

        internal Entity(Entity other)
        {
            Schema = other.Schema;
            foreach (var kv in other._values) _values[kv.Key] = kv.Value;
        }

        public Schema Schema { get; }

        public bool IsValid() => Schema != null;

        public T Get<T>(string fieldName)
        {
            RequireField(fieldName);
            return _values.TryGetValue(fieldName, out var v) ? (T)v : default;
        }

        public void Set<T>(string fieldName, T value)
        {
            RequireField(fieldName);
            _values[fieldName] = value;
        }

        private void RequireField(string fieldName)
        {
            if (Schema == null) throw new Exceptions.InvalidOperationException("The entity is not valid.");
            if (!Schema.Fields.ContainsKey(fieldName))
                throw new Exceptions.ArgumentException($"The schema has no field '{fieldName}'.");
        }
    }
}
