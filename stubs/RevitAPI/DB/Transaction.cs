// Revit stand-in (RevitAPI): one open transaction per document; an uncommitted one rolls back on Dispose.
namespace Autodesk.Revit.DB
{
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error }

    public class Transaction : IDisposable
    {
        private readonly Document _doc;

        public Transaction(Document document, string name = "")
        {
            _doc = document;
            Name = name;
        }

        public string Name { get; private set; }
        public TransactionStatus Status { get; private set; } = TransactionStatus.Uninitialized;

        public TransactionStatus Start(string name)
        {
            Name = name;
            return Start();
        }

        public TransactionStatus Start()
        {
            if (_doc.OpenTransaction != null)
                throw new Exceptions.InvalidOperationException("A transaction is already open in this document.");
            if (_doc.IsReadOnly)
                throw new Exceptions.InvalidOperationException("The document is read-only.");
            _doc.OpenTransaction = this;
            return Status = TransactionStatus.Started;
        }

        /// <summary>
        /// Commit always returns Committed because no failure processing runs here, while Revit's
        /// Commit can end rolled back when failures stay unresolved.
        /// </summary>
        public TransactionStatus Commit()
        {
            RequireStarted();
            _doc.CommitJournal();
            _doc.OpenTransaction = null;
            return Status = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            RequireStarted();
            _doc.RollBackJournal();
            _doc.OpenTransaction = null;
            return Status = TransactionStatus.RolledBack;
        }

        public bool HasStarted() => Status == TransactionStatus.Started;
        public bool HasEnded() => Status is TransactionStatus.Committed or TransactionStatus.RolledBack;
        public TransactionStatus GetStatus() => Status;

        public void Dispose()
        {
            if (Status == TransactionStatus.Started) RollBack();
        }

        private void RequireStarted()
        {
            if (Status != TransactionStatus.Started)
                throw new Exceptions.InvalidOperationException("The transaction has not been started.");
        }
    }
}
