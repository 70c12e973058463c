/*
 * Code-behind for the window bound to CreatePatternViewModel through ViewFor; it only loads its
 * XAML and closes itself when the Exit handler fires.
 */
using VELDELIA.MVVM;
using VELDELIA.RevitServices;
using VELDELIACommandAttributes;
using FABAstyles;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Command_CreatePattern
{
    [ViewFor(typeof(CreatePatternViewModel))]
    public partial class CreatePatternWindow : VELDELIAWindow
    {
        public CreatePatternWindow()
        {
            InitializeComponent();
        }

        private void Exit_Click(object sender, RoutedEventArgs e) => Close();
    }
}
