// Revit stand-in (RevitAPI): an element of a stand-in Document with its parameters and extensible-storage entities.
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        private readonly List<Parameter> _parameters = new();
        private readonly Dictionary<Guid, Entity> _entities = new();
        private string _name = "";
        private ElementId _typeId = ElementId.InvalidElementId;

        /// <summary>Stand-in only: creates the element inside <paramref name="document"/> (journalled in an open transaction).</summary>
        public Element(Document document)
        {
            Document = document;
            Id = document.Add(this);
            UniqueId = Guid.NewGuid().ToString() + "-" + Id.Value.ToString("x8");
        }

        public Document Document { get; }
        public ElementId Id { get; }
        public string UniqueId { get; }
        /// <summary>
        /// Category and OwnerViewId can be set here; in Revit both are read-only.
        /// </summary>
        public Category Category { get; set; }
        public ElementId OwnerViewId { get; set; } = ElementId.InvalidElementId;
        public bool IsValidObject => Document.GetElement(Id) == this;

        public virtual string Name
        {
            get => _name;
            // No open transaction is needed here (the change is journalled only if one is open),
            // while Revit throws ModificationOutsideTransactionException.
            set
            {
                var old = _name;
                Document.Record(() => _name = old);
                _name = value;
            }
        }

        public ParameterSet Parameters => new ParameterSet(GetAllParameters());

        public Parameter LookupParameter(string name) => GetAllParameters().FirstOrDefault(p => p.Definition.Name == name);

        public IList<Parameter> GetParameters(string name) => GetAllParameters().Where(p => p.Definition.Name == name).ToList();

        public Parameter get_Parameter(BuiltInParameter parameterId) =>
            GetAllParameters().FirstOrDefault(p => p.Definition is InternalDefinition d && d.BuiltInParameter == parameterId && parameterId != BuiltInParameter.INVALID);

        public Parameter get_Parameter(Guid guid) =>
            GetAllParameters().FirstOrDefault(p => p.Definition is ExternalDefinition d && d.GUID == guid);

        /// <summary>
        /// Besides the definition itself, any parameter with the same name matches here, so a
        /// different definition that shares the name can be returned.
        /// </summary>
        public Parameter get_Parameter(Definition definition) =>
            GetAllParameters().FirstOrDefault(p => p.Definition == definition || p.Definition.Name == definition?.Name);

        public ElementId GetTypeId() => _typeId;

        /// <summary>
        /// Like Name, this needs no open transaction here, unlike Revit.
        /// </summary>
        public ElementId ChangeTypeId(ElementId typeId)
        {
            var old = _typeId;
            Document.Record(() => _typeId = old);
            _typeId = typeId;
            return Id;
        }

        /// <summary>Stand-in only: sets the element's type while a test builds its document.</summary>
        public void SetTypeId(ElementId typeId) => _typeId = typeId;

        /// <summary>Stand-in only: gives the element a parameter while a test builds its document.</summary>
        public Parameter AddParameter(Parameter parameter)
        {
            parameter.Element = this;
            _parameters.Add(parameter);
            Document.Record(() => _parameters.Remove(parameter));
            return parameter;
        }

        internal void RemoveParameter(Parameter parameter)
        {
            if (_parameters.Remove(parameter)) Document.Record(() => _parameters.Add(parameter));
        }

        /// <summary>The element's own parameters; subclasses and bindings add theirs.</summary>
        protected virtual IEnumerable<Parameter> GetAllParameters() => _parameters.Concat(GetBoundParameters());

        /// <summary>Stand-in only: elements deleted together with <paramref name="other"/> answer true.</summary>
        internal virtual bool DependsOn(Element other) => false;

        // ----- Extensible storage -----

        public Entity GetEntity(Schema schema) =>
            schema != null && _entities.TryGetValue(schema.GUID, out var e) ? new Entity(e) : new Entity();

        public void SetEntity(Entity entity)
        {
            if (entity == null || !entity.IsValid()) throw new Exceptions.ArgumentException("The entity is not valid.");
            Document.RequireTransaction();
            var guid = entity.Schema.GUID;
            _entities.TryGetValue(guid, out var old);
            Document.Record(() => { if (old == null) _entities.Remove(guid); else _entities[guid] = old; });
            _entities[guid] = new Entity(entity);
        }

        public bool DeleteEntity(Schema schema)
        {
            Document.RequireTransaction();
            if (!_entities.TryGetValue(schema.GUID, out var old)) return false;
            _entities.Remove(schema.GUID);
            Document.Record(() => _entities[schema.GUID] = old);
            return true;
        }
    }

    public class ElementType : Element
    {
        public ElementType(Document document) : base(document) { }
        /// <summary>
        /// Settable here; Revit's FamilyName is read-only.
        /// </summary>
        public string FamilyName { get; set; } = "";
    }

    public class ProjectInfo : Element
    {
        public ProjectInfo(Document document) : base(document) { Category = Category.Of(BuiltInCategory.OST_ProjectInformation); }
    }

    public class ParameterSet : IEnumerable<Parameter>
    {
        private readonly List<Parameter> _items;
        public ParameterSet(IEnumerable<Parameter> items) { _items = items.ToList(); }
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public IEnumerator<Parameter> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
