using System.Windows;

namespace FABAstyles
{
    public static class VELDELIAResourceLoader
    {
        /// <summary>
        /// Revit hosts no WPF Application: one is made, so that Application.Current and its dispatcher exist
        /// for the windows and view models; and a theme is loaded if none is yet. Later calls change nothing.
        /// </summary>
        public static void LoadResources()
        {
            if (Application.Current == null)
                new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            ThemeManager.Instance.EnsureLoaded();
        }
    }
}
