// Revit stand-in (RevitAPI): attributes the host program reads on external commands.
namespace Autodesk.Revit.Attributes
{
    /// <summary>
    /// Attributes giving an external command's transaction mode and regeneration option.
    /// </summary>
    public enum TransactionMode { Manual, ReadOnly }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }

    public enum RegenerationOption { Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { Option = option; }
        public RegenerationOption Option { get; }
    }
}
