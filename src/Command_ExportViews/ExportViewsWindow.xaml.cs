using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using FABAstyles;
using VELDELIACommandAttributes;

namespace Command_ExportViews
{
    /// <summary>
    /// The ExportViews window, paired to <see cref="ExportViewsViewModel"/> through the ViewFor attribute.
    /// </summary>
    [ViewFor(typeof(ExportViewsViewModel))]
    public partial class ExportViewsWindow : VELDELIAWindow
    {
        public ExportViewsWindow()
        {
            InitializeComponent();
            // LoadViews empties the lists before refilling them, which clears the drop-down's selection; the view
            // model's list is selected again as soon as it is back.
            ((INotifyCollectionChanged)Lists.Items).CollectionChanged += (_, _) =>
                Lists.SetCurrentValue(Selector.SelectedItemProperty, ViewModel?.ViewList.SelectedList);
        }

        private ExportViewsViewModel ViewModel => ContentPresenterDataContext as ExportViewsViewModel;

        /// <summary>
        /// Only a picked list reaches the view model, never the empty selection of a refill.
        /// </summary>
        private void Lists_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Lists.SelectedItem is string name) ViewModel.ViewList.SelectedList = name;
        }

        private void CreateList_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new NewListDialog { Owner = this };
            if (dialog.ShowDialog() == true)
                ViewModel.CreateListCommand.Execute(dialog.ListName);
        }

        private void Options_Click(object sender, RoutedEventArgs e) =>
            new ExportOptionsWindow(ViewModel.Settings) { Owner = this }.ShowDialog();
    }
}
