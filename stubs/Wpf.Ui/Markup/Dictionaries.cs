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
                Put("ApplicationBackground", dark ? "#FF202020" : "#FFFAFAFA");
                Put("SolidBackgroundFillColorBase", dark ? "#FF202020" : "#FFF3F3F3");
                Put("TextFillColorPrimary", dark ? "#FFFFFFFF" : "#E4000000");
                Put("TextFillColorSecondary", dark ? "#C5FFFFFF" : "#9E000000");
                Put("TextFillColorTertiary", dark ? "#87FFFFFF" : "#72000000");
                Put("TextFillColorDisabled", dark ? "#5DFFFFFF" : "#5C000000");
                Put("TextOnAccentFillColorPrimary", dark ? "#FF000000" : "#FFFFFFFF");
                Put("ControlFillColorDefault", dark ? "#0FFFFFFF" : "#B3FFFFFF");
                Put("ControlStrokeColorDefault", dark ? "#12FFFFFF" : "#0F000000");
                Put("CardBackground", dark ? "#FF2B2B2B" : "#FFFFFFFF", brushKey: "CardBackground");
                Put("CardBorder", dark ? "#19000000" : "#0F000000", brushKey: "CardBorderBrush");
                Put("AccentFillColorDefault", dark ? "#FF60CDFF" : "#FF005FB8");
                Put("SmokeFillColorDefault", "#4D000000");
                Put("PaletteRed", "#FFE81123");
                this["SystemAccentColor"] = (Color)ColorConverter.ConvertFromString("#FF0078D4");
            }
        }

        /// <summary>Stores "<paramref name="name"/>Color" and "<paramref name="name"/>Brush" (or <paramref name="brushKey"/>).</summary>
        private void Put(string name, string color, string? brushKey = null)
        {
            var value = (Color)ColorConverter.ConvertFromString(color);
            var brush = new SolidColorBrush(value);
            brush.Freeze();
            this[name + "Color"] = value;
            this[brushKey ?? name + "Brush"] = brush;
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
