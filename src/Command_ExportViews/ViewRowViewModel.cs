/*
 * Wraps one Revit view as a bindable list row that exposes its name, type and scale. In a named
 * list, changing IsSelected calls the write callback and sets the view's yes/no parameter of that
 * name; in "All Views", "Selection", null or empty lists the change stays in memory.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using VELDELIARevitElement;

namespace Command_ExportViews
{
    public class ViewRowViewModel : INotifyPropertyChanged
    {
        private readonly string _listName;
        private bool _isSelected;

        public VELDELIARevitView View { get; }

        // Callback that persists the selection change
        public Action<VELDELIARevitView, string, bool> WriteAction { get; set; }


        public string ViewName => View.Name;
        public string ViewType => View.ViewType;
        public string Scale => View.Scale;
      

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Repeated sets of the same value return here, so no callback, parameter write or
                // notification happens.
                if (_isSelected == value) return;
                _isSelected = value;

                if (IsNamedList)
                {
                    // 1. Save selection
                    WriteAction?.Invoke(View, _listName, value);

                    // 2. Update Live Revit Element
                    if (View.YesNoParameters.TryGetValue(_listName, out var param))
                    {
                        // Checked becomes 1 and unchecked 0; no write occurs if the view has no
                        // parameter of that name.
                        param.Value = value ? 1 : 0;
                    }
                }

                OnPropertyChanged();
            }
        }

        private bool IsNamedList => _listName != "All Views" && _listName != "Selection" && !string.IsNullOrEmpty(_listName);

        public ViewRowViewModel(VELDELIARevitView view, string listName, Action<VELDELIARevitView, string, bool> writeAction)
        {
            View = view;
            _listName = listName;
            WriteAction = writeAction;
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName makes the call from IsSelected notify "IsSelected".
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string? name = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
