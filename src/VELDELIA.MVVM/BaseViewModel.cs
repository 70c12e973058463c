using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace VELDELIA.MVVM
{
    /// <summary>
    /// Property-change plumbing shared by every view model; Commands is the factory its commands are made with.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        private bool _isBusy;

        protected BaseViewModel() { }

        protected BaseViewModel(ICommandFactory commandFactory)
        {
            Commands = commandFactory;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ICommandFactory Commands { get; protected set; }

        /// <summary>
        /// Set by a BusyRelayCommand while its task runs.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        /// <summary>
        /// Returns false, and raises nothing, when the value is unchanged.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
