/*
 * WPF window tied to TypeParametersViewModel through the ViewFor attribute; its constructor only
 * loads its XAML.
 */
using VELDELIACommandAttributes;
using FABAstyles;
using System.Windows;

namespace Command_TypeParameters
{
    [ViewFor(typeof(TypeParametersViewModel))]
    public partial class TypeParametersWindow : VELDELIAWindow
    {
        public TypeParametersWindow()
        {
            InitializeComponent();
        }
    }
}
