// Revit stand-in (RevitAPI): the host program's exception types the project catches or the stand-in throws.
namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.ApplicationException
    {
        public ApplicationException(string message = null) : base(message) { }
    }

    public class ArgumentException : ApplicationException
    {
        public ArgumentException(string message = null) : base(message) { }
    }

    public class InvalidOperationException : ApplicationException
    {
        public InvalidOperationException(string message = null) : base(message) { }
    }

    public class ModificationOutsideTransactionException : InvalidOperationException
    {
        public ModificationOutsideTransactionException(string message = null) : base(message) { }
    }

    public class OperationCanceledException : ApplicationException
    {
        public OperationCanceledException(string message = null) : base(message) { }
    }
}
