using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VELDELIA.MVVM;
using VELDELIA.Settings;
using VELDELIARevitElement;
using TaskManagement;

namespace Command_ExportViews
{
    /// <summary>
    /// Inner VM owning the Views DataGrid + drawing-list dropdown. Composed
    /// into <see cref="ExportViewsViewModel"/>.
    /// </summary>
    public class ViewListViewModel : TaskBoundCommandedViewModel, IRegisterAsViewModel
    {
        /// <summary>
        /// Sentinel string for the dropdown item that means "every view in the doc,
        /// regardless of which (if any) drawing list each one is on".
        /// </summary>
        public const string AllViewsSentinel = "All Views";

        /// <summary>
        /// Sentinel string for the "Selection" pseudo-list — NOT a real
        /// YesNo parameter, lives only in the dropdown.
        /// </summary>
        public const string SelectionSentinel = "Selection";

        /// <summary>List currently selected in the dropdown.</summary>
        [VELDELIASetting(SettingScope.ViewModel)]
        public string SelectedList
        {
            get => _selectedList;
            set
            {
                // Changing the list rebuilds every row, which resets all tick states to the
                // defaults for the new list.
                if (SetProperty(ref _selectedList, value))
                    RefreshFilteredViews();
            }
        }

        /// <summary>
        /// When on, the grid falls back to showing every view even if a specific
        /// drawing list is selected.
        /// </summary>
        [VELDELIASetting(SettingScope.User)]
        public bool ShowViewsNotOnList
        {
            get => _showViewsNotOnList;
            set
            {
                if (SetProperty(ref _showViewsNotOnList, value))
                    RefreshFilteredViews();
            }
        }

        /// <summary>
        /// Views to export — the ticked rows of the grid.
        /// </summary>
        public IEnumerable<VELDELIARevitView> ViewsForExport
            => FilteredViews.Where(r => r.IsSelected).Select(r => r.View);

        /// <summary>
        /// Full pool of views loaded from Revit. Filter operates against this so
        /// swapping lists doesn't re-query.
        /// </summary>
        private List<VELDELIARevitView> _allViews = new();
        /// <summary>
        /// Index 0 is always All Views and index 1 Selection; real list names follow in sorted
        /// order.
        /// </summary>
        public ObservableCollection<string> AvailableLists { get; } = new();

        private string _selectedList = AllViewsSentinel;

        /// <summary>
        /// Filtered + selection-decorated subset displayed by the grid.
        /// </summary>
        public ObservableCollection<ViewRowViewModel> FilteredViews { get; } = new();

        private bool _showViewsNotOnList;

        public ViewListViewModel(
            ITaskManager taskManager,
            ICommandFactoryFactory commandFactoryFactory
        ) : base(taskManager, commandFactoryFactory) { }

        /// <summary>
        /// Null until SetWriteAction runs, so rows built before then carry a null write action.
        /// </summary>
        private Action<VELDELIARevitView, string, bool> _writeAction;

        /// <summary>
        /// Called from the outer <see cref="ExportViewsViewModel.OnRevitContextReady"/>.
        /// Every <see cref="ViewRowViewModel"/> writes its checkbox changes
        /// through this action.
        /// </summary>
        public void SetWriteAction(Action<VELDELIARevitView, string, bool> writeAction)
        {
            // Stored so rows created by later refreshes also receive this delegate.
            _writeAction = writeAction;
            // Existing rows get their delegate refreshed.
            foreach (var row in FilteredViews)
                row.WriteAction = writeAction;
        }

        public void LoadViews(List<VELDELIARevitView> allViews)
        {
            // Stored without copying; later filters read this list directly.
            _allViews = allViews;

            // Populate the dropdown — sentinels first, then discovered list
            // names in alpha order.
            var listNames = allViews
                .SelectMany(v => v.YesNoParameters.Keys)
                .Distinct()
                .OrderBy(n => n)
                .ToList();

            AvailableLists.Clear();
            AvailableLists.Add(AllViewsSentinel);
            AvailableLists.Add(SelectionSentinel);
            foreach (var name in listNames)
                AvailableLists.Add(name);

            // Fall back to All Views when the selected list no longer exists.
            if (!AvailableLists.Contains(SelectedList))
                SelectedList = AllViewsSentinel;

            RefreshFilteredViews();
        }

        private void RefreshFilteredViews()
        {
            // All rows are rebuilt from scratch, so ticks made by the user on the previous rows
            // are lost.
            FilteredViews.Clear();

            IEnumerable<VELDELIARevitView> source = _allViews;

            // Sentinel lists show every view; a named list shows its members
            // unless ShowViewsNotOnList is on.
            if (SelectedList != AllViewsSentinel &&
                SelectedList != SelectionSentinel &&
                !ShowViewsNotOnList)
            {
                // Membership means the parameter value is a non-zero int; views without the
                // parameter, or with a non-int value, are left out.
                source = _allViews.Where(v =>
                    v.YesNoParameters.TryGetValue(SelectedList, out var p)
                    && p.Value is int i && i != 0);
            }

            // Rows are ordered by view type, then name.
            foreach (var v in source.OrderBy(v => v.ViewType, StringComparer.OrdinalIgnoreCase)
                                     .ThenBy(v => v.Name,     StringComparer.OrdinalIgnoreCase))
            {
                var row = new ViewRowViewModel(v, SelectedList, _writeAction);
                // Set after construction with the list name and write action; whether setting it
                // writes the parameter depends on ViewRowViewModel.
                row.IsSelected = DefaultIncludeFor(v);
                FilteredViews.Add(row);
            }
        }

        /// <summary>
        /// Default tick value per source filter:
        ///   <c>AllViewsSentinel</c>  — tick every row.
        ///   <c>SelectionSentinel</c> — tick nothing.
        ///   named list               — tick the rows that are members of the list.
        /// </summary>
        private bool DefaultIncludeFor(VELDELIARevitView view)
        {
            if (SelectedList == AllViewsSentinel) return true;
            if (SelectedList == SelectionSentinel) return false;
            // Applies the same non-zero int membership rule as the filter, so with
            // ShowViewsNotOnList on, only views that belong to the list start ticked.
            return view.YesNoParameters.TryGetValue(SelectedList, out var p)
                   && p.Value is int i && i != 0;
        }
    }
}
