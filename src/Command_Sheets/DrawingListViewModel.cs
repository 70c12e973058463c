/*
 * Backs the sheet picker for drawing lists. LoadSheets stores the sheets and collects every YesNo
 * parameter name found on any of them. It rebuilds AvailableLists as the two sentinel entries
 * followed by those names in sorted order, then keeps or resets SelectedList and rebuilds the
 * rows. Each change to SelectedList or ShowSheetsNotOnList rebuilds FilteredSheets from the stored
 * sheets, one new SheetRowViewModel per sheet. SheetsForExport reads back the ticked rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VELDELIARevitElement;
using VELDELIA.Infrastructure;
using VELDELIA.MVVM;
using VELDELIA.Settings;
using TaskManagement;

namespace Command_Sheets;

public class DrawingListViewModel : TaskBoundCommandedViewModel, IRegisterAsViewModel
{
    /// <summary>
    /// The same two literals are hard-coded in SheetRowViewModel.IsNamedList and in the
    /// _selectedList default, so a change here must be made there too.
    /// </summary>
    public const string AllSheetsSentinel = "All Sheets";
    public const string SelectionSentinel = "Selection";

    private List<VELDELIARevitSheet> _allSheets = new();
    /// <summary>
    /// Stays null until SetWriteAction is called. Rows built before then get null and, when their
    /// tick changes, only update the cached parameter value.
    /// </summary>
    private Action<VELDELIARevitSheet, string, bool>? _writeAction;

    public ObservableCollection<DrawingListEntry> AvailableLists { get; } = new();

    private string _selectedList = "All Sheets";
    private bool _showSheetsNotOnList;

    public bool IsSelectedListBuiltIn =>
        AvailableLists.FirstOrDefault(e => e.Name == _selectedList)?.IsBuiltIn ?? false;

    [VELDELIASetting(SettingScope.Document)]
    public string SelectedList
    {
        get => _selectedList;
        set
        {
            if (SetProperty(ref _selectedList, value))
            {
                RefreshFilteredSheets();
                OnPropertyChanged(nameof(IsSelectedListBuiltIn));
            }
        }
    }

    [VELDELIASetting(SettingScope.User)]
    public bool ShowSheetsNotOnList
    {
        get => _showSheetsNotOnList;
        set { if (SetProperty(ref _showSheetsNotOnList, value)) RefreshFilteredSheets(); }
    }

    public void SetWriteAction(Action<VELDELIARevitSheet, string, bool> writeAction)
    {
        _writeAction = writeAction;
        foreach (var row in FilteredSheets)
            row.WriteAction = writeAction;
    }

    public ObservableCollection<SheetRowViewModel> FilteredSheets { get; } = new();

    public IEnumerable<VELDELIARevitSheet> SheetsForExport
        => FilteredSheets.Where(r => r.IsSelected).Select(r => r.Sheet);

    public DrawingListViewModel(ITaskManager taskManager, ICommandFactoryFactory commandFactoryFactory)
        : base(taskManager, commandFactoryFactory) { }

    public void LoadSheets(List<VELDELIARevitSheet> allSheets)
    {
        _allSheets = allSheets;

        // The first sheet to carry a name supplies its parameter, so that sheet's IsBuiltIn
        // decides the entry. Ordinal keys mean "Issue" and "issue" become two separate lists.
        var yesNoMap = new Dictionary<string, VELDELIARevitParameter>(StringComparer.Ordinal);
        foreach (var sheet in allSheets)
            foreach (var kv in sheet.YesNoParameters)
                if (!yesNoMap.ContainsKey(kv.Key))
                    yesNoMap[kv.Key] = kv.Value;

        AvailableLists.Clear();
        AvailableLists.Add(new DrawingListEntry(AllSheetsSentinel, AllSheetsSentinel, false));
        AvailableLists.Add(new DrawingListEntry(SelectionSentinel, SelectionSentinel, false));
        foreach (var p in yesNoMap.OrderBy(p => p.Key))
        {
            bool builtIn        = p.Value.IsBuiltIn;
            string displayName  = builtIn ? $"({p.Key})" : p.Key;
            AvailableLists.Add(new DrawingListEntry(p.Key, displayName, builtIn));
        }

        // A remembered SelectedList that is missing from this document falls back to All Sheets,
        // and that setter already refreshes the rows.
        if (!AvailableLists.Any(e => e.Name == SelectedList))
            SelectedList = AllSheetsSentinel;

        // Raised unconditionally because the selected name may be unchanged while its entry's
        // built-in flag has changed.
        OnPropertyChanged(nameof(IsSelectedListBuiltIn));
        RefreshFilteredSheets();
    }

    private void RefreshFilteredSheets()
    {
        FilteredSheets.Clear();
        IEnumerable<VELDELIARevitSheet> source = _allSheets;
        // For a named list with ShowSheetsNotOnList off, only sheets whose parameter value is a
        // nonzero int are kept. Sheets lacking the parameter drop out.
        if (SelectedList != AllSheetsSentinel && SelectedList != SelectionSentinel && !ShowSheetsNotOnList)
            source = _allSheets.Where(s =>
                s.YesNoParameters.TryGetValue(SelectedList, out var p) &&
                p.Value is int i && i != 0);

        foreach (var sheet in source.OrderBy(s => s.SheetNumber))
        {
            var row = new SheetRowViewModel(sheet, SelectedList, _writeAction);
            // A new row starts unticked, so only a true default runs the setter. For a named list,
            // that setter passes true to the write action again.
            row.IsSelected = DefaultIncludeFor(sheet);
            FilteredSheets.Add(row);
        }
    }

    /// <summary>
    /// With a named list and ShowSheetsNotOnList on, sheets that are not members show up unticked
    /// beside the ticked members.
    /// </summary>
    private bool DefaultIncludeFor(VELDELIARevitSheet sheet)
    {
        if (SelectedList == AllSheetsSentinel) return true;
        if (SelectedList == SelectionSentinel) return false;      // user picks per sheet
        if (sheet.YesNoParameters.TryGetValue(SelectedList, out var p) &&
            p.Value is int i && i != 0) return true;
        return false;
    }
}
