/*
 * One grid row wrapping a sheet. Setting IsSelected to a new value on a named list calls
 * WriteAction with the sheet, the list name and the tick. It then mirrors the tick into the
 * sheet's cached YesNo parameter as 1 or 0, so a later RefreshFilteredSheets sees the change
 * without reloading.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using VELDELIARevitElement;

namespace Command_Sheets;

public class SheetRowViewModel : INotifyPropertyChanged
{
    private readonly string _listName;
    private bool _isSelected;

    public VELDELIARevitSheet Sheet { get; }
    public Action<VELDELIARevitSheet, string, bool>? WriteAction { get; set; }

    public string SheetNumber => Sheet.SheetNumber;
    public string SheetName   => Sheet.SheetName;

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // Setting the current value again returns here, with no write and no change event.
            if (_isSelected == value) return;
            _isSelected = value;
            // Persist the tick on the sheet's drawing-list parameter for the currently-selected list.
            if (IsNamedList)
            {
                WriteAction?.Invoke(Sheet, _listName, value);
                if (Sheet.YesNoParameters.TryGetValue(_listName, out var param))
                    param.Value = value ? 1 : 0;
            }
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Mirrors the sentinel names in DrawingListViewModel; an empty or null list name also counts
    /// as not named.
    /// </summary>
    private bool IsNamedList =>
        _listName != "All Sheets" && _listName != "Selection" && !string.IsNullOrEmpty(_listName);

    public SheetRowViewModel(VELDELIARevitSheet sheet, string listName, Action<VELDELIARevitSheet, string, bool>? writeAction)
    {
        Sheet       = sheet;
        _listName   = listName;
        WriteAction = writeAction;
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
