/*
 * Dialog for export options. The constructor hands the given SheetSettingsViewModel to
 * ContentPresenterDataContext, and the close button just closes the window without setting any
 * result.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using TaskManagement;
using VELDELIARevitElement;
using FABAstyles;
using VELDELIA.Infrastructure;
using VELDELIA.IO;
using VELDELIA.MVVM;
using VELDELIA.RevitServices;
using VELDELIA.Settings;

namespace Command_Sheets;

public partial class ExportOptionsWindow : VELDELIAWindow
{
    public ExportOptionsWindow(SheetSettingsViewModel settings)
    {
        InitializeComponent();
        ContentPresenterDataContext = settings;
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
