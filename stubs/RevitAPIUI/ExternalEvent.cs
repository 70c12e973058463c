// Revit stand-in (RevitAPIUI): external events. Revit runs a raised event's handler in API context with its
// session's UIApplication; the stand-in runs it at once, with the UIApplication constructed last.
namespace Autodesk.Revit.UI
{
    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public class ExternalEvent
    {
        private readonly IExternalEventHandler _handler;

        private ExternalEvent(IExternalEventHandler handler) { _handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        public void Raise() => _handler.Execute(UIApplication.Current);
    }

    public partial class UIApplication
    {
        /// <summary>The running session: the UIApplication constructed last.</summary>
        internal static UIApplication Current { get; set; }
    }
}
