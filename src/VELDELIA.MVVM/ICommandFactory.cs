using System;
using System.Threading.Tasks;

namespace VELDELIA.MVVM
{
    /// <summary>
    /// An async lambda binds to the Func&lt;Task&gt; overloads and so gets a BusyRelayCommand.
    /// </summary>
    public interface ICommandFactory
    {
        RelayCommand Create(Action action, Func<bool> canExecute = null);
        RelayCommand<T> Create<T>(Action<T> action, Func<T, bool> canExecute = null);
        BusyRelayCommand Create(Func<Task> action, Func<bool> canExecute = null);
        BusyRelayCommand<T> Create<T>(Func<T, Task> action, Func<T, bool> canExecute = null);
    }

    public interface ICommandFactoryFactory
    {
        ICommandFactory CreateFor(BaseViewModel viewModel);
    }

    public interface IRevitDispatcher
    {
        /// <summary>
        /// Runs the action later, in Revit API context.
        /// </summary>
        void Dispatch(Action<Autodesk.Revit.UI.UIApplication> action);
    }
}
