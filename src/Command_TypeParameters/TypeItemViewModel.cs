/*
 * Wraps one Revit type for display and builds one editor row for each of its parameters. Every row
 * gets the type's Id and the shared presenter, so edits write to this type.
 */
using VELDELIA.MVVM;
using VELDELIARevitElement;
using System.Collections.ObjectModel;

namespace Command_TypeParameters
{
    public class TypeItemViewModel : BaseViewModel
    {
        public VELDELIARevitType Type { get; }
        /// <summary>
        /// A blank or whitespace family name shows only the type name; otherwise the text reads
        /// "Family : Type".
        /// </summary>
        public string DisplayName =>
            string.IsNullOrWhiteSpace(Type.FamilyName) ? Type.TypeName : $"{Type.FamilyName} : {Type.TypeName}";

        public string FamilyName => Type.FamilyName;
        public string TypeName => Type.TypeName;
        public string Category => Type.Category;

        public ObservableCollection<ParameterEditorViewModel> EditableParameters { get; } =
            new ObservableCollection<ParameterEditorViewModel>();

        public TypeItemViewModel(VELDELIARevitType type, ParameterPresenter presenter)
        {
            Type = type;

            // Rows are added in fixed groups: text, then integer, number and yes/no. Each group is
            // tagged with the Kind that selects its editor template.
            foreach (var p in type.TextParameters.Values)
            {
                EditableParameters.Add(new ParameterEditorViewModel(type.Id, p, ParameterEditorKind.Text, presenter));
            }
            foreach (var p in type.IntegerParameters.Values)
            {
                EditableParameters.Add(new ParameterEditorViewModel(type.Id, p, ParameterEditorKind.Integer, presenter));
            }
            foreach (var p in type.NumberParameters.Values)
            {
                EditableParameters.Add(new ParameterEditorViewModel(type.Id, p, ParameterEditorKind.Number, presenter));
            }
            foreach (var p in type.YesNoParameters.Values)
            {
                EditableParameters.Add(new ParameterEditorViewModel(type.Id, p, ParameterEditorKind.YesNo, presenter));
            }
        }
    }
}
