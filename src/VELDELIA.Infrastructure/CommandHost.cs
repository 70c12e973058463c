using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using VELDELIA.MVVM;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using FABAstyles;
using FABAstyles.Dialogs;
using System.ComponentModel;
using VELDELIA.Settings;

namespace VELDELIA.Infrastructure
{
    /// <summary>
    /// Opens at most one window per view model type, reusing it while it stays open.
    /// </summary>
    public class CommandHost : ICommandHost, IRegisterAsService
    {
        /// <summary>
        /// Keyed by view model type and shared across all CommandHost instances; read and written
        /// only from Launch and the window's Closed handler.
        /// </summary>
        private static readonly Dictionary<Type, Window> _openWindows = new();

        public async Task Launch<TViewModel>(UIApplication app, Document doc)
            where TViewModel : BaseCommandViewModel
        {
            // Проверяем только окна этого ViewModel-типа,
            // а не всех окон в системе
            var vmType = typeof(TViewModel);

            // A second launch of the same command re-activates the open window instead of building
            // a new view model.
            if (_openWindows.TryGetValue(vmType, out var existingWindow))
            {
                if (existingWindow is VELDELIAWindow existingVELDELIAWindow &&
                    existingVELDELIAWindow.ContentPresenterDataContext is BaseCommandViewModel liveVm)
                {
                    // Give the live instance the chance to refresh data — Revit's
                    // active doc / selection may have changed since it was last shown.
                    // ??=-binding inits won't re-run on a singleton, so guide authors use
                    // OnReactivated to clear stale results or kick off background refresh.
                    try { liveVm.OnReactivated(); }
                    catch (Exception rex)
                    {
                        Console.WriteLine($"[CommandHost] OnReactivated failed for {vmType.Name}: {rex.Message}");
                    }
                }
                // Activation happens even when OnReactivated threw, so the window still comes to
                // the front.
                existingWindow.Activate();
                return;
            }

            try
            {
                // Ensure event service is attached before ViewModel factory is created
                // This guarantees IRevitEventService is initialized first
                var eventService = VELDELIABootstrapper.Get<IRevitEventService>();
                eventService.EnsureAttached(app);
                // Runs on every launch, before the view model is resolved, so the new window picks
                // up the application's colour scheme.
                FABAstyles.ThemeManager.ApplyColorScheme(app.Application);

                var viewModel = VELDELIABootstrapper.Get<TViewModel>();

                // Must precede the settings load, which may read the document through the view
                // model.
                viewModel.SetExecutionContext(app, doc);

                // Wire settings service BEFORE OnStartupAsync so live-state load-it-back
                // (sketch check, etc.) sees the values. Thin commands that don't
                // need settings can ignore it — it's a no-op when settings is null.
                {
                    var settings = VELDELIABootstrapper.Get<ISettingsService>();
                    try
                    {
                        // A failed load or validation is only logged; the window still opens with
                        // default values.
                        settings.Load(doc, viewModel);
                        viewModel.ValidateSettings(doc);
                    }
                    catch (Exception ex) { Console.WriteLine($"⚠️ Settings load failed for {vmType.Name}: {ex.Message}"); }
                }

                // Each window gets its own dispatcher and external event, so commands from
                // different windows don't overwrite each other's pending action.
                var dispatcher = new RevitDispatcher();

                viewModel.SetRevitContext(
                    dispatcher,
                    new RevitCommandFactory(dispatcher, viewModel)
                );

                var window = ViewLocator.ResolveWindow(viewModel) as VELDELIAWindow
                    ?? throw new InvalidOperationException($"Window for {vmType.Name} must inherit from VELDELIAWindow.");

                // Registered before OnStartupAsync awaits, so a relaunch during startup finds this
                // window instead of creating a second one.
                _openWindows[vmType] = window;
                window.Closing += (s, e) =>
                    HandleClosing(viewModel, viewModel.Document, settings: VELDELIABootstrapper.Get<ISettingsService>(), dispatcher, e);
                // Remove from registry only on real Closed — not on the close-cancelled path
                window.Closed += (_, _) => { _openWindows.Remove(vmType); viewModel.NotifyClosed(); };
                window.ContentPresenterDataContext = viewModel;

                // Startup runs before Show, so the window appears with data already loaded; if it
                // throws, the catch drops the registry entry and the window is never shown.
                await viewModel.OnStartupAsync();
                window.Show();
            }
            catch (Exception ex)
            {
                // Clears any half-registered entry so the next launch can retry.
                _openWindows.Remove(vmType);
                VELDELIAErrorWindow.Show(null, "FABAtool Error", ex);
            }
        }

        /// <summary>
        /// Decides whether settings are saved when the window closes. The save itself is sent to
        /// Revit's event thread; any failure is shown in an error window.
        /// </summary>
        private static void HandleClosing(
        BaseCommandViewModel vm,
        Document doc,
        ISettingsService settings,
        IRevitDispatcher dispatcher,
        CancelEventArgs e)
        {
            try
            {
                switch (vm.SaveOnClose)
                {
                    case SaveOnCloseBehavior.Silent:
                        vm.OnBeforeSave(doc);
                        // Only queued here; the save runs later on the Revit thread, after the
                        // window may already be gone.
                        dispatcher.Dispatch(app => SafeSave(settings, doc, vm));
                        break;

                    case SaveOnCloseBehavior.Prompt:
                        var result = MessageBox.Show(
                            "Save settings before closing?",
                            "FABAtool",
                            MessageBoxButton.YesNoCancel,
                            MessageBoxImage.Question);

                        if (result == MessageBoxResult.Cancel)
                        {
                            // Cancelling keeps the window open, so Closed doesn't fire and the
                            // registry entry stays.
                            e.Cancel = true;
                        }
                        else if (result == MessageBoxResult.Yes)
                        {
                            vm.OnBeforeSave(doc);
                            dispatcher.Dispatch(app => SafeSave(settings, doc, vm));
                        }
                        break;

                    case SaveOnCloseBehavior.None:
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                VELDELIAErrorWindow.Show(null, "FABAtool — Save settings", ex);
            }
        }

        /// <summary>
        /// Save failures are logged, not rethrown, because an exception here would escape the
        /// external event handler.
        /// </summary>
        private static void SafeSave(ISettingsService settings, Document? doc, BaseCommandViewModel vm)
        {
            try { settings.Save(doc, vm); }
            catch (Exception ex) { Console.WriteLine($"[Settings] Save failed for {vm.GetType().Name}: {ex.Message}"); }
        }
    }
}
