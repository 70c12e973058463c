/*
 * Builds commands for one view model: synchronous delegates become RelayCommand instances, while
 * Task-returning delegates become BusyRelayCommand instances that also receive the stored view
 * model.
 */
using VELDELIA.MVVM;
using System;
using System.Threading.Tasks;

namespace VELDELIA.Infrastructure
{
    /// <summary>
    /// Фабрика команд, привязанная к конкретной ViewModel.
    /// </summary>
    public class CommandFactory : ICommandFactory, IRegisterAsService
    {
        /// <summary>
        /// Set once in the constructor and passed only to the busy commands.
        /// </summary>
        private readonly BaseViewModel _viewModel;

        public CommandFactory(BaseViewModel viewModel)
        {
            _viewModel = viewModel;
        }

        public RelayCommand Create(Action action, Func<bool> canExecute = null) =>
            new RelayCommand(action, canExecute);

        public RelayCommand<T> Create<T>(Action<T> action, Func<T, bool> canExecute = null) =>
            new RelayCommand<T>(action, canExecute);

        /// <summary>
        /// A delegate returning Task selects this overload rather than the Action one.
        /// </summary>
        public BusyRelayCommand Create(Func<Task> action, Func<bool> canExecute = null) =>
            new BusyRelayCommand(_viewModel, action, canExecute);

        public BusyRelayCommand<T> Create<T>(Func<T, Task> action, Func<T, bool> canExecute = null) =>
            new BusyRelayCommand<T>(_viewModel, action, canExecute);
    }
}
