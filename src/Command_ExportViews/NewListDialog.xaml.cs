using System.Windows;
using System.Windows.Input;
using FABAstyles;

namespace Command_ExportViews
{
    /// <summary>
    /// Modal "name your new drawing list" dialog. Pure presentation — owns no
    /// Revit interaction. The caller checks <see cref="DialogResult"/> and reads
    /// <see cref="ListName"/> on OK.
    /// </summary>
    public partial class NewListDialog : VELDELIAWindow
    {
        /// <summary>
        /// Trimmed, so leading or trailing spaces never become part of a list name.
        /// </summary>
        public string ListName => NameBox.Text.Trim();

        public NewListDialog()
        {
            InitializeComponent();
            Loaded += (_, _) => NameBox.Focus();
        }

        private void Create_Click(object sender, RoutedEventArgs e)
        {
            // Blank or whitespace-only names keep the dialog open and return focus to the box
            // instead of closing it.
            if (string.IsNullOrWhiteSpace(NameBox.Text))
            {
                MessageBox.Show(this, "Enter a name for the drawing list.",
                    "New Drawing List", MessageBoxButton.OK, MessageBoxImage.Information);
                NameBox.Focus();
                return;
            }

            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void NameBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape inside the name box cancels in the same way as the Cancel button.
            if (e.Key == Key.Escape)
            {
                DialogResult = false;
                Close();
            }
        }
    }
}
