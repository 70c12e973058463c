// Revit stand-in (RevitAPI): a transaction group keeps what its committed transactions did, so that rolling
// it back (or disposing it unassimilated) undoes them all; assimilating hands them on to an enclosing group.
namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        internal TransactionGroup OpenGroup { get; set; }
    }

    public class TransactionGroup : IDisposable
    {
        private readonly Document _doc;
        private TransactionGroup _outer;

        public TransactionGroup(Document document, string name = "")
        {
            _doc = document;
            Name = name;
        }

        public string Name { get; }
        public TransactionStatus Status { get; private set; } = TransactionStatus.Uninitialized;
        internal List<Action> Journal { get; } = new();

        public TransactionStatus Start()
        {
            if (_doc.OpenTransaction != null)
                throw new Exceptions.InvalidOperationException("A transaction is open in this document.");
            _outer = _doc.OpenGroup;
            _doc.OpenGroup = this;
            return Status = TransactionStatus.Started;
        }

        /// <summary>
        /// Assimilate only ends the group and passes its journal on, while Revit also merges the
        /// group's transactions into one undo entry.
        /// </summary>
        public TransactionStatus Assimilate() => End(TransactionStatus.Committed);

        public TransactionStatus RollBack()
        {
            Document.Undo(Journal);
            return End(TransactionStatus.RolledBack);
        }

        public void Dispose()
        {
            if (Status == TransactionStatus.Started) RollBack();
        }

        private TransactionStatus End(TransactionStatus status)
        {
            if (Status != TransactionStatus.Started || _doc.OpenGroup != this)
                throw new Exceptions.InvalidOperationException("The transaction group is not the open one.");
            _outer?.Journal.AddRange(Journal);
            _doc.OpenGroup = _outer;
            return Status = status;
        }
    }
}
