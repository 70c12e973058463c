/*
 * Shows the splash bound to a StartUpViewModel and dismisses it after six seconds or when
 * OnDismissRequested handles a mouse event. Dismissal fades opacity to zero over 350 ms and then
 * closes the window. A flag lets the timer and the mouse share one dismissal path.
 */
using System;
using VELDELIA.Infrastructure;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using UserManagement;

namespace CyteNor;

public partial class StartupWindow : Window
{
    private static readonly TimeSpan AutoDismissAfter = TimeSpan.FromSeconds(6);
    private static readonly TimeSpan FadeOutDuration = TimeSpan.FromMilliseconds(350);

    private DispatcherTimer? _autoDismissTimer;
    private bool _dismissing;

    public StartUpViewModel ViewModel { get; }

    public StartupWindow(User user)
    {
        InitializeComponent();

        ViewModel = new StartUpViewModel(user, NullCommandFactory.Instance);
        DataContext = ViewModel;
        Loaded += OnLoaded;
    }

    /// <summary>
    /// The timer starts only once the window has loaded, so the six seconds count from display.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        _autoDismissTimer = new DispatcherTimer
        {
            Interval = AutoDismissAfter
        };
        _autoDismissTimer.Tick += (_, _) => Dismiss();
        _autoDismissTimer.Start();
    }

    private void OnDismissRequested(object sender, MouseButtonEventArgs e)
    {
        Dismiss();
    }

    private void Dismiss()
    {
        // Stops a second dismissal from the timer or a click from starting another fade and Close.
        if (_dismissing)
            return;

        _dismissing = true;
        _autoDismissTimer?.Stop();
        // Stopping the timer keeps it from ticking again during the fade.
        _autoDismissTimer = null;

        var fadeOut = new DoubleAnimation
        {
            From = Opacity,
            To = 0,
            Duration = FadeOutDuration
        };
        fadeOut.Completed += (_, _) =>
        {
            try
            {
                // Closes only after the fade ends. When shown by SplashLauncher, this close also
                // shuts down the splash thread's dispatcher.
                Close();
            }
            catch
            {
            }
        };

        BeginAnimation(OpacityProperty, fadeOut);
    }
}
