using System.Windows;

namespace FABAstyles
{
    /// <summary>
    /// Base of every FABAtool window: it carries the current theme and shows its view model.
    /// </summary>
    public class VELDELIAWindow : Window
    {
        private ResourceDictionary _theme;

        public VELDELIAWindow()
        {
            ThemeManager.Instance.Register(this);
            Closed += (_, _) => ThemeManager.Instance.Unregister(this);
        }

        /// <summary>
        /// The view model; the window's content binds to it.
        /// </summary>
        public object ContentPresenterDataContext
        {
            get => DataContext;
            set => DataContext = value;
        }

        /// <summary>
        /// Swaps the theme this window merged before for the given one.
        /// </summary>
        internal void ApplyTheme(ResourceDictionary theme)
        {
            if (_theme != null) Resources.MergedDictionaries.Remove(_theme);
            _theme = theme;
            if (theme != null) Resources.MergedDictionaries.Add(theme);
        }
    }
}
