using VELDELIA.MVVM;
using Autodesk.Revit.UI;
using System;
using System.Collections.Concurrent;
using System.Windows;

namespace VELDELIA.Infrastructure
{
    /// <summary>
    /// Queues the pending actions: a second Dispatch before Revit runs the event runs after the
    /// first one, in the same event.
    /// </summary>
    public class RevitDispatcher : IRevitDispatcher
    {
        private readonly ConcurrentQueue<Action<UIApplication>> _pending = new();
        private readonly ExternalEvent _event;

        public RevitDispatcher()
        {
            _event = ExternalEvent.Create(new RevitEventHandler(this));
        }

        public void Dispatch(Action<UIApplication> action)
        {
            _pending.Enqueue(action);
            _event.Raise();
        }

        internal void Execute(UIApplication app)
        {
            // Taken off the queue before the call so a failed action isn't run again on the next raise.
            while (_pending.TryDequeue(out var action))
            {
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
