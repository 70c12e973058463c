/*
 * Asks for a new drawing-list name. Create rejects empty or whitespace text with a message and
 * keeps the dialog open, and otherwise sets DialogResult true. Cancel and Escape set it false.
 */
using System.Windows;
using System.Windows.Input;
using FABAstyles;

namespace Command_Sheets;

public partial class NewListDialog : VELDELIAWindow
{
    /// <summary>
    /// Read after a true result. Surrounding spaces are trimmed, so "  Issue A " yields "Issue A".
    /// </summary>
    public string ListName => NameBox.Text.Trim();

    public NewListDialog()
    {
        InitializeComponent();
        Loaded += (_, _) => NameBox.Focus();
    }

    private void Create_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(NameBox.Text))
        {
            MessageBox.Show(this, "Enter a name for the drawing list.", "New Drawing List", MessageBoxButton.OK, MessageBoxImage.Information);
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
        if (e.Key == Key.Escape)
        {
            DialogResult = false;
            Close();
        }
    }
}
