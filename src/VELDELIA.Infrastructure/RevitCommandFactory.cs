/*
 * Builds commands whose actions run inside Revit's API context through an IRevitDispatcher, not
 * directly on the WPF thread. Synchronous commands set IsRunning when invoked and clear it on the
 * WPF dispatcher once the dispatched action ends. Async commands are wrapped in BusyRelayCommand
 * with the view model. DispatchAsync turns the dispatched work into a Task, so the busy state
 * lasts until the action finishes.
 */
using VELDELIA.MVVM;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Threading.Tasks;
using System.Windows;
using System.Runtime.CompilerServices;
using System;

namespace VELDELIA.Infrastructure
{
    public class RevitCommandFactory : ICommandFactory
    {
        private readonly IRevitDispatcher _dispatcher;
        private readonly BaseViewModel _viewModel;

        public RevitCommandFactory(IRevitDispatcher dispatcher, BaseViewModel viewModel)
        {
            _dispatcher = dispatcher;
            _viewModel = viewModel;
        }

        public RelayCommand Create(Action action, Func<bool> canExecute = null)
        {
            // The null placeholder lets the lambda capture cmd before the constructor returns. The
            // lambda only reads it when the command executes, and by then it is assigned.
            RelayCommand cmd = null!;
            cmd = new RelayCommand(() =>
            {
                cmd.IsRunning = true;
                _dispatcher.Dispatch(app =>
                {
                    // The finally block resets IsRunning even when the action throws, and the
                    // exception still leaves the dispatched action.
                    try { action(); }
                    finally { MarkDone(cmd); }
                });
            }, canExecute);
            return cmd;
        }

        public RelayCommand<T> Create<T>(Action<T> action, Func<T, bool> canExecute = null)
        {
            RelayCommand<T> cmd = null!;
            cmd = new RelayCommand<T>(param =>
            {
                cmd.IsRunning = true;
                _dispatcher.Dispatch(app =>
                {
                    try { action(param); }
                    finally { MarkDone<T>(cmd); }
                });
            }, canExecute);
            return cmd;
        }

        private static void MarkDone(RelayCommand cmd)
        {
            // The dispatched action runs on Revit's thread, so the reset is posted back to the WPF
            // dispatcher. With no WPF Application, the flag is cleared directly on the current
            // thread.
            var disp = System.Windows.Application.Current?.Dispatcher;
            if (disp == null) { cmd.IsRunning = false; return; }
            disp.BeginInvoke(new Action(() => cmd.IsRunning = false));
        }
        private static void MarkDone<T>(RelayCommand<T> cmd)
        {
            var disp = System.Windows.Application.Current?.Dispatcher;
            if (disp == null) { cmd.IsRunning = false; return; }
            disp.BeginInvoke(new Action(() => cmd.IsRunning = false));
        }

        /// <summary>
        /// Async actions also run through the Revit dispatcher; the command's task completes when
        /// the action has run, so BusyRelayCommand tracks busy state on the view model until then.
        /// </summary>
        public BusyRelayCommand Create(Func<Task> action, Func<bool> canExecute = null)
        {
            return new BusyRelayCommand(_viewModel, () => DispatchAsync(action), canExecute);
        }

        public BusyRelayCommand<T> Create<T>(Func<T, Task> action, Func<T, bool> canExecute = null)
        {
            return new BusyRelayCommand<T>(_viewModel, param => DispatchAsync(() => action(param)), canExecute);
        }

        /// <summary>
        /// The async lambda is passed as a plain Action, so Dispatch does not wait for it. The
        /// returned task completes through done when the action finishes or fails, so the awaiting
        /// command receives the exception.
        /// </summary>
        private Task DispatchAsync(Func<Task> action)
        {
            var done = new TaskCompletionSource();
            _dispatcher.Dispatch(async app =>
            {
                try { await action(); done.SetResult(); }
                catch (Exception ex) { done.SetException(ex); }
            });
            return done.Task;
        }
    }
}
