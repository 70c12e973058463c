using VELDELIA.MVVM;
using Autodesk.Revit.UI;
using System;
using System.Windows;

namespace VELDELIA.Infrastructure
{
    /// <summary>
    /// Holds a single pending slot: a second Dispatch before Revit runs the event replaces the
    /// first action.
    /// </summary>
    public class RevitDispatcher : IRevitDispatcher
    {
        private Action<UIApplication> _pending;
        private readonly ExternalEvent _event;

        public RevitDispatcher()
        {
            _event = ExternalEvent.Create(new RevitEventHandler(this));
        }

        public void Dispatch(Action<UIApplication> action)
        {
            _pending = action;
            _event.Raise();
        }

        internal void Execute(UIApplication app)
        {
            var action = _pending;
            // Cleared before the call so a failed action isn't run again on the next raise.
            _pending = null;
            try
            {
                action?.Invoke(app);
            }
            catch (Exception ex)
            {
                // Exceptions escaping IExternalEventHandler.Execute are swallowed by Revit's
                // handler runner, so the inner dispatch action's failure is invisible to the
                // user. Surface it here for all dispatched actions.
                MessageBox.Show(
                    ex.GetType().Name + "\n\n" + ex.Message,
                    "FABAtool Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }
    }

    /// <summary>
    /// Adapter that forwards Revit's external event callback to the dispatcher.
    /// </summary>
    internal class RevitEventHandler : IExternalEventHandler
    {
        private readonly RevitDispatcher _dispatcher;

        public RevitEventHandler(RevitDispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public void Execute(UIApplication app)
        {
            _dispatcher.Execute(app);
        }

        public string GetName() => "VELDELIA Revit Dispatcher";
    }
}
