/*
 * Code-behind for the window that ViewFor pairs with QaVWorkflowViewModel; apart from loading its
 * markup, it only handles closing.
 */
using VELDELIACommandAttributes;
using System.Windows;
using System.Windows.Controls;
using FABAstyles;

namespace Command_QaV_workflow;

[ViewFor(typeof(QaVWorkflowViewModel))]
public partial class QaVWorkflowWindow : VELDELIAWindow
{
    public QaVWorkflowWindow()
    {
        InitializeComponent();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
