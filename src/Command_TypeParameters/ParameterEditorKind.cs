/*
 * Value type of a parameter editor; YesNo picks the CheckBox template, every other kind the
 * TextBox template.
 */
namespace Command_TypeParameters
{
    public enum ParameterEditorKind
    {
        Text,
        Integer,
        Number,
        YesNo
    }
}
