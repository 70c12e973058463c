using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using FABAstyles;
using VELDELIACommandAttributes;

namespace Command_Sheets;

/// <summary>
/// The Sheets window, paired to <see cref="SheetsViewModel"/> through the ViewFor attribute.
/// </summary>
[ViewFor(typeof(SheetsViewModel))]
public partial class SheetsWindow : VELDELIAWindow
{
    public SheetsWindow()
    {
        InitializeComponent();
        // LoadSheets empties the lists before refilling them, which clears the drop-down's selection; the view
        // model's list is selected again as soon as it is back.
        ((INotifyCollectionChanged)Lists.Items).CollectionChanged += (_, _) =>
            Lists.SetCurrentValue(Selector.SelectedValueProperty, ViewModel?.DrawingList.SelectedList);
    }

    private SheetsViewModel ViewModel => ContentPresenterDataContext as SheetsViewModel;

    /// <summary>
    /// Only a picked list reaches the view model, never the empty selection of a refill.
    /// </summary>
    private void Lists_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (Lists.SelectedValue is string name) ViewModel.DrawingList.SelectedList = name;
    }

    private void CreateList_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new NewListDialog { Owner = this };
        if (dialog.ShowDialog() == true)
            ViewModel.CreateListCommand.Execute(dialog.ListName);
    }

    private void Options_Click(object sender, RoutedEventArgs e) =>
        new ExportOptionsWindow(ViewModel.Settings) { Owner = this }.ShowDialog();

    private void Maintenance_Click(object sender, RoutedEventArgs e) =>
        new MaintenanceConfigWindow(ViewModel.MaintenanceSettings) { Owner = this }.ShowDialog();
}
