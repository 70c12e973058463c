using System.Windows;
using System.Windows.Controls;

namespace Command_TypeParameters
{
    /// <summary>
    /// Picks the editor template for a parameter row based on <see cref="ParameterEditorKind"/>.
    /// Yes/No → CheckBox; everything else → TextBox.
    /// </summary>
    public class ParameterEditorTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TextTemplate { get; set; }
        public DataTemplate YesNoTemplate { get; set; }

        /// <summary>
        /// Any item that is not a Yes/No editor, including non-editor items, gets the text
        /// template.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is ParameterEditorViewModel vm && vm.Kind == ParameterEditorKind.YesNo)
            {
                return YesNoTemplate;
            }
            return TextTemplate;
        }
    }
}
