using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Threading.Tasks;
using VELDELIA.Settings;
using TaskManagement;

namespace VELDELIA.MVVM
{
    /// <summary>
    /// The view model of a command window. CommandHost calls, in order: SetExecutionContext, ValidateSettings
    /// (after the settings load), SetRevitContext, OnStartupAsync; OnReactivated on a second launch; on close
    /// OnBeforeSave as SaveOnClose says, then NotifyClosed.
    /// </summary>
    public abstract class BaseCommandViewModel : TaskBoundCommandedViewModel
    {
        protected BaseCommandViewModel(ITaskManager taskManager, ICommandFactoryFactory commandFactoryFactory)
            : base(taskManager, commandFactoryFactory) { }

        public Document Document { get; private set; }

        public UIApplication UIApplication { get; private set; }

        /// <summary>
        /// Runs actions in Revit API context; null until SetRevitContext.
        /// </summary>
        protected IRevitDispatcher Dispatcher { get; private set; }

        public virtual SaveOnCloseBehavior SaveOnClose => SaveOnCloseBehavior.None;

        public void SetExecutionContext(UIApplication app, Document doc)
        {
            UIApplication = app;
            Document = doc;
        }

        /// <summary>
        /// Replaces Commands with the Revit-aware factory, then lets the view model build its commands.
        /// </summary>
        public void SetRevitContext(IRevitDispatcher dispatcher, ICommandFactory commandFactory)
        {
            Dispatcher = dispatcher;
            Commands = commandFactory;
            OnRevitContextReady();
        }

        public virtual void OnRevitContextReady() { }

        public virtual void ValidateSettings(Document doc) { }

        public virtual Task OnStartupAsync() => Task.CompletedTask;

        public virtual void OnReactivated() { }

        public virtual void OnBeforeSave(Document doc) { }

        protected virtual void OnClose() { }

        /// <summary>
        /// Called by the host once the window has closed.
        /// </summary>
        public void NotifyClosed() => OnClose();
    }
}
