/*
 * Shows the SheetMaintenanceSettings object it receives as its data context; the window binds to
 * the caller's instance, not a copy.
 */
using System.Windows;
using FABAstyles;
using VELDELIA.RevitServices;

namespace Command_Sheets;

public partial class MaintenanceConfigWindow : VELDELIAWindow
{
    public MaintenanceConfigWindow(SheetMaintenanceSettings settings)
    {
        InitializeComponent();
        ContentPresenterDataContext = settings;
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
