/*
 * One tab of the editor: a display name, a flag marking the live-selection tab, and the type items
 * it lists. Whenever SetTypes replaces the list, the first item becomes selected again.
 */
using VELDELIA.MVVM;
using VELDELIARevitElement;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Command_TypeParameters
{
    public class TypeCategoryViewModel : BaseViewModel
    {
        public string DisplayName { get; }
        public bool IsSelectionTab { get; }
        public ObservableCollection<TypeItemViewModel> Types { get; } = new ObservableCollection<TypeItemViewModel>();

        private TypeItemViewModel _selectedType;
        public TypeItemViewModel SelectedType
        {
            get => _selectedType;
            set => SetProperty(ref _selectedType, value);
        }

        public TypeCategoryViewModel(string displayName, bool isSelectionTab = false)
        {
            DisplayName = displayName;
            IsSelectionTab = isSelectionTab;
        }

        /// <summary>
        /// Replaces the list outright and gives every new item the same presenter. With three types
        /// the first is selected; with none, SelectedType becomes null.
        /// </summary>
        public void SetTypes(IEnumerable<VELDELIARevitType> types, ParameterPresenter presenter)
        {
            Types.Clear();
            foreach (var t in types)
            {
                Types.Add(new TypeItemViewModel(t, presenter));
            }
            SelectedType = Types.Count > 0 ? Types[0] : null;
        }
    }
}
