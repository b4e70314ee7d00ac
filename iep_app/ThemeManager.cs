using System.Collections.Generic;
using System.Windows;

namespace iep_app
{
    /// <summary>
    /// Holds the registered themes and merges only the selected one, so swapping themes updates
    /// every DynamicResource that reads a theme key.
    /// </summary>
    public class ThemeManager : ResourceDictionary
    {
        private readonly Dictionary<string, ResourceDictionary> themes = new Dictionary<string, ResourceDictionary>();

        /// <summary>
        /// Registers the theme under name without merging it.
        /// </summary>
        public void Add(string name, ResourceDictionary theme)
        {
            this.themes[name] = theme;
        }

        /// <summary>
        /// Merges the named theme in place of the one selected before. An unknown name changes
        /// nothing.
        /// </summary>
        public void Select(string name)
        {
            if (!this.themes.TryGetValue(name, out ResourceDictionary theme))
            {
                return;
            }
            this.MergedDictionaries.Clear();
            this.MergedDictionaries.Add(theme);
        }
    }
}
