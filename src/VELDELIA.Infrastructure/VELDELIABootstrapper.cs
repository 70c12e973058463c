/*
 * Builds the plugin's single Microsoft DI container, either through Initialize or lazily on the
 * first Get call. Initialize registers the fixed core services, then scans command and service
 * DLLs beside the executing assembly. From those it registers view models, marked services and
 * [ViewFor] views, then builds the provider. After the build it publishes the settings service to
 * SettingsLocator, applies the saved theme and subscribes to settings changes so the theme can
 * switch while windows are open.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using VELDELIA.MVVM;
using System.Windows.Controls;
using System.Windows;
using FABAstyles;
using VELDELIA.Settings;

namespace VELDELIA.Infrastructure
{
    public static class VELDELIABootstrapper
    {
        /// <summary>
        /// A non-null _provider marks initialization as finished, and both Initialize and Get test
        /// it.
        /// </summary>
        private static ServiceProvider? _provider;
        private static ServiceCollection? _services;

        public static void Initialize()
        {
            // Later calls return here, so registration runs only until a provider has been built.
            if (_provider != null)
                return;

            _services = new ServiceCollection();

            _services?.AddSingleton<ICommandHost, CommandHost>();
            _services?.AddSingleton<IAsyncScheduler, VELDELIAAsyncScheduler>();
            _services?.AddSingleton<ICommandFactoryFactory, CommandFactoryFactory>();
            _services?.AddSingleton<IRevitEventService, RevitEventService>();
            _services?.AddSingleton<ISettingsService, SettingsService>();
            _services?.AddSingleton<VELDELIA.IO.IFileSystemService, VELDELIA.IO.FileSystemService>();


            // These two are transient, so each resolution gets a new instance, unlike the
            // singletons above.
            _services?.AddTransient<IViewModelFactory, ViewModelFactory>();
            _services?.AddTransient<TaskManagement.ITaskManager, TaskManagement.VELDELIATaskManager>();

            // Scanned registrations come after the core ones. When an interface is registered
            // twice, Microsoft DI's GetRequiredService returns the last registration.
            RegisterAllTypes();

            _provider = _services!.BuildServiceProvider();

            // Wire SettingsLocator so guides in other assemblies can fetch the
            // settings service via a singleton static (no DI plumbing in DTOs).
            SettingsLocator.Register(_provider.GetRequiredService<ISettingsService>());

            // Apply the user's saved theme once at startup, not on every
            // command-window open.
            ApplySavedThemeOnStartup();

            // Live theme propagation: subscribe to settings changes and forward
            // global "<Plugin>.Theme" key changes to ThemeManager.LoadTheme.
            WireLiveThemePropagation();
        }

        private static void ApplySavedThemeOnStartup()
        {
            try
            {
                var settings = _provider!.GetRequiredService<ISettingsService>();
                var prefs = new UserPreferences();
                // Loads into a fresh UserPreferences with no document. An empty or missing Theme
                // leaves the current theme in place.
                settings.Load(null, prefs);
                if (!string.IsNullOrEmpty(prefs.Theme))
                    ThemeManager.Instance.LoadTheme(prefs.Theme);
            }
            catch (Exception ex) { System.Console.WriteLine($"[Theme] startup apply failed: {ex.Message}"); }
        }

        private static void WireLiveThemePropagation()
        {
            // Defensive: guard the wiring with try/catch so a missing settings
            // service doesn't break the bootstrap.
            try
            {
                var settings = _provider!.GetRequiredService<VELDELIA.Settings.ISettingsService>();
                settings.SettingsChanged += (_, e) =>
                {
                    // A change switches the theme only when its scope is Global, its key ends with
                    // ".Theme" (ordinal, case-sensitive) and its new value is a non-empty string.
                    // A document-scoped change or a null value is ignored.
                    if (e.Scope != VELDELIA.Settings.SettingScope.Global) return;
                    if (!e.Key.EndsWith(".Theme", StringComparison.Ordinal)) return;

                    if (e.NewValue is not string v || string.IsNullOrEmpty(v)) return;
                    ThemeManager.Instance.LoadTheme(v);

                    // Wipe + reapply merged dictionaries on every open VELDELIAWindow.
                    // Window-level DynamicResource binds capture the merged-dict
                    // snapshot lazily; without a forced reload here, some leaves
                    // (e.g. Settings tab GroupBoxes) stay on the previous theme.
                    ThemeManager.Instance.ReloadAllWindows();
                };
            }
            catch (Exception ex) { System.Console.WriteLine($"[Theme] live propagation wiring failed: {ex.Message}"); }
        }

        /// <summary>
        /// Collects the DLLs in the executing assembly's folder that match any pattern. Duplicate
        /// paths are removed, so a file matched by two patterns loads once. If an assembly fails to
        /// load or its GetTypes throws, it is logged and skipped, and none of its types are
        /// registered.
        /// </summary>
        private static IEnumerable<Type> ScanAssemblies(params string[] patterns)
        {
            var basePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var types = new List<Type>();

            var dlls = patterns
                .SelectMany(pattern => Directory.GetFiles(basePath, pattern))
                .Distinct();

            foreach (var dll in dlls)
            {
                try
                {
                    var assembly = Assembly.LoadFrom(dll);
                    types.AddRange(assembly.GetTypes());
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"❌ Failed to scan {dll}: {ex.Message}");
                }
            }

            return types;
        }


        /// <summary>
        /// Registration order follows the pattern order given here, then the order
        /// Directory.GetFiles returns.
        /// </summary>
        private static void RegisterAllTypes()
        {
            var allTypes = ScanAssemblies(
                "C.*_Command_*.dll",   // ✅ идут первыми
                "Command_*.dll",       // если есть
                "VELDELIA.RevitServices.dll",
                "VELDELIA.MainApplication.dll"
            );


            // Регистрируем все ViewModel
            foreach (var type in allTypes.Where(t => typeof(IRegisterAsViewModel).IsAssignableFrom(t)))
            {
                // View models are transient, so each Get of a view model type builds a new
                // instance with its constructor dependencies resolved.
                _services?.AddTransient(type);
            }

            // Регистрируем все сервисы
            foreach (var type in allTypes.Where(t => typeof(IRegisterAsService).IsAssignableFrom(t)))
            {
                // Each interface the type implements, except the IRegisterAsService marker, maps
                // to the type as a singleton. A class with two interfaces gets two separate
                // registrations, so resolving through each interface yields a different instance.
                foreach (var iface in type.GetInterfaces().Where(i => i != typeof(IRegisterAsService)))
                {
                    _services?.AddSingleton(iface, type);
                }
            }

            // Регистрируем Window и View по [ViewFor]
            foreach (var type in allTypes)
            {
                // [ViewFor] pairs a view with a view model type in ViewLocator. A later pairing
                // for the same view model overwrites an earlier one.
                var viewForAttr = type.GetCustomAttribute<VELDELIACommandAttributes.ViewForAttribute>();
                if (viewForAttr != null)
                {
                    if (typeof(VELDELIAWindow).IsAssignableFrom(type))
                    {
                        ViewLocator.RegisterWindow(viewForAttr.ViewModelType, type);
                    }
                    else if (typeof(UserControl).IsAssignableFrom(type))
                    {
                        ViewLocator.RegisterView(viewForAttr.ViewModelType, type);
                    }
                    else
                    {
                        // One misused [ViewFor] aborts Initialize before the provider is built.
                        // _provider stays null, so the next Get starts registration again from a
                        // new collection.
                        throw new InvalidOperationException(
                            $"Type {type.FullName} marked with [ViewFor] is not a supported view type. " +
                            "Must inherit from VELDELIAWindow or UserControl.");
                    }
                }
            }
        }

        /// <summary>
        /// Initializes on first use. GetRequiredService throws when T has no registration.
        /// </summary>
        public static T Get<T>()
        {
            if (_provider == null)
                Initialize(); // Автоматически инициализируем

            return _provider!.GetRequiredService<T>();
        }

        /// <summary>
        /// Same as Get&lt;T&gt; for a type known only at runtime.
        /// </summary>
        public static object Get(Type type)
        {
            if (_provider == null)
                Initialize();

            return _provider!.GetRequiredService(type);
        }
    }
}
