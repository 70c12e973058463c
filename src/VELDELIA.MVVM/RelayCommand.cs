using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace VELDELIA.MVVM
{
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;
        private bool _isRunning;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Disables the command for buttons while true; Execute itself still runs, so direct callers may queue
        /// several runs.
        /// </summary>
        public bool IsRunning
        {
            get => _isRunning;
            set
            {
                if (_isRunning == value) return;
                _isRunning = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool CanExecute(object parameter) => !IsRunning && (_canExecute?.Invoke(Argument(parameter)) ?? true);

        public void Execute(object parameter) => _execute(Argument(parameter));

        /// <summary>
        /// A missing or mismatched parameter becomes default(T).
        /// </summary>
        internal static T Argument(object parameter) => parameter is T value ? value : default;
    }

    public class RelayCommand : RelayCommand<object>
    {
        public RelayCommand(Action execute, Func<bool> canExecute = null)
            : base(_ => execute(), canExecute == null ? null : _ => canExecute()) { }
    }

    /// <summary>
    /// Runs an async action and marks its view model (when there is one) busy until the task ends, also when
    /// it fails.
    /// </summary>
    public class BusyRelayCommand<T> : ICommand
    {
        private readonly BaseViewModel _owner;
        private readonly Func<T, Task> _execute;
        private readonly Func<T, bool> _canExecute;
        private bool _isRunning;

        public BusyRelayCommand(BaseViewModel owner, Func<T, Task> execute, Func<T, bool> canExecute = null)
        {
            _owner = owner;
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) =>
            !_isRunning && (_canExecute?.Invoke(RelayCommand<T>.Argument(parameter)) ?? true);

        /// <summary>
        /// A failure is logged; ExecuteAsync hands it to the caller instead.
        /// </summary>
        public async void Execute(object parameter)
        {
            try { await ExecuteAsync(parameter); }
            catch (Exception ex) { Console.WriteLine($"[BusyRelayCommand] {ex.GetType().Name}: {ex.Message}"); }
        }

        public async Task ExecuteAsync(object parameter)
        {
            SetRunning(true);
            try { await _execute(RelayCommand<T>.Argument(parameter)); }
            finally { SetRunning(false); }
        }

        private void SetRunning(bool running)
        {
            _isRunning = running;
            if (_owner != null) _owner.IsBusy = running;
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class BusyRelayCommand : BusyRelayCommand<object>
    {
        public BusyRelayCommand(BaseViewModel owner, Func<Task> execute, Func<bool> canExecute = null)
            : base(owner, _ => execute(), canExecute == null ? null : _ => canExecute()) { }
    }
}
