// Stand-in for the MahApps.Metro library: the accent colours the window's border and the theme
// sets its background.
using System.Windows;
using System.Windows.Media;

namespace MahApps.Metro
{
    public class Accent
    {
        internal Accent(string name, Brush brush)
        {
            Name = name;
            Brush = brush;
        }

        public string Name { get; }
        public Brush Brush { get; }
    }

    public class AppTheme
    {
        internal AppTheme(string name, Brush background)
        {
            Name = name;
            Background = background;
        }

        public string Name { get; }
        public Brush Background { get; }
    }

    public static class ThemeManager
    {
        /// <summary>
        /// The accent name is read as a WPF colour name ("Indigo", "Orange").
        /// </summary>
        public static Accent GetAccent(string name)
        {
            return new Accent(name, (Brush)new BrushConverter().ConvertFromString(name));
        }

        public static AppTheme GetAppTheme(string name)
        {
            return new AppTheme(name, name == "BaseDark" ? Brushes.Black : Brushes.White);
        }

        public static void ChangeAppStyle(Window window, Accent accent, AppTheme theme)
        {
            window.Background = theme.Background;
            window.BorderBrush = accent.Brush;
            window.BorderThickness = new Thickness(1);
        }
    }
}
