/*
 * Code-behind for the export settings dialog: the given settings view model becomes the content
 * presenter's data context, and the close button just closes the window.
 */
using System.Windows.Controls;
using FABAstyles;

namespace Command_ExportViews
{
    /// <summary>
    /// Settings dialog bound to <see cref="ViewSettingsViewModel"/>.
    /// </summary>
    public partial class ExportOptionsWindow : VELDELIAWindow
    {
        public ExportOptionsWindow(ViewSettingsViewModel settings)
        {
            InitializeComponent();
            ContentPresenterDataContext = settings;
        }

        private void Close_Click(object sender, System.Windows.RoutedEventArgs e) => Close();
    }
}
