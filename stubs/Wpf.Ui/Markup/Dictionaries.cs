// Stand-in for WPF-UI 2.0.x (lepoco), written for ValdeTec: the resource dictionaries App.xaml merges.
using System.Windows;
using System.Windows.Media;
using Wpf.Ui.Appearance;

namespace Wpf.Ui.Markup
{
    /// <summary>
    /// Theme brushes under the WPF-UI resource keys, filled for the light or the dark theme.
    /// Views take them with DynamicResource, so changing <see cref="Theme"/> (or swapping the dictionary) repaints them.
    /// </summary>
    public class ThemesDictionary : ResourceDictionary
    {
        private ThemeType _theme;

        public ThemesDictionary()
        {
            Theme = ThemeType.Light;
        }

        public ThemeType Theme
        {
            get => _theme;
            set
            {
                _theme = value;
                bool dark = value == ThemeType.Dark;
                Put("ApplicationBackgroundBrush", dark ? "#FF202020" : "#FFFAFAFA");
                Put("TextFillColorPrimaryBrush", dark ? "#FFFFFFFF" : "#E4000000");
                Put("TextOnAccentFillColorPrimaryBrush", dark ? "#FF000000" : "#FFFFFFFF");
                Put("CardBackground", dark ? "#FF2B2B2B" : "#FFFFFFFF");
                Put("CardBorderBrush", dark ? "#19000000" : "#0F000000");
                Put("AccentFillColorDefaultBrush", dark ? "#FF60CDFF" : "#FF005FB8");
                Put("SmokeFillColorDefaultBrush", "#4D000000");
                Put("PaletteRedBrush", "#FFE81123");
            }
        }

        private void Put(string key, string color)
        {
            var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            brush.Freeze();
            this[key] = brush;
        }

        /// <summary>The themes dictionary merged (at any depth) into the application resources, if any.</summary>
        internal static ThemesDictionary? Find()
            => Application.Current == null ? null : Find(Application.Current.Resources);

        private static ThemesDictionary? Find(ResourceDictionary dictionary)
        {
            if (dictionary is ThemesDictionary themes)
                return themes;
            foreach (var merged in dictionary.MergedDictionaries)
            {
                var found = Find(merged);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    /// <summary>
    /// Upstream holds the control styles here. The stand-in controls carry their own templates
    /// (the others keep the stock WPF look), so this dictionary stays empty.
    /// </summary>
    public class ControlsDictionary : ResourceDictionary
    {
    }
}
