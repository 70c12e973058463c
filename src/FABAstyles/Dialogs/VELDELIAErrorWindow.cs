/*
 * Builds a 640 by 400 modal dialog in code, with a read-only, wrapping text box above a
 * right-aligned OK button. The text box shows exception.ToString(), so the type, message and stack
 * trace all appear. The constructor is private, so the static Show is the only way to open the
 * dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace FABAstyles.Dialogs
{
    /// <summary>
    /// Modal dialog showing an exception's type, message and stack trace.
    /// </summary>
    public class VELDELIAErrorWindow : VELDELIAWindow
    {
        private VELDELIAErrorWindow(string title, Exception exception)
        {
            Title = title;
            Width = 640;
            Height = 400;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // IsDefault and IsCancel let both Enter and Escape trigger this button, which closes
            // the window through its Click handler.
            var ok = new Button { Content = "OK", IsDefault = true, IsCancel = true, Width = 80, Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (_, _) => Close();
            DockPanel.SetDock(ok, Dock.Bottom);

            var panel = new DockPanel { Margin = new Thickness(8) };
            // The button is docked to the bottom and added first, so the text box, added last,
            // fills the rest of the DockPanel.
            panel.Children.Add(ok);
            panel.Children.Add(new TextBox
            {
                Text = exception.ToString(),
                IsReadOnly = true,
                TextWrapping = TextWrapping.Wrap,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            });
            Content = panel;
        }

        /// <summary>
        /// The owner may be null.
        /// </summary>
        public static void Show(Window owner, string title, Exception exception)
        {
            new VELDELIAErrorWindow(title, exception) { Owner = owner }.ShowDialog();
        }
    }
}
