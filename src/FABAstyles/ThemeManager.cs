using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace FABAstyles
{
    /// <summary>
    /// Holds the loaded theme (a dictionary in Themes/{name}.xaml) and merges it into every open VELDELIAWindow.
    /// </summary>
    public sealed class ThemeManager
    {
        public const string DefaultTheme = "Theme1";

        private readonly List<VELDELIAWindow> _windows = new();

        public static ThemeManager Instance { get; } = new();

        public ResourceDictionary CurrentTheme { get; private set; }

        /// <summary>
        /// An unknown or broken theme falls back to the default one; nothing is thrown, since callers run this
        /// inside event handlers. Open windows keep the old theme until ReloadAllWindows.
        /// </summary>
        public void LoadTheme(string themeName)
        {
            CurrentTheme = TryLoad(themeName) ?? TryLoad(DefaultTheme) ?? CurrentTheme;
        }

        public void ReloadAllWindows()
        {
            foreach (var window in _windows.ToList())
                window.ApplyTheme(CurrentTheme);
        }

        /// <summary>
        /// Revit's colour scheme has a single counterpart here, the default theme, loaded when no theme is.
        /// </summary>
        public static void ApplyColorScheme(Autodesk.Revit.ApplicationServices.Application app) => Instance.EnsureLoaded();

        /// <summary>
        /// Loads the default theme when none is loaded yet.
        /// </summary>
        internal void EnsureLoaded()
        {
            if (CurrentTheme == null)
                LoadTheme(DefaultTheme);
        }

        internal void Register(VELDELIAWindow window)
        {
            _windows.Add(window);
            window.ApplyTheme(CurrentTheme);
        }

        internal void Unregister(VELDELIAWindow window) => _windows.Remove(window);

        private static ResourceDictionary TryLoad(string themeName)
        {
            try
            {
                return (ResourceDictionary)Application.LoadComponent(
                    new Uri($"/FABAstyles;component/Themes/{themeName}.xaml", UriKind.Relative));
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[Theme] '{themeName}' could not be loaded: {ex.Message}");
                return null;
            }
        }
    }
}
