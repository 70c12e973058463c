/*
 * Runs the startup splash window on its own STA background thread with a separate dispatcher loop.
 * Show keeps that thread's dispatcher and window in static fields. Close uses those fields to post
 * the window's close onto that thread. Closing the window ends the loop and clears the fields.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using UserManagement;

namespace CyteNor;

public static class SplashLauncher
{
    private static Thread? _splashThread;
    private static Dispatcher? _splashDispatcher;
    private static StartupWindow? _splashWindow;

    public static void Show(User user)
    {
        // While the splash thread is still running, a second Show returns here and starts no new
        // splash.
        if (_splashThread is { IsAlive: true })
            return;

        var ready = new ManualResetEventSlim(false);

        _splashThread = new Thread(() =>
        {
            try
            {
                _splashDispatcher = Dispatcher.CurrentDispatcher;
                _splashWindow = new StartupWindow(user);
                // Closing the window ends Dispatcher.Run below, so the thread reaches finally and
                // exits.
                _splashWindow.Closed += (_, _) => Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                _splashWindow.Show();
                ready.Set();

                Dispatcher.Run();
            }
            catch
            {
                // Signals on failure too, so Show's wait does not run to its full timeout.
                ready.Set();
            }
            finally
            {
                _splashWindow = null;
                _splashDispatcher = null;
            }
        })
        {
            IsBackground = true,
            Name = "FABAtool Splash"
        };

        _splashThread.SetApartmentState(ApartmentState.STA);
        _splashThread.Start();
        // Waits at most 250 ms. If the window is not up by then, Show returns anyway, and a Close
        // called before the fields are set does nothing.
        ready.Wait(TimeSpan.FromMilliseconds(250));
    }

    public static void Close()
    {
        var dispatcher = _splashDispatcher;
        var window = _splashWindow;
        if (dispatcher is null || window is null)
            return;

        try
        {
            // The window belongs to the splash thread, so its Close has to run through that
            // thread's dispatcher.
            dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    window.Close();
                }
                catch
                {
                }
            }));
        }
        catch
        {
        }
    }
}
