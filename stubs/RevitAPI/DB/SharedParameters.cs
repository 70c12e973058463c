// Revit stand-in (RevitAPI): shared-parameter files and parameter bindings. A definition file is a text file in
// the stand-in's own tab-separated layout; a binding gives every element of its categories (instances or types)
// a parameter of the bound definition.
namespace Autodesk.Revit.DB
{
    public static partial class GroupTypeId
    {
        public static ForgeTypeId Text { get; } = new ForgeTypeId("stand-in.group:text");
    }

    public class CategorySet : IEnumerable<Category>
    {
        private readonly List<Category> _items = new();
        public bool Insert(Category category)
        {
            if (category == null || Contains(category)) return false;
            _items.Add(category);
            return true;
        }
        public bool Contains(Category category) => _items.Any(c => c.Id == category?.Id);
        public IEnumerator<Category> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class Binding { }

    public abstract class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories) { Categories = categories ?? new CategorySet(); }
        public CategorySet Categories { get; }
        internal bool Applies(Element element) =>
            element.Category != null && Categories.Contains(element.Category) && (element is ElementType) == (this is TypeBinding);
    }

    public class InstanceBinding : ElementBinding
    {
        public InstanceBinding(CategorySet categories = null) : base(categories) { }
    }

    public class TypeBinding : ElementBinding
    {
        public TypeBinding(CategorySet categories = null) : base(categories) { }
    }

    /// <summary>The document's bindings, one per definition name; changes need an open transaction and roll back with it.</summary>
    public class BindingMap
    {
        private readonly Document _doc;
        private readonly List<KeyValuePair<Definition, Binding>> _entries = new();

        internal BindingMap(Document document) { _doc = document; }

        internal IEnumerable<KeyValuePair<Definition, Binding>> Entries => _entries;

        public Binding this[Definition key] => Find(key) is int i and >= 0 ? _entries[i].Value : null;

        /// <summary>
        /// groupTypeId is not read, so the parameter lands in no group, while Revit shows a bound
        /// parameter under the group it is given.
        /// </summary>
        public bool Insert(Definition key, Binding item, ForgeTypeId groupTypeId) => Find(key) < 0 && Put(-1, key, item);

        public bool ReInsert(Definition key, Binding item) => Put(Find(key), key, item);

        public bool Remove(Definition key)
        {
            var i = Find(key);
            if (i < 0) return false;
            _doc.RequireTransaction();
            var old = _entries[i];
            _entries.RemoveAt(i);
            _doc.Record(() => _entries.Insert(i, old));
            return true;
        }

        public DefinitionBindingMapIterator ForwardIterator() => new DefinitionBindingMapIterator(_entries.ToList());

        /// <summary>The storage a parameter of the given data type takes.</summary>
        internal static StorageType StorageFor(ForgeTypeId dataType) =>
            dataType == SpecTypeId.String.Text ? StorageType.String
            : dataType == SpecTypeId.Boolean.YesNo ? StorageType.Integer
            : StorageType.Double;

        private int Find(Definition key) => _entries.FindIndex(e => e.Key == key || e.Key.Name == key?.Name);

        private bool Put(int index, Definition key, Binding item)
        {
            if (item is not ElementBinding) throw new Exceptions.ArgumentException("The binding is not an element binding.");
            _doc.RequireTransaction();
            var entry = new KeyValuePair<Definition, Binding>(key, item);
            if (index < 0)
            {
                _entries.Add(entry);
                _doc.Record(() => _entries.Remove(entry));
            }
            else
            {
                var old = _entries[index];
                _entries[index] = entry;
                _doc.Record(() => _entries[index] = old);
            }
            return true;
        }
    }

    public class DefinitionBindingMapIterator
    {
        private readonly List<KeyValuePair<Definition, Binding>> _entries;
        private int _index = -1;
        internal DefinitionBindingMapIterator(List<KeyValuePair<Definition, Binding>> entries) { _entries = entries; }
        public void Reset() => _index = -1;
        public bool MoveNext() => ++_index < _entries.Count;
        public Definition Key => _entries[_index].Key;
        public object Current => _entries[_index].Value;
    }

    public partial class Document
    {
        private BindingMap _bindings;
        public BindingMap ParameterBindings => _bindings ??= new BindingMap(this);
    }

    public partial class Element
    {
        private readonly Dictionary<Definition, Parameter> _bound = new();

        /// <summary>The parameters the document's bindings give this element, each made on first use.</summary>
        private IEnumerable<Parameter> GetBoundParameters()
        {
            foreach (var (definition, binding) in Document.ParameterBindings.Entries)
            {
                if (binding is not ElementBinding eb || !eb.Applies(this)) continue;
                if (!_bound.TryGetValue(definition, out var p))
                    _bound[definition] = p = new Parameter(definition, BindingMap.StorageFor(definition.GetDataType())) { Element = this };
                yield return p;
            }
        }
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType) { Name = name; Type = dataType; }
        public string Name { get; set; }
        public ForgeTypeId Type { get; set; }
        public bool Visible { get; set; } = true;
    }

    /// <summary>
    /// A shared-parameter file. Lines: "GROUP&lt;tab&gt;name" and
    /// "PARAM&lt;tab&gt;guid&lt;tab&gt;name&lt;tab&gt;data type&lt;tab&gt;group&lt;tab&gt;visible (1/0)".
    /// </summary>
    public class DefinitionFile
    {
        internal DefinitionFile(string path)
        {
            Filename = path;
            Groups = new DefinitionGroups(this);
            foreach (var f in File.ReadAllLines(path).Select(l => l.Split('\t')))
            {
                if (f[0] == "GROUP" && f.Length > 1) Groups.Add(f[1]);
                else if (f[0] == "PARAM" && f.Length > 5)
                    Groups.Add(f[4]).Definitions.Add(new ExternalDefinition(f[2], new ForgeTypeId(f[3]), Guid.Parse(f[1])) { Visible = f[5] == "1" });
            }
        }

        public string Filename { get; }
        public DefinitionGroups Groups { get; }

        internal void Append(string line) => File.AppendAllLines(Filename, new[] { line });
    }

    public class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        private readonly DefinitionFile _file;
        private readonly List<DefinitionGroup> _groups = new();
        internal DefinitionGroups(DefinitionFile file) { _file = file; }

        public DefinitionGroup this[string name] => _groups.FirstOrDefault(g => g.Name == name);

        public DefinitionGroup Create(string name)
        {
            if (this[name] != null) throw new Exceptions.ArgumentException("A group with this name already exists.");
            _file.Append("GROUP\t" + name);
            return Add(name);
        }

        internal DefinitionGroup Add(string name)
        {
            var g = this[name];
            if (g == null) _groups.Add(g = new DefinitionGroup(_file, name));
            return g;
        }

        public IEnumerator<DefinitionGroup> GetEnumerator() => _groups.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(DefinitionFile file, string name)
        {
            Name = name;
            Definitions = new Definitions(file, this);
        }

        public string Name { get; }
        public Definitions Definitions { get; }
    }

    public class Definitions : IEnumerable<Definition>
    {
        private readonly DefinitionFile _file;
        private readonly DefinitionGroup _group;
        private readonly List<Definition> _items = new();
        internal Definitions(DefinitionFile file, DefinitionGroup group) { _file = file; _group = group; }

        public Definition this[string name] => _items.FirstOrDefault(d => d.Name == name);

        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            if (this[options.Name] != null) throw new Exceptions.ArgumentException("A definition with this name already exists in the group.");
            // The GUID is always a fresh one here, because these options carry none, while Revit's
            // creation options let the caller set the GUID.
            var d = new ExternalDefinition(options.Name, options.Type, Guid.NewGuid()) { Visible = options.Visible };
            _file.Append(string.Join("\t", "PARAM", d.GUID, d.Name, d.GetDataType().TypeId, _group.Name, d.Visible ? "1" : "0"));
            return Add(d);
        }

        internal Definition Add(Definition definition)
        {
            _items.Add(definition);
            return definition;
        }

        public IEnumerator<Definition> GetEnumerator() => _items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
