// Revit stand-in (RevitAPI): a document is an in-memory store of elements. Changes made while a
// transaction is open are journalled so that RollBack (or disposing an uncommitted transaction) undoes them.
namespace Autodesk.Revit.DB
{
    public partial class Document : IDisposable
    {
        private readonly Dictionary<long, Element> _elements = new();
        private readonly List<Action> _undo = new();
        private long _nextId = 100000;

        public Document(string title = "Project1", string pathName = "")
        {
            Title = title;
            PathName = pathName;
            ProjectInformation = new ProjectInfo(this) { Name = title };
        }

        /// <summary>
        /// Title, PathName and IsReadOnly can be set here so that a test can shape the document; in
        /// Revit all three are read-only.
        /// </summary>
        public string Title { get; set; }
        public string PathName { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsModifiable => OpenTransaction != null;
        public ProjectInfo ProjectInformation { get; }

        internal Transaction OpenTransaction { get; set; }

        /// <summary>All elements of the document, in creation order.</summary>
        public IEnumerable<Element> Elements => _elements.Values.OrderBy(e => e.Id.Value);

        public Element GetElement(ElementId id) =>
            id != null && _elements.TryGetValue(id.Value, out var e) ? e : null;

        public Element GetElement(string uniqueId) =>
            _elements.Values.FirstOrDefault(e => e.UniqueId == uniqueId);

        public ICollection<ElementId> Delete(ElementId id)
        {
            RequireTransaction();
            var element = GetElement(id) ?? throw new Exceptions.ArgumentException("The element does not exist in the document.");
            var deleted = new List<ElementId>();
            foreach (var dependent in _elements.Values.Where(e => e.DependsOn(element)).ToList())
                deleted.AddRange(Delete(dependent.Id));
            _elements.Remove(id.Value);
            Record(() => _elements[id.Value] = element);
            deleted.Add(id);
            return deleted;
        }

        public ICollection<ElementId> Delete(ICollection<ElementId> ids) =>
            ids.Where(i => GetElement(i) != null).SelectMany(i => Delete(i)).ToList();

        /// <summary>
        /// Empty here; Revit recomputes the model so that values derived from earlier changes are
        /// up to date.
        /// </summary>
        public void Regenerate() { }

        public void Dispose() { }

        internal ElementId Add(Element element)
        {
            var id = new ElementId(_nextId++);
            _elements[id.Value] = element;
            Record(() => _elements.Remove(id.Value));
            return id;
        }

        /// <summary>Journals how to undo a change; outside a transaction (building a test document) nothing is kept.</summary>
        internal void Record(Action undo)
        {
            if (OpenTransaction != null) _undo.Add(undo);
        }

        internal void RequireTransaction()
        {
            if (OpenTransaction == null)
                throw new Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
            if (IsReadOnly)
                throw new Exceptions.InvalidOperationException("The document is read-only.");
        }

        internal void CommitJournal()
        {
            OpenGroup?.Journal.AddRange(_undo);
            _undo.Clear();
        }

        internal void RollBackJournal() => Undo(_undo);

        /// <summary>Runs a journal's undo entries, last first, and empties it.</summary>
        internal static void Undo(List<Action> journal)
        {
            for (int i = journal.Count - 1; i >= 0; i--) journal[i]();
            journal.Clear();
        }
    }
}
